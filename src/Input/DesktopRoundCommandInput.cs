/*
 * Turns a bare [ or ] press into one CommandRequested call. A private input asset holds a single
 * button action bound to both bracket keys. An ActionCallerBinder on a persistent GameObject
 * forwards that action's performed and cancel events to OnPerformed and OnCanceled, and a release
 * latch limits each press to one request. OnPerformed rejects presses made with Ctrl, Alt or Shift
 * held, or with both brackets down. Dispose disables the action, unbinds, removes the listeners,
 * then destroys the Unity objects the constructor created.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Input;

/// <summary>
/// Native square bracket edge trigger for desktop round commands.
/// </summary>
internal sealed class DesktopRoundCommandInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _commandAction;
    private readonly InputActionReference _actionReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _binder;
    private readonly UnityAction _performed;
    private readonly UnityAction _canceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Armed by Enable when a bracket is held and by every press OnPerformed accepts past its
    /// enabled check; cleared by OnCanceled once neither bracket is down, or by Disable.
    /// </summary>
    private bool _waitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal DesktopRoundCommandInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();

        InputActionMap map = _inputAsset.AddActionMap("access.desktop-round") ??
                             throw new InvalidOperationException(
                                 "Desktop round action map creation failed.");
        _commandAction = map.AddAction(
                "round-command",
                InputActionType.Button,
                "<Keyboard>/leftBracket") ??
            throw new InvalidOperationException(
                "Desktop round action creation failed.");
        _commandAction.AddBinding("<Keyboard>/rightBracket");
        // A key already down at Enable is reported, so its release clears the latch Enable sets.
        _commandAction.wantsInitialStateCheck = true;
        _actionReference = InputActionReference.Create(_commandAction) ??
                           throw new InvalidOperationException(
                               "Desktop round action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.DesktopRoundCommandInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        _binder = _bridgeObject.AddComponent<ActionCallerBinder>();
        _binder.Action = _actionReference;
        _binder.OnEvent = new UnityEvent();
        _binder.OnCancel = new UnityEvent();
        // ConvertDelegate wraps the managed callback as a UnityAction that the binder's UnityEvent
        // can hold; a null result aborts construction.
        _performed = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(new Action(OnPerformed)) ??
                     throw new InvalidOperationException(
                         "Desktop round performed callback conversion failed.");
        _canceled = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(new Action(OnCanceled)) ??
                    throw new InvalidOperationException(
                        "Desktop round canceled callback conversion failed.");
        _binder.OnEvent.AddListener(_performed);
        _binder.OnCancel.AddListener(_canceled);
        _binder.Bind();
    }

    /// <summary>
    /// The argument is true for the left bracket and false for the right one.
    /// </summary>
    internal event Action<bool>? CommandRequested;

    internal void Enable()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(DesktopRoundCommandInput));
        if (_enabled) return;
        // A bracket held at Enable arms the latch, so that held key raises nothing until it is
        // released.
        _waitingForRelease = AnyBracketPressed(Keyboard.current);
        _commandAction.Enable();
        _enabled = true;
    }

    internal void Disable()
    {
        if (_disposed || !_enabled) return;
        _commandAction.Disable();
        _enabled = false;
        // Clearing the latch lets the next Enable start from the keyboard state it reads at that
        // moment.
        _waitingForRelease = false;
    }

    public void Dispose()
    {
        if (_disposed) return;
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
        if (!_enabled || _waitingForRelease) return;
        // The latch is set before any check, so a rejected press (modifier or both brackets) still
        // has to be released before another command.
        _waitingForRelease = true;
        try
        {
            Keyboard? keyboard = Keyboard.current;
            // A null keyboard is treated like a modified press and is logged and ignored; for
            // example, Shift+] is ignored, but ] pressed alone after release is accepted.
            if (keyboard is null || HasModifier(keyboard))
            {
                Log("DESKTOP_ROUND_INPUT_IGNORED_MODIFIER");
                return;
            }

            bool left = keyboard.leftBracketKey?.isPressed == true;
            bool right = keyboard.rightBracketKey?.isPressed == true;
            // Both brackets held, or neither by now, gives no direction, so nothing is raised.
            if (left == right)
            {
                Log("DESKTOP_ROUND_INPUT_IGNORED_AMBIGUOUS");
                return;
            }
            CommandRequested?.Invoke(left);
        }
        catch (Exception exception)
        {
            Log("DESKTOP_ROUND_INPUT_FAILED:" + exception.GetType().Name);
        }
    }

    private void OnCanceled()
    {
        // The latch is cleared only when both brackets are up; releasing [ while ] is still held
        // keeps it set.
        if (!AnyBracketPressed(Keyboard.current)) _waitingForRelease = false;
    }

    /// <summary>
    /// Any Ctrl, Alt or Shift key counts as a modifier; a null key control counts as not pressed.
    /// </summary>
    private static bool HasModifier(Keyboard keyboard) =>
        keyboard.ctrlKey?.isPressed == true ||
        keyboard.altKey?.isPressed == true ||
        keyboard.shiftKey?.isPressed == true;

    private static bool AnyBracketPressed(Keyboard? keyboard) =>
        keyboard?.leftBracketKey?.isPressed == true ||
        keyboard?.rightBracketKey?.isPressed == true;

    private void Log(string message)
    {
        // Exceptions from the diagnostic sink are swallowed so they never reach the input
        // callback.
        try { _diagnostic(message); }
        catch { /* Diagnostics must not affect input. */ }
    }
}
