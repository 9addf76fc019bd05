using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Il2CppInterop.Runtime;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Turns a Page Down press into BrowseRequested(false) and a Page Up press into
/// BrowseRequested(true), once per press: repeats are ignored until both keys are released.
/// Modifier keys are not checked.
/// </summary>
internal sealed class SudanProgressNavigationInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _browseAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    private readonly Action _managedPerformed;
    private readonly Action _managedCanceled;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// True from a handled press, or from Enable while Page Up or Page Down is held, until a cancel
    /// sees both keys up.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal SudanProgressNavigationInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap actionMap = _inputAsset.AddActionMap("access.sudan-progress")
            ?? throw new InvalidOperationException("Sudan-progress action map creation failed.");
        _browseAction = actionMap.AddAction(
            "browse",
            InputActionType.Button,
            "<Keyboard>/pageDown")
            ?? throw new InvalidOperationException("Sudan-progress Page Down action creation failed.");
        // Both keys share one action; the callback reads the keyboard to learn the direction.
        _browseAction.AddBinding("<Keyboard>/pageUp");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _browseAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_browseAction)
            ?? throw new InvalidOperationException("Sudan-progress action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.SudanProgressNavigationInput");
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
            ?? throw new InvalidOperationException("Sudan-progress callback conversion failed.");
        _canceled = DelegateSupport.ConvertDelegate<UnityAction>(_managedCanceled)
            ?? throw new InvalidOperationException("Sudan-progress cancel conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    /// <summary>Raised with true for Page Up (previous) and false for Page Down (next).</summary>
    internal event Action<bool>? BrowseRequested;

    internal void Enable()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(SudanProgressNavigationInput));
        }
        if (_enabled)
        {
            return;
        }
        // Stops a page key already held at Enable from firing immediately.
        _waitingForRelease = AnyPagePressed(UnityEngine.InputSystem.Keyboard.current);
        _browseAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled)
        {
            return;
        }
        _browseAction.Disable();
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
        _browseAction.Dispose();
        UnityEngine.Object.Destroy(_actionReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        // Set last, so a failed teardown can be retried.
        _disposed = true;
    }

    private void OnPerformed()
    {
        // Drops callbacks while disabled and repeat events from a key still held.
        if (!_enabled || _waitingForRelease)
        {
            return;
        }
        // Latched before the direction check, so an ambiguous or failed press also waits for
        // release.
        _waitingForRelease = true;
        try
        {
            Keyboard? keyboard = UnityEngine.InputSystem.Keyboard.current;
            bool reverse = keyboard?.pageUpKey?.isPressed == true;
            bool forward = keyboard?.pageDownKey?.isPressed == true;
            // Both keys held, or neither seen as pressed, gives no direction.
            if (reverse == forward)
            {
                Log("SUDAN_PROGRESS_NAVIGATION_INPUT_IGNORED_AMBIGUOUS");
                return;
            }
            BrowseRequested?.Invoke(reverse);
        }
        catch (Exception exception)
        {
            Log("SUDAN_PROGRESS_NAVIGATION_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // Releasing one key while the other is held keeps the latch, so rolling from one key to
        // the other is not read as a fresh press.
        if (!AnyPagePressed(UnityEngine.InputSystem.Keyboard.current))
        {
            _waitingForRelease = false;
        }
    }

    private static bool AnyPagePressed(Keyboard? keyboard) =>
        keyboard?.pageUpKey?.isPressed == true ||
        keyboard?.pageDownKey?.isPressed == true;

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
