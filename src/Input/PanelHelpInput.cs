/*
 * Raises HelpRequested once for each F1 press, using a private Input System asset that holds one
 * button action bound to F1. The constructor wires OnPerformed and OnCanceled into an
 * ActionCallerBinder on a GameObject that survives scene loads, and the action stays off until
 * Enable is called. A press sets the _waitingForRelease latch before the event is raised, and only
 * a cancel that finds F1 up clears it, so holding the key gives one event. Dispose turns the
 * action off, unbinds, removes both listeners and destroys the Unity objects it created.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Turns an F1 press into one HelpRequested event and ignores repeats until F1 is released.
/// Modifier keys are not checked.
/// </summary>
internal sealed class PanelHelpInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _helpAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    /// <summary>
    /// Dispose removes these exact UnityAction instances, so the listeners added in the constructor
    /// must be the same objects kept here.
    /// </summary>
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// True from a handled press, or from Enable while F1 is held, until a cancel sees F1 up.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    /// <summary>
    /// A null diagnostic throws before any Unity object is made, and each null creation or
    /// conversion result throws, so no half-wired instance is returned.
    /// </summary>
    internal PanelHelpInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.panel-help")
            ?? throw new InvalidOperationException("Panel-help action map creation failed.");
        _helpAction = actionMap.AddAction(
            "help",
            InputActionType.Button,
            "<Keyboard>/f1")
            ?? throw new InvalidOperationException("Panel-help F1 action creation failed.");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _helpAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_helpAction)
            ?? throw new InvalidOperationException("Panel-help action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.PanelHelpInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Panel-help callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Panel-help cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action? HelpRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(PanelHelpInput));
        }
        if (_enabled)
        {
            return;
        }
        // Stops an F1 already held at Enable from firing immediately.
        _waitingForRelease = UnityEngine.InputSystem.Keyboard.current?.f1Key?.isPressed == true;
        // The latch is set before the action turns on; with no current keyboard the comparison
        // above is false and the latch starts clear.
        _helpAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _helpAction.Disable();
        _enabled = false;
        // Clearing here means a later Enable reads the latch again from the key's state at that
        // moment.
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
        _helpAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        // Set last: if a step above throws, _disposed stays false and a later Dispose runs the
        // teardown again, with Disable returning early.
        _disposed = true;
    }

    private void OnPerformed()
    {
        // For example, holding F1 gives one HelpRequested; further performed callbacks are dropped
        // until a cancel sees F1 up, and then the next press fires again.
        if (!_enabled || _waitingForRelease)
        {
            return;
        }
        // Latched before the event is raised, so a handler that throws still counts as the press
        // and its exception is logged, not rethrown.
        _waitingForRelease = true;
        try
        {
            HelpRequested?.Invoke();
        }
        catch (Exception exception)
        {
            Log("PANEL_HELP_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Does not check _enabled, so a release seen while disabled also clears the latch; with no
    /// current keyboard the test reads as key up.
    /// </summary>
    private void OnCanceled()
    {
        // The latch only clears when F1 is really up.
        if (UnityEngine.InputSystem.Keyboard.current?.f1Key?.isPressed != true)
        {
            _waitingForRelease = false;
        }
    }

    /// <summary>
    /// A diagnostic callback that throws is ignored, so logging cannot break out of the input
    /// callbacks.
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
