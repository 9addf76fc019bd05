/*
 * Speaks the game's difficulty (narrator) panel while one panel controller is bound by its
 * instance id. Activate binds the panel, enables the help key, seeds the duplicate memory with the
 * current choice and speaks an overview. After that, narrator focus and confirm-button focus are
 * spoken only while that panel is bound and active, and help only while it is also on top of the
 * active control stack. One shared id-and-text pair suppresses repeats, and Deactivate clears
 * every piece of binding state. Each game-event handler catches exceptions and logs only the
 * exception's type name.
 */
using System;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>Narrates the native difficulty (narrator) choice after panel shown, narrator focus, and confirm focus.</summary>
public sealed class DifficultyAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly DifficultyTextReader _textReader;
    private readonly PanelHelpInput _helpInput;
    /// <summary>
    /// _controllerId of 0 means nothing is bound; CanHandle and Deactivate compare incoming
    /// controllers against it rather than against _controller.
    /// </summary>
    private DifficultyPanelController? _controller;
    private DifficultyItemController? _narrator;
    private int _controllerId;
    /// <summary>
    /// Narrator and confirm share this memory. For example, narrator 5 saying "A", then confirm 9,
    /// then narrator 5 saying "A" again are all spoken, because each differs from the pair just
    /// before it.
    /// </summary>
    private int _lastSelectionId;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;

    public DifficultyAccessibilityModule(LocalizationCatalog localization,
        ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new DifficultyTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        _helpInput = new PanelHelpInput(diagnostic);
        // Subscribed once for the module's lifetime; Enable and Disable only switch listening per
        // binding, and Dispose unsubscribes.
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void Activate(DifficultyPanelController? controller)
    {
        try
        {
            // A disposed module, a missing object or an inactive hierarchy returns here before
            // Deactivate runs, so an existing binding stays in place.
            var active = controller?.gameObject?.GetComponent<DifficultyPanelController>();
            if (_disposed || active?.gameObject == null || !active.gameObject.activeInHierarchy)
            {
                Log("DIFFICULTY_CONTEXT_INACTIVE");
                return;
            }

            // Switching panels drops the previous controller, its help binding, its remembered
            // narrator and its duplicate memory before the new one is adopted.
            Deactivate();
            _controller = active;
            _controllerId = active.GetInstanceID();
            _helpInput.Enable();

            var currentItem = FindCurrentItem(active);
            _narrator = currentItem;
            // Seeding the duplicate memory with the current choice stops the first narrator focus
            // event from repeating what the overview just said.
            Remember(GetSelectionId(currentItem), _textReader.ReadChoice(active, currentItem));
            Log("DIFFICULTY_MODULE_ACTIVE controller=" + _controllerId);
            Speak(_textReader.ReadOverview(active, currentItem), "DIFFICULTY_SPEECH");
        }
        catch (Exception exception)
        {
            Log("DIFFICULTY_HANDLER_FAILED:" + exception.GetType().Name);
            // Resets only if nothing is bound or the bound id equals this controller's id, so a
            // failure cannot clear some other panel's binding.
            Deactivate(controller);
        }
    }

    internal void HandleNarratorSelection(DifficultyItemController? item)
    {
        try
        {
            // Items that do not belong to the active panel are rejected.
            var controller = _controller;
            // Succeeds only after CanHandle accepts the bound panel and the item's transform is a
            // descendant of that panel's transform.
            if (!TryResolveItem(item, out var native))
            {
                return;
            }

            // The narrator is remembered even when its text repeats, so Confirm names the last
            // narrator that took focus.
            _narrator = native;
            // controller is non-null here because TryResolveItem only returns true after CanHandle
            // accepted the same _controller.
            var announcement = _textReader.ReadChoice(controller!, native);
            var selectionId = GetSelectionId(native);
            if (IsDuplicate(selectionId, announcement))
            {
                Log("DIFFICULTY_ITEM_DUPLICATE item=" + selectionId);
                return;
            }

            Remember(selectionId, announcement);
            Speak(announcement, "DIFFICULTY_ITEM_SPEECH");
        }
        catch (Exception exception)
        {
            Log("DIFFICULTY_ITEM_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            var controller = _controller;
            var confirm = controller?.ConfirmButton;
            // Only focus landing on the active panel's confirm button is narrated; narrator focus
            // comes through HandleNarratorSelection, and other selectables belong to other modules.
            if (!CanHandle(controller) || selectable?.gameObject == null || confirm == null ||
                selectable.GetInstanceID() != confirm.GetInstanceID())
            {
                return;
            }

            // ResolveNarrator lets the confirm text name the narrator that last took focus, not
            // only the one whose toggle is on.
            var announcement = _textReader.ReadConfirm(controller!, ResolveNarrator(controller!));
            // The button's own instance id is used, so leaving a narrator for confirm always
            // differs from the remembered narrator id.
            var confirmSelectionId = selectable.GetInstanceID();
            if (IsDuplicate(confirmSelectionId, announcement))
            {
                return;
            }

            Remember(confirmSelectionId, announcement);
            Speak(announcement, "DIFFICULTY_CONFIRM_SPEECH");
        }
        catch (Exception exception)
        {
            Log("DIFFICULTY_CONFIRM_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandlePanelDisabled(PanelBase? panel)
    {
        try
        {
            var controller = panel?.gameObject?.GetComponent<DifficultyPanelController>();
            // With nothing bound, or a different panel bound, disabling a panel changes nothing.
            if (controller != null && _controllerId != 0 && controller.GetInstanceID() == _controllerId)
            {
                Deactivate(controller);
            }
        }
        catch (Exception exception)
        {
            Log("DIFFICULTY_DISABLE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void Deactivate(DifficultyPanelController? controller = null)
    {
        // A call naming some other controller is ignored; a call with no controller, or made while
        // nothing is bound, always resets.
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log("DIFFICULTY_MODULE_INACTIVE controller=" + _controllerId);
        }

        // Disable runs even when nothing was bound, so every reset leaves the help key off.
        _helpInput.Disable();
        _controller = null;
        _narrator = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // _disposed is set last, after Deactivate has run; from then on Activate and CanHandle
        // refuse all work.
        Deactivate();
        _helpInput.HelpRequested -= OnHelpRequested;
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnHelpRequested()
    {
        try
        {
            var controller = _controller;
            // Unlike focus handlers, help also requires the panel to be top-most, so a dialog over
            // it keeps help silent.
            if (!IsActiveContextTop(controller))
            {
                return;
            }
            Speak(_textReader.ReadHelp(controller!, ResolveNarrator(controller!)), "DIFFICULTY_HELP_SPEECH");
        }
        catch (Exception exception)
        {
            Log("DIFFICULTY_HELP_FAILED:" + exception.GetType().Name);
        }
    }

    private bool TryResolveItem(DifficultyItemController? item, out DifficultyItemController? native)
    {
        native = null;
        var controller = _controller;
        if (!CanHandle(controller) || item?.gameObject == null)
        {
            return false;
        }

        // The item is re-read from its own game object before the descendant check.
        var candidate = item.gameObject.GetComponent<DifficultyItemController>();
        if (candidate?.transform == null || controller?.transform == null ||
            !candidate.transform.IsChildOf(controller.transform))
        {
            return false;
        }

        native = candidate;
        return true;
    }

    /// <summary>
    /// The narrator last focused, while it is still live under the panel; otherwise the current one.
    /// </summary>
    private DifficultyItemController? ResolveNarrator(DifficultyPanelController controller)
    {
        // If the remembered narrator's object is gone or no longer under this panel, the lookup
        // falls back to the current focus or toggle.
        var narrator = _narrator;
        if (narrator?.gameObject != null && narrator.transform != null &&
            narrator.transform.IsChildOf(controller.transform))
        {
            return narrator;
        }

        return FindCurrentItem(controller);
    }

    /// <summary>
    /// The focused narrator when focus is on one; otherwise the narrator whose toggle is on.
    /// </summary>
    private static DifficultyItemController? FindCurrentItem(DifficultyPanelController controller)
    {
        // Each later selection source is consulted only when the earlier one yields no object.
        var selected = GameApplication.input?.currentSelectionGameObject;
        selected ??= GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        selected ??= EventSystem.current?.currentSelectedGameObject;
        var focused = selected?.GetComponent<DifficultyItemController>();
        if (focused?.transform != null && focused.transform.IsChildOf(controller.transform))
        {
            return focused;
        }

        // Inactive items are skipped, and the first item whose toggle is on wins. Null comes back
        // when none is on, and GetSelectionId then maps it to 0.
        var items = controller.gameObject?.GetComponentsInChildren<DifficultyItemController>(false);
        if (items == null)
        {
            return null;
        }

        for (int index = 0; index < items.Length; index++)
        {
            if (items[index]?.toggle?.isOn == true)
            {
                return items[index];
            }
        }

        return null;
    }

    private bool CanHandle(DifficultyPanelController? controller) =>
        !_disposed && _controllerId != 0 && controller?.gameObject != null &&
        controller.GetInstanceID() == _controllerId && controller.gameObject.activeInHierarchy;

    private bool IsActiveContextTop(DifficultyPanelController? controller)
    {
        if (!CanHandle(controller))
        {
            return false;
        }
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        // A missing or empty stack counts as top-most; otherwise the top entry's id must equal the
        // bound id.
        return stack is not { Count: > 0 } || stack.Peek()?.GetInstanceID() == _controllerId;
    }

    /// <summary>
    /// A null item gives 0, so Activate with no current narrator remembers id 0 with its choice
    /// text.
    /// </summary>
    private static int GetSelectionId(DifficultyItemController? item) => item?.GetInstanceID() ?? 0;

    /// <summary>
    /// Both id and ordinal text must match, so the same narrator with changed text is spoken again.
    /// </summary>
    private bool IsDuplicate(int selectionId, string announcement) =>
        _lastSelectionId == selectionId && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal);

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
    }

    private void Speak(string announcement, string marker, bool interrupt = true)
    {
        // An empty reader result is logged and not spoken. Callers have already stored it with
        // Remember, so a repeat of the empty text counts as a duplicate.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        var accepted = _speech.Speak(announcement, interrupt);
        // Only the announcement's length is logged, never its text.
        Log(accepted ? marker + "_OK length=" + announcement.Length : marker + "_FAILED");
    }

    private void Log(string message)
    {
        // A throwing diagnostic callback is swallowed so logging cannot break the game's panel or
        // focus events.
        try { _diagnostic(message); } catch { /* local diagnostics must not crash game events */ }
    }
}
