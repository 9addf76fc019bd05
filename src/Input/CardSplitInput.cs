/*
 * Raises SplitRequested once per press of C. A private action bound to C is wired through a binder
 * component on a persistent GameObject, with managed handlers converted into Unity delegates for
 * its performed and cancel events. A release latch suppresses repeats while C stays down, Enable
 * and Disable gate handling, and Dispose reverses the setup.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

internal sealed class CardSplitInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _splitAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    /// <summary>
    /// The managed and converted delegates live as long as this object; RemoveListener in Dispose
    /// needs the exact converted instances added in the constructor.
    /// </summary>
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Blocks OnPerformed after one handled press until OnCanceled sees C released, and starts set
    /// if C is down when Enable runs.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal CardSplitInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.card-split")
            ?? throw new InvalidOperationException("Card-split action map creation failed.");
        _splitAction = actionMap.AddAction(
            "split-card",
            InputActionType.Button,
            "<Keyboard>/c")
            ?? throw new InvalidOperationException("Card-split C action creation failed.");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _splitAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_splitAction)
            ?? throw new InvalidOperationException("Card-split action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.CardSplitInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Card-split callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Card-split cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action? SplitRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(CardSplitInput));
        }
        if (_enabled)
        {
            return;
        }
        // Reads C directly from the current keyboard; with no keyboard the latch starts clear.
        _waitingForRelease = UnityEngine.InputSystem.Keyboard.current?.cKey?.isPressed == true;
        _splitAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        // Stopping the action and clearing the latch means a later Enable takes a fresh reading of
        // C.
        _splitAction.Disable();
        _enabled = false;
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Teardown runs in reverse of construction: stop the action, unbind, detach listeners,
        // dispose the action, then destroy the reference, asset and GameObject.
        Disable();
        _binder.Unbind();
        _binder.OnEvent.RemoveListener(_performed);
        _binder.OnCancel.RemoveListener(_canceled);
        _splitAction.Dispose();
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
        // The latch is set before SplitRequested runs, so a throwing handler still uses up the
        // press.
        _waitingForRelease = true;
        try
        {
            SplitRequested?.Invoke();
        }
        catch (Exception exception)
        {
            // Failures are reported by exception type name and otherwise swallowed.
            Log("CARD_SPLIT_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // With no keyboard the condition holds, so the latch clears.
        if (UnityEngine.InputSystem.Keyboard.current?.cKey?.isPressed != true)
        {
            _waitingForRelease = false;
        }
    }

    private void Log(string message)
    {
        try
        {
            // Any exception from the diagnostic callback is discarded so it cannot escape into
            // input handling.
            _diagnostic(message);
        }
        catch
        {
        }
    }
}
