/*
 * Turns Page Down and Page Up into single move requests. The constructor builds a private input
 * asset with one button action bound to both keys and wraps it in an InputActionReference. It
 * hands that reference to an ActionCallerBinder on a persistent GameObject, whose OnEvent and
 * OnCancel call OnPerformed and OnCanceled. A release latch, _waitingForRelease, limits each press
 * to one RegionMoveRequested call. Enable arms the latch if a key is already held, OnPerformed
 * sets it, and OnCanceled clears it only once both keys are up.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Native Page Down and Page Up edge trigger for desktop region movement.
/// </summary>
internal sealed class DesktopRegionInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _regionAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    /// <summary>
    /// Managed delegates held in fields, so the targets behind the converted UnityAction callbacks
    /// stay referenced for this object's lifetime.
    /// </summary>
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Set by a handled press, or by Enable when a key is already held, and cleared by OnCanceled
    /// once neither key is down; while it is set, OnPerformed raises nothing.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal DesktopRegionInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();

        InputActionMap map = _inputAsset.AddActionMap("access.desktop") ??
                             throw new InvalidOperationException(
                                 "Desktop action map creation failed.");
        _regionAction = map.AddAction(
                "region",
                InputActionType.Button,
                "<Keyboard>/pageDown") ??
            throw new InvalidOperationException(
                "Desktop region action creation failed.");
        _regionAction.AddBinding("<Keyboard>/pageUp");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _regionAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_regionAction) ??
                         throw new InvalidOperationException(
                             "Desktop region action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.DesktopInput");
        // DontDestroyOnLoad keeps the bridge and its binder alive across scene loads until Dispose
        // destroys them.
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        _managedPerformed = OnPerformed;
        _managedCanceled = OnCanceled;
        _performed = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed) ??
                     throw new InvalidOperationException(
                         "Desktop region performed callback conversion failed.");
        _canceled = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled) ??
                    throw new InvalidOperationException(
                        "Desktop region canceled callback conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    /// <summary>
    /// The argument is true for Page Up (backward) and false for Page Down.
    /// </summary>
    internal event Action<bool>? RegionMoveRequested;

    internal void Enable()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(DesktopRegionInput));
        if (_enabled) return;
        Keyboard? keyboard = Keyboard.current;
        // Arming the latch here means a key held while enabling produces no move; OnPerformed
        // drops the initial-state report for that key, and its release clears the latch.
        _waitingForRelease = keyboard?.pageDownKey?.isPressed == true ||
                             keyboard?.pageUpKey?.isPressed == true;
        _regionAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled) return;
        _regionAction.Disable();
        _enabled = false;
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed) return;
        // Disable must run before _disposed is set, because it returns early once the object is
        // disposed; it also stops the action before the binder is unbound.
        Disable();
        _binder.Unbind();
        _binder.OnEvent.RemoveListener(_performed);
        _binder.OnCancel.RemoveListener(_canceled);
        _regionAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        _disposed = true;
    }

    private void OnPerformed()
    {
        if (!_enabled || _waitingForRelease) return;
        // The latch is set before the key check, so an ignored ambiguous press still has to be
        // released before the next move.
        _waitingForRelease = true;
        try
        {
            Keyboard? keyboard = Keyboard.current;
            bool backward = keyboard?.pageUpKey?.isPressed == true;
            bool forward = keyboard?.pageDownKey?.isPressed == true;
            // Equal flags mean both keys are held or, by the time this runs, neither is; for
            // example, Page Up and Page Down down together give true == true and raise no event.
            if (backward == forward)
            {
                Log("DESKTOP_REGION_INPUT_IGNORED_AMBIGUOUS");
                return;
            }

            RegionMoveRequested?.Invoke(backward);
        }
        catch (Exception exception)
        {
            Log("DESKTOP_REGION_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        Keyboard? keyboard = Keyboard.current;
        // A cancel from one key while the other is still down keeps the latch, so the next move
        // waits until both keys are released.
        if (keyboard?.pageDownKey?.isPressed == true ||
            keyboard?.pageUpKey?.isPressed == true)
        {
            return;
        }

        _waitingForRelease = false;
    }

    private void Log(string message)
    {
        // Exceptions from the diagnostic sink are swallowed, so a failing logger cannot escape
        // into the input callback.
        try { _diagnostic(message); }
        catch { /* Diagnostics must not weaken input fallback. */ }
    }
}
