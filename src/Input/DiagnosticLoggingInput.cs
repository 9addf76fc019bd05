/*
 * Turns Ctrl+F11 into one ToggleRequested call per press. A private input asset holds a single
 * button action bound only to F11. An ActionCallerBinder on a persistent GameObject forwards that
 * action's performed and cancel events to OnPerformed and OnCanceled. Modifiers are read from
 * Keyboard.current at perform time, so Ctrl must be held, and Alt and Shift released, when F11
 * goes down. A release latch, armed by Enable when F11 is already held and by each handled press,
 * is cleared only when F11 is up on cancel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Native Ctrl+F11 edge trigger for runtime diagnostic logging.
/// </summary>
internal sealed class DiagnosticLoggingInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _toggleAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    /// <summary>
    /// Managed delegates held in fields, so the targets behind the converted callbacks stay
    /// referenced for this object's lifetime.
    /// </summary>
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// While this is set, further performed events are dropped until OnCanceled sees F11 released.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal DiagnosticLoggingInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();

        InputActionMap map = _inputAsset.AddActionMap("access.diagnostic-logging") ??
                             throw new InvalidOperationException(
                                 "Diagnostic logging action map creation failed.");
        // Only F11 is bound; Ctrl is checked in OnPerformed rather than through a composite
        // binding.
        _toggleAction = map.AddAction(
                "toggle-diagnostic-logging",
                InputActionType.Button,
                "<Keyboard>/f11") ??
            throw new InvalidOperationException(
                "Diagnostic logging F11 action creation failed.");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _toggleAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_toggleAction) ??
                         throw new InvalidOperationException(
                             "Diagnostic logging action reference creation failed.");

        _bridgeObject = new GameObject("SultansGameAccessibility.DiagnosticLoggingInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed) ??
                     throw new InvalidOperationException(
                         "Diagnostic logging callback conversion failed.");
        _canceled = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled) ??
                    throw new InvalidOperationException(
                        "Diagnostic logging cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action? ToggleRequested;

    internal void Enable()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(DiagnosticLoggingInput));
        if (_enabled) return;
        // F11 held while enabling arms the latch, so it cannot toggle until it is released and
        // pressed again.
        _waitingForRelease = Keyboard.current?.f11Key?.isPressed == true;
        _toggleAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled) return;
        _toggleAction.Disable();
        _enabled = false;
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed) return;
        Disable();
        _binder.Unbind();
        _binder.OnEvent.RemoveListener(_performed);
        _binder.OnCancel.RemoveListener(_canceled);
        _toggleAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        _disposed = true;
    }

    private void OnPerformed()
    {
        if (!_enabled || _waitingForRelease) return;
        // The latch is set before the modifier check, so pressing F11 alone and then adding Ctrl
        // while F11 stays down does not toggle; F11 must be released and pressed again with Ctrl.
        _waitingForRelease = true;
        Keyboard? keyboard = Keyboard.current;
        // A null keyboard makes the first test true and returns, so keyboard is non-null in the
        // later tests; for example, Ctrl+F11 toggles, while Ctrl+Shift+F11 and bare F11 do not.
        if (keyboard?.f11Key?.isPressed != true ||
            keyboard.ctrlKey?.isPressed != true ||
            keyboard.altKey?.isPressed == true || keyboard.shiftKey?.isPressed == true)
        {
            return;
        }

        // Only the subscriber call is guarded; the key checks above run outside the try.
        try
        {
            ToggleRequested?.Invoke();
        }
        catch (Exception exception)
        {
            Log("DIAGNOSTIC_LOGGING_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // The latch is cleared only once F11 itself is up.
        if (Keyboard.current?.f11Key?.isPressed == true) return;
        _waitingForRelease = false;
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { /* Logging failure must not weaken input handling. */ }
    }
}
