/*
 * Turns the keys 1 to 4 and F into requests: a lone digit raises BagRequested with a zero-based
 * bag index, and a lone F raises ClassificationRequested. The constructor builds a private action
 * with all five bindings and hangs it on a binder component on a persistent GameObject. Managed
 * handlers are converted into Unity delegates and attached to the binder's OnEvent and OnCancel.
 * Enable and Disable gate handling, and a release latch limits each press to at most one request
 * until every bound key is up.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

internal sealed class CardBagCommandInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _commandAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    /// <summary>
    /// Both the managed handlers and their converted forms are held for the object's lifetime,
    /// because Dispose must pass the very same converted instances to RemoveListener that were
    /// added here.
    /// </summary>
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Set once a press has been handled, or at Enable when a bound key is already down. While it
    /// is set, performed callbacks are ignored, and only OnCanceled clears it once none of the five
    /// keys is held.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal CardBagCommandInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.card-bag")
            ?? throw new InvalidOperationException("Card-bag action map creation failed.");
        _commandAction = actionMap.AddAction(
            "command",
            InputActionType.Button,
            "<Keyboard>/1")
            ?? throw new InvalidOperationException("Card-bag command action creation failed.");
        // All five keys share one action, so OnPerformed reads the keyboard itself to tell which
        // key or combination was meant.
        _commandAction.AddBinding("<Keyboard>/2");
        _commandAction.AddBinding("<Keyboard>/3");
        _commandAction.AddBinding("<Keyboard>/4");
        _commandAction.AddBinding("<Keyboard>/f");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _commandAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_commandAction)
            ?? throw new InvalidOperationException("Card-bag command action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.CardBagCommandInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Card-bag command callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Card-bag command cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action<int>? BagRequested;

    internal event Action? ClassificationRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(CardBagCommandInput));
        }
        if (_enabled)
        {
            return;
        }
        // Recomputed on every Enable because Disable clears the latch; with no keyboard present
        // the latch starts clear.
        _waitingForRelease = AnyCommandPressed(UnityEngine.InputSystem.Keyboard.current);
        _commandAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _commandAction.Disable();
        _enabled = false;
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        Disable();
        _binder.Unbind();
        _binder.OnEvent.RemoveListener(_performed);
        _binder.OnCancel.RemoveListener(_canceled);
        _commandAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        _disposed = true;
    }

    private void OnPerformed()
    {
        if (!_enabled || _waitingForRelease)
        {
            return;
        }
        // The latch is set before the modifier and ambiguity checks, so a rejected press must also
        // be released before another press is accepted.
        _waitingForRelease = true;
        try
        {
            Keyboard? keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard is null || HasModifier(keyboard))
            {
                Log("CARD_BAG_COMMAND_INPUT_IGNORED_MODIFIER");
                return;
            }
            int bagIndex = GetSinglePressedBag(keyboard);
            bool classification = keyboard.fKey?.isPressed ?? false;
            // Equal sides mean nothing is raised. A digit with F (1 and F gives 0 and true) or no
            // single digit without F (1 and 2 gives -1 and false) counts as ambiguous. A lone 3
            // gives 2 and false, so BagRequested receives 2.
            if ((bagIndex >= 0) == classification)
            {
                Log("CARD_BAG_COMMAND_INPUT_IGNORED_AMBIGUOUS");
            }
            else if (classification)
            {
                ClassificationRequested?.Invoke();
            }
            else
            {
                BagRequested?.Invoke(bagIndex);
            }
        }
        catch (Exception exception)
        {
            // Handler failures are logged by exception type name only and are not rethrown into
            // the input callback.
            Log("CARD_BAG_COMMAND_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // Releasing one key while another bound key is held keeps the latch, so holding 1 and then
        // pressing 2 raises nothing further.
        if (!AnyCommandPressed(UnityEngine.InputSystem.Keyboard.current))
        {
            _waitingForRelease = false;
        }
    }

    private static bool HasModifier(Keyboard keyboard) =>
        keyboard.ctrlKey?.isPressed == true ||
        keyboard.altKey?.isPressed == true ||
        keyboard.shiftKey?.isPressed == true;

    /// <summary>
    /// Returns the zero-based index of the only held digit from 1 to 4, or -1 when none or several
    /// are held; with 2 and 4 held, count reaches 2 and the result is -1.
    /// </summary>
    private static int GetSinglePressedBag(Keyboard keyboard)
    {
        int count = 0;
        int index = -1;
        if (keyboard.digit1Key?.isPressed == true)
        {
            index = 0;
            count++;
        }
        if (keyboard.digit2Key?.isPressed == true)
        {
            index = 1;
            count++;
        }
        if (keyboard.digit3Key?.isPressed == true)
        {
            index = 2;
            count++;
        }
        if (keyboard.digit4Key?.isPressed == true)
        {
            index = 3;
            count++;
        }
        return count == 1 ? index : -1;
    }

    private static bool AnyCommandPressed(Keyboard? keyboard) =>
        keyboard?.digit1Key?.isPressed == true ||
        keyboard?.digit2Key?.isPressed == true ||
        keyboard?.digit3Key?.isPressed == true ||
        keyboard?.digit4Key?.isPressed == true ||
        keyboard?.fKey?.isPressed == true;

    /// <summary>
    /// Exceptions from the diagnostic sink are swallowed so logging cannot break input handling.
    /// </summary>
    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
        }
    }
}
