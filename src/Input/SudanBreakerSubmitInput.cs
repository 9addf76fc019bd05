using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Turns an Enter or numpad Enter press into one SubmitRequested event and ignores repeats until
/// both keys are released. Modifier keys are not checked.
/// </summary>
internal sealed class SudanBreakerSubmitInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _submitAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// True from a handled press, or from Enable while either Enter key is held, until a cancel
    /// sees both Enter keys up.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal SudanBreakerSubmitInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.sudan-breaker")
            ?? throw new InvalidOperationException("Sudan-breaker action map creation failed.");
        _submitAction = actionMap.AddAction(
            "submit",
            InputActionType.Button,
            "<Keyboard>/enter")
            ?? throw new InvalidOperationException("Sudan-breaker Enter action creation failed.");
        // Both Enter keys share one action and one latch, so either one submits.
        _submitAction.AddBinding("<Keyboard>/numpadEnter");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _submitAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_submitAction)
            ?? throw new InvalidOperationException("Sudan-breaker action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.SudanBreakerSubmitInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        // Kept in fields so Dispose removes the same delegate instances and the managed targets
        // stay alive while bound.
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Sudan-breaker callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Sudan-breaker cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action? SubmitRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(SudanBreakerSubmitInput));
        }
        if (_enabled)
        {
            return;
        }
        // Stops an Enter already held at Enable from firing immediately.
        _waitingForRelease = AnySubmitPressed(UnityEngine.InputSystem.Keyboard.current);
        _submitAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _submitAction.Disable();
        _enabled = false;
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Stops callbacks before the binder and action are torn down.
        Disable();
        _binder.Unbind();
        _binder.OnEvent.RemoveListener(_performed);
        _binder.OnCancel.RemoveListener(_canceled);
        _submitAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        // Set last, so a failed teardown can be retried.
        _disposed = true;
    }

    private void OnPerformed()
    {
        // Drops callbacks while disabled and repeat events from a key still held, including the
        // second Enter key pressed while the first is down.
        if (!_enabled || _waitingForRelease)
        {
            return;
        }
        // Latched before invoking, so a throwing subscriber still needs a release before the next
        // request.
        _waitingForRelease = true;
        try
        {
            SubmitRequested?.Invoke();
        }
        catch (Exception exception)
        {
            Log("SUDAN_BREAKER_SUBMIT_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // The latch stays while either Enter key is down, so releasing one while the other is
        // held does not re-arm.
        if (!AnySubmitPressed(UnityEngine.InputSystem.Keyboard.current))
        {
            _waitingForRelease = false;
        }
    }

    private static bool AnySubmitPressed(Keyboard? keyboard) =>
        keyboard?.enterKey?.isPressed == true ||
        keyboard?.numpadEnterKey?.isPressed == true;

    /// <summary>
    /// Exceptions from the diagnostic sink are swallowed so logging cannot escape the callback.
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
