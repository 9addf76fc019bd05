/*
 * Raises MoveRequested with a zero-based bag index when Ctrl is held together with exactly one of
 * the keys 1 to 4. Construction follows the same pattern as the other input classes: a private
 * four-binding action, a binder on a persistent GameObject, and converted callbacks for performed
 * and cancel. A release latch allows one request per press and clears only once every digit is up.
 * CardBagCommandInput binds the same digits but drops presses with Ctrl held, so the two do not
 * both raise a request for one Ctrl+digit press.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

internal sealed class DesktopBagMoveInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _moveAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    /// <summary>
    /// Held so that Dispose can remove the same converted listener instances that the constructor
    /// added.
    /// </summary>
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Set after a Ctrl press is handled, or at Enable when a digit is already down; OnCanceled
    /// clears it once no digit from 1 to 4 is held.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal DesktopBagMoveInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.desktop-card-bag")
            ?? throw new InvalidOperationException("Desktop card-bag action map creation failed.");
        _moveAction = actionMap.AddAction(
            "move-card-to-bag",
            InputActionType.Button,
            "<Keyboard>/1")
            ?? throw new InvalidOperationException("Desktop card-bag action creation failed.");
        // The four digits share one action, so OnPerformed reads the keyboard to decide which bag
        // was meant.
        _moveAction.AddBinding("<Keyboard>/2");
        _moveAction.AddBinding("<Keyboard>/3");
        _moveAction.AddBinding("<Keyboard>/4");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _moveAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_moveAction)
            ?? throw new InvalidOperationException("Desktop card-bag action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.DesktopBagMoveInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Desktop card-bag performed callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Desktop card-bag cancel callback conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action<int>? MoveRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(DesktopBagMoveInput));
        }
        if (_enabled)
        {
            return;
        }
        // Only the digits decide the starting latch; Ctrl plays no part here.
        _waitingForRelease = AnyDigitPressed(UnityEngine.InputSystem.Keyboard.current);
        _moveAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _moveAction.Disable();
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
        _moveAction.Dispose();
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
        Keyboard? keyboard = UnityEngine.InputSystem.Keyboard.current;
        // Without Ctrl, or with no keyboard, the press is dropped before the latch is set, so a
        // plain digit press leaves this class ready for the next press made with Ctrl.
        if (keyboard?.ctrlKey?.isPressed != true)
        {
            return;
        }
        // Latched before the ambiguity check, so a rejected Ctrl+1+3 press must also be released
        // before another is accepted.
        _waitingForRelease = true;
        try
        {
            int index = GetSinglePressedBag(keyboard);
            // Ctrl with 1 and 3 gives -1 and is logged as ambiguous; Ctrl with 4 alone gives 3,
            // which is passed to MoveRequested.
            if (index < 0)
            {
                Log("DESKTOP_CARD_BAG_INPUT_IGNORED_AMBIGUOUS");
                return;
            }
            MoveRequested?.Invoke(index);
        }
        catch (Exception exception)
        {
            // Handler exceptions are logged by type name only and are not rethrown.
            Log("DESKTOP_CARD_BAG_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // Ctrl is not consulted here, so releasing the digits clears the latch even while Ctrl
        // stays held.
        if (!AnyDigitPressed(UnityEngine.InputSystem.Keyboard.current))
        {
            _waitingForRelease = false;
        }
    }

    /// <summary>
    /// Returns the index of the single held digit, from 0 for key 1 to 3 for key 4, or -1 when none
    /// or several are held.
    /// </summary>
    private static int GetSinglePressedBag(Keyboard keyboard)
    {
        if (keyboard is null)
        {
            return -1;
        }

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

    private static bool AnyDigitPressed(Keyboard? keyboard) =>
        keyboard?.digit1Key?.isPressed == true ||
        keyboard?.digit2Key?.isPressed == true ||
        keyboard?.digit3Key?.isPressed == true ||
        keyboard?.digit4Key?.isPressed == true;

    private void Log(string message)
    {
        // Swallows exceptions from the diagnostic callback so a failing sink cannot break input
        // handling.
        try
        {
            _diagnostic(message);
        }
        catch
        {
        }
    }
}
