/*
 * Raises CancelRequested on every performed event of the game's own Cancel action while enabled,
 * rather than using a private input asset. Enable fetches the input manager from
 * GameApplication.input and lets EnsureBridge build an ActionCallerBinder for that manager's
 * "Cancel" action reference on a persistent GameObject. Enable then registers the binder with
 * AddActionBinder, and Disable unregisters it. The bridge is tied to one manager by instance ID
 * and is rebuilt through DestroyBridge when the ID differs. There is no release latch, and
 * failures in Enable and Disable are logged instead of thrown.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Input;

internal sealed class GalleryCardDetailCancelInput : IDisposable
{
    private readonly Action<string> _diagnostic;
    private readonly Action _managedPerformed;
    private readonly UnityAction _performed;
    private GameObject? _bridgeObject;
    private ActionCallerBinder? _binder;
    /// <summary>
    /// The manager the binder is registered with; Disable uses it to unregister the binder.
    /// </summary>
    private InputManagerNew? _inputManager;
    /// <summary>
    /// Instance ID of the manager the bridge was built for; it is zero after Disable or
    /// DestroyBridge, so EnsureBridge then rebuilds the bridge unless the manager's ID is zero.
    /// </summary>
    private int _inputManagerId;
    private bool _enabled;
    private bool _disposed;

    internal GalleryCardDetailCancelInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _managedPerformed = OnPerformed;
        _performed = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(_managedPerformed) ??
                     throw new InvalidOperationException("Gallery cancel callback conversion failed.");
    }

    internal event Action? CancelRequested;

    internal void Enable()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(GalleryCardDetailCancelInput));
        if (_enabled) return;
        try
        {
            InputManagerNew? inputManager = GameApplication.input;
            // With no manager, Enable logs and leaves the object disabled, so a later Enable can
            // retry.
            if (inputManager is null)
            {
                Log("GALLERY_CARD_DETAIL_CANCEL_INPUT_UNAVAILABLE:no_input_manager");
                return;
            }

            EnsureBridge(inputManager);
            if (_binder is null) return;
            _inputManager = inputManager;
            _inputManagerId = inputManager.GetInstanceID();
            inputManager.AddActionBinder(_binder);
            _enabled = true;
            Log("GALLERY_CARD_DETAIL_CANCEL_INPUT_ACTIVE action=Cancel enabled=" +
                (_binder.Action?.action?.enabled ?? false));
        }
        catch (Exception exception)
        {
            // A missing native Cancel action or a failed registration lands here; state is reset
            // so the object stays disabled and Enable does not throw.
            _inputManager = null;
            _inputManagerId = 0;
            _enabled = false;
            Log("GALLERY_CARD_DETAIL_CANCEL_INPUT_ENABLE_FAILED:" +
                exception.GetType().Name);
        }
    }

    internal void Disable()
    {
        if (_disposed || !_enabled) return;
        // State is cleared before removal, so the object ends up disabled and detached even if
        // RemoveActionBinder throws.
        _enabled = false;
        InputManagerNew? inputManager = _inputManager;
        ActionCallerBinder? binder = _binder;
        _inputManager = null;
        _inputManagerId = 0;
        try
        {
            if (inputManager is not null && binder is not null)
            {
                inputManager.RemoveActionBinder(binder);
            }
        }
        catch (Exception exception)
        {
            Log("GALLERY_CARD_DETAIL_CANCEL_INPUT_DISABLE_FAILED:" +
                exception.GetType().Name);
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        Disable();
        DestroyBridge();
        _disposed = true;
    }

    private void EnsureBridge(InputManagerNew inputManager)
    {
        int inputManagerId = inputManager.GetInstanceID();
        // An existing bridge is reused only for the same manager instance; otherwise the old
        // bridge is destroyed first.
        if (_binder is not null && _inputManagerId == inputManagerId) return;

        DestroyBridge();
        InputActionReference? nativeCancel =
            inputManager.GetInputActionReference("Cancel");
        // This exception propagates to the catch in Enable, which logs it.
        if (nativeCancel?.action is null)
        {
            throw new InvalidOperationException("Native Cancel action is unavailable.");
        }

        _bridgeObject = new GameObject("SultansGameAccessibility.GalleryCardDetailCancelInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = nativeCancel;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        // Only OnEvent gets a listener, and Bind is not called here; Enable registers the binder
        // with the manager instead.
        _binder.OnEvent.AddListener(_performed);
        _inputManagerId = inputManagerId;
    }

    private void DestroyBridge()
    {
        if (_binder is not null) _binder.OnEvent?.RemoveListener(_performed);
        if (_bridgeObject is not null) UnityEngine.Object.Destroy(_bridgeObject);
        _binder = null;
        _bridgeObject = null;
        _inputManagerId = 0;
    }

    private void OnPerformed()
    {
        // Performed events that arrive while the object is disabled are dropped.
        if (!_enabled) return;
        try
        {
            CancelRequested?.Invoke();
        }
        catch (Exception exception)
        {
            Log("GALLERY_CARD_DETAIL_CANCEL_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { /* Diagnostics cannot affect gameplay. */ }
    }
}
