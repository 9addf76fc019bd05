/*
 * Maps Page Up and Page Down to one MoveRequested call per press: true for Page Up, false for Page
 * Down. Each key gets its own action, InputActionReference, ActionCallerBinder and release latch,
 * and both binders live on one persistent GameObject. Because the latches are separate, holding
 * one key does not block the other. Enable arms each latch from the current key state and enables
 * both actions. Performed handlers set their latch and raise the event through Invoke, and cancel
 * handlers clear it once that key is up. Dispose also destroys every Unity object the constructor
 * made.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

namespace SultansGameAccessibility.Input;

internal sealed class GameEndAfterStoryInput : IDisposable
{
    private readonly InputActionAsset _inputAsset;
    private readonly InputAction _previousAction;
    private readonly InputAction _nextAction;
    private readonly InputActionReference _previousReference;
    private readonly InputActionReference _nextReference;
    private readonly GameObject _bridgeObject;
    private readonly ActionCallerBinder _previousBinder;
    private readonly ActionCallerBinder _nextBinder;
    private readonly UnityAction _previousPerformed;
    private readonly UnityAction _previousCanceled;
    private readonly UnityAction _nextPerformed;
    private readonly UnityAction _nextCanceled;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// There is one latch per key; each is set by a handled press, or by Enable for a held key, and
    /// cleared by that key's cancel handler or by Disable.
    /// </summary>
    private bool _previousWaitingForRelease;
    private bool _nextWaitingForRelease;
    private bool _enabled;
    private bool _disposed;

    internal GameEndAfterStoryInput(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _inputAsset = ScriptableObject.CreateInstance<InputActionAsset>();

        InputActionMap map = _inputAsset.AddActionMap("access.game-end-after-story") ??
                             throw new InvalidOperationException(
                                 "Game-end action map creation failed.");
        // Two actions instead of one action with two bindings mean each key reports its own
        // performed and cancel events.
        _previousAction = map.AddAction(
                "previous",
                InputActionType.Button,
                "<Keyboard>/pageUp") ??
            throw new InvalidOperationException(
                "Game-end Page Up action creation failed.");
        _nextAction = map.AddAction(
                "next",
                InputActionType.Button,
                "<Keyboard>/pageDown") ??
            throw new InvalidOperationException(
                "Game-end Page Down action creation failed.");
        _previousReference = InputActionReference.Create(_previousAction) ??
                             throw new InvalidOperationException(
                                 "Game-end Page Up action reference creation failed.");
        _nextReference = InputActionReference.Create(_nextAction) ??
                         throw new InvalidOperationException(
                             "Game-end Page Down action reference creation failed.");
        _bridgeObject = new GameObject("SultansGameAccessibility.GameEndAfterStoryInput");
        UnityEngine.Object.DontDestroyOnLoad(_bridgeObject);
        // Both binders are components on the same bridge object, so destroying that object in
        // Dispose removes both.
        _previousBinder = CreateBinder(_previousReference);
        _nextBinder = CreateBinder(_nextReference);
        _previousPerformed = Convert(OnPreviousPerformed);
        _previousCanceled = Convert(OnPreviousCanceled);
        _nextPerformed = Convert(OnNextPerformed);
        _nextCanceled = Convert(OnNextCanceled);
        _previousBinder.OnEvent.AddListener(_previousPerformed);
        _previousBinder.OnCancel.AddListener(_previousCanceled);
        _nextBinder.OnEvent.AddListener(_nextPerformed);
        _nextBinder.OnCancel.AddListener(_nextCanceled);
        _previousBinder.Bind();
        _nextBinder.Bind();
    }

    /// <summary>
    /// The argument is true for Page Up (previous) and false for Page Down (next).
    /// </summary>
    internal event Action<bool>? MoveRequested;

    internal void Enable()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(GameEndAfterStoryInput));
        if (_enabled) return;
        Keyboard? keyboard = Keyboard.current;
        // A held key arms only its own latch; for example, with Page Up held at Enable, Page Down
        // still moves at once.
        _previousWaitingForRelease = keyboard?.pageUpKey?.isPressed == true;
        _nextWaitingForRelease = keyboard?.pageDownKey?.isPressed == true;
        _previousAction.Enable();
        _nextAction.Enable();
        _enabled = true;
        Log("GAME_END_AFTER_STORY_INPUT_ACTIVE");
    }

    internal void Disable()
    {
        if (_disposed || !_enabled) return;
        _previousAction.Disable();
        _nextAction.Disable();
        _previousWaitingForRelease = false;
        _nextWaitingForRelease = false;
        _enabled = false;
        Log("GAME_END_AFTER_STORY_INPUT_INACTIVE");
    }

    public void Dispose()
    {
        if (_disposed) return;
        // Disable must run before _disposed is set, because it returns early once the object is
        // disposed.
        Disable();
        _previousBinder.Unbind();
        _nextBinder.Unbind();
        _previousBinder.OnEvent.RemoveListener(_previousPerformed);
        _previousBinder.OnCancel.RemoveListener(_previousCanceled);
        _nextBinder.OnEvent.RemoveListener(_nextPerformed);
        _nextBinder.OnCancel.RemoveListener(_nextCanceled);
        _previousAction.Dispose();
        _nextAction.Dispose();
        UnityEngine.Object.Destroy(_previousReference);
        UnityEngine.Object.Destroy(_nextReference);
        UnityEngine.Object.Destroy(_inputAsset);
        UnityEngine.Object.Destroy(_bridgeObject);
        _disposed = true;
    }

    /// <summary>
    /// Gives each binder fresh OnEvent and OnCancel events, so the constructor can add listeners
    /// before Bind.
    /// </summary>
    private ActionCallerBinder CreateBinder(InputActionReference reference)
    {
        ActionCallerBinder binder =
            _bridgeObject.AddComponent<ActionCallerBinder>();
        binder.Action = reference;
        binder.OnEvent = new UnityEvent();
        binder.OnCancel = new UnityEvent();
        return binder;
    }

    /// <summary>
    /// Throws rather than returning null, so construction aborts on a failed conversion.
    /// </summary>
    private static UnityAction Convert(Action callback)
    {
        return Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<UnityAction>(callback) ??
               throw new InvalidOperationException("Game-end input callback conversion failed.");
    }

    private void OnPreviousPerformed()
    {
        if (!_enabled || _previousWaitingForRelease) return;
        // Page Up pressed while Page Down is held still moves backward once, because only the Page
        // Up latch is checked.
        _previousWaitingForRelease = true;
        Invoke(previous: true);
    }

    private void OnPreviousCanceled()
    {
        // A null Keyboard.current counts as released, so the latch clears.
        if (Keyboard.current?.pageUpKey?.isPressed != true)
        {
            _previousWaitingForRelease = false;
        }
    }

    private void OnNextPerformed()
    {
        if (!_enabled || _nextWaitingForRelease) return;
        _nextWaitingForRelease = true;
        Invoke(previous: false);
    }

    private void OnNextCanceled()
    {
        if (Keyboard.current?.pageDownKey?.isPressed != true)
        {
            _nextWaitingForRelease = false;
        }
    }

    private void Invoke(bool previous)
    {
        // Subscriber exceptions are logged by type name and kept out of the input callback.
        try { MoveRequested?.Invoke(previous); }
        catch (Exception exception)
        {
            Log("GAME_END_AFTER_STORY_INPUT_FAILED:" +
                exception.GetType().Name);
        }
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { /* Diagnostics cannot change input handling. */ }
    }
}
