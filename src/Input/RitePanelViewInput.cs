/*
 * Raises ViewRequested once for each X press using a private Input System asset with one button
 * action bound to the X key. The constructor connects OnPerformed and OnCanceled to an
 * ActionCallerBinder on a GameObject that persists across scene loads; the action only starts
 * handling presses after Enable. Handling a press sets the _waitingForRelease latch, which only a
 * cancel finding X up clears, so a key held down yields one event. Dispose disables the action,
 * unbinds, removes both listeners and destroys the Unity objects created in the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Turns an X press into one ViewRequested event and ignores repeats until X is released. Modifier
/// keys are not checked.
/// </summary>
internal sealed class RitePanelViewInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _viewAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    /// <summary>
    /// Dispose hands these same instances to RemoveListener, which is why the converted wrappers
    /// are stored instead of rebuilt.
    /// </summary>
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// True from a handled press, or from Enable while X is held, until a cancel sees X up.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    /// <summary>
    /// The diagnostic null check comes before any Unity object is created, and every null creation
    /// or conversion result throws, so no partly wired instance escapes.
    /// </summary>
    internal RitePanelViewInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.rite-panel-view")
            ?? throw new InvalidOperationException("Rite-panel view action map creation failed.");
        _viewAction = actionMap.AddAction(
            "view-card",
            InputActionType.Button,
            "<Keyboard>/x")
            ?? throw new InvalidOperationException("Rite-panel view X action creation failed.");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _viewAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_viewAction)
            ?? throw new InvalidOperationException("Rite-panel view action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.RitePanelViewInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed)
            ?? throw new InvalidOperationException("Rite-panel view callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Rite-panel view cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    internal event Action? ViewRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(RitePanelViewInput));
        }
        if (_enabled)
        {
            return;
        }
        // Stops an X already held at Enable from firing immediately.
        _waitingForRelease = UnityEngine.InputSystem.Keyboard.current?.xKey?.isPressed == true;
        // The latch is fixed before the action turns on; if there is no current keyboard the check
        // above is false and the latch starts clear.
        _viewAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _viewAction.Disable();
        _enabled = false;
        // Resetting the latch here means the next Enable reads it again from whether X is held
        // then.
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
        _viewAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        // Marked only after the whole teardown; if a step throws, calling Dispose again repeats
        // it, and Disable then returns early.
        _disposed = true;
    }

    private void OnPerformed()
    {
        // So holding X gives one ViewRequested: callbacks while disabled, or before a cancel has
        // seen X up, are ignored, and the next press after release fires again.
        if (!_enabled || _waitingForRelease)
        {
            return;
        }
        // Set ahead of the event so a handler that throws still consumes the press; the exception
        // is logged by type name, not rethrown.
        _waitingForRelease = true;
        try
        {
            ViewRequested?.Invoke();
        }
        catch (Exception exception)
        {
            Log("RITE_PANEL_VIEW_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Has no _enabled check, so a release while disabled still clears the latch; with no current
    /// keyboard the key counts as up.
    /// </summary>
    private void OnCanceled()
    {
        // The latch only clears when X is really up.
        if (UnityEngine.InputSystem.Keyboard.current?.xKey?.isPressed != true)
        {
            _waitingForRelease = false;
        }
    }

    /// <summary>
    /// Exceptions from the diagnostic callback are dropped so logging cannot escape the input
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
