/*
 * Narrates the archive screen and the confirmation and name-input dialogs that open over it,
 * deciding at each focus change which of the three contexts owns the selected control. Activate,
 * HandleConfirmationShown and HandleNameInputShown record the controller and its instance ID. They
 * then either speak an overview at once or set a flag so the next focus announcement is prefixed
 * with it. A zero ID means that context is closed. Every selection check also requires the context
 * to be on top of the game's active control stack. A last-selection ID and text pair suppresses
 * repeats and is cleared whenever the context changes.
 */
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Announces the save/load archive screen together with its confirmation and name input dialogs.
/// </summary>
public sealed class UserArchiveAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly UserArchiveTextReader _textReader;

    private UserArchiveController? _archive = null;
    private ConfirmController? _confirmation = null;
    private UserArchiveNameInputController? _nameInput = null;
    /// <summary>
    /// The selection checks test these IDs rather than the references, so resetting an ID to zero
    /// is what closes a context.
    /// </summary>
    private int _archiveId = 0;
    private int _confirmationId = 0;
    private int _nameInputId = 0;
    /// <summary>
    /// Paired with _lastAnnouncement to skip speaking the same text for the same control twice.
    /// Changed text on the same control is still spoken.
    /// </summary>
    private int _lastSelectionId = 0;
    private string _lastAnnouncement = string.Empty;
    /// <summary>
    /// Each flag is true only while an overview is owed. It is set when a context opens and cleared
    /// once the overview has been spoken, either alone or joined to a focus announcement.
    /// </summary>
    private bool _needsArchiveOverview = false;
    private bool _needsConfirmationOverview = false;
    private bool _needsNameInputOverview = false;
    private bool _disposed = false;

    public UserArchiveAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new UserArchiveTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
    }

    internal void Activate(UserArchiveController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // A disposed module or an inactive screen is ignored silently, leaving any earlier state
        // untouched.
        if (_disposed || !IsActive(controller.gameObject)) return;

        try
        {
            // Clears dialogs and dedupe state left from an earlier archive screen, so stale dialog
            // IDs cannot make the new screen's controls fail IsArchiveSelection.
            Deactivate();
            _archive = controller;
            _archiveId = controller.GetInstanceID();
            _needsArchiveOverview = true;
            ResetSelection();
            Log("USER_ARCHIVE_MODULE_ACTIVE mode=" + (controller.IsSaveMode ? "save" : "load"));

            Selectable currentSelection = GetCurrentSelection();
            // When focus already sits on an archive control, the overview is joined to that
            // control's text in one utterance instead of being spoken twice.
            if (currentSelection is not null && IsArchiveSelection(currentSelection))
            {
                HandleSelection(currentSelection);
                return;
            }

            _needsArchiveOverview = false;
            Speak(_textReader.ReadOverview(controller), "USER_ARCHIVE_OVERVIEW_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // Passing the controller limits the reset to this screen's state.
            Deactivate(controller);
        }
    }

    internal void Deactivate(UserArchiveController? controller = null)
    {
        // With no controller, or when nothing is tracked, everything is cleared. A controller
        // whose ID differs from the tracked one leaves state alone, so a late call for an old
        // screen cannot wipe the current one.
        if (controller is not null
            && _archiveId != 0
            && controller.GetInstanceID() != _archiveId) return;

        _archive = null;
        _confirmation = null;
        _nameInput = null;
        _archiveId = 0;
        _confirmationId = 0;
        _nameInputId = 0;
        _needsArchiveOverview = false;
        _needsConfirmationOverview = false;
        _needsNameInputOverview = false;
        ResetSelection();
    }

    public void Dispose()
    {
        if (_disposed) return;
        Deactivate();
        // After this, Activate returns early and IsArchiveAlive is false, so the handlers either
        // do nothing or just clear state.
        _disposed = true;
    }

    internal bool HandleConfirmationShown(ConfirmController controller)
    {
        try
        {
            // A confirmation is taken over only while a live archive screen is tracked. The false
            // result reports that it was not.
            if (!IsArchiveAlive() || !IsActive(controller.gameObject)) return false;
            _confirmation = controller;
            _confirmationId = controller.GetInstanceID();
            // Opening a confirmation drops any name-input context, because only one dialog context
            // is tracked at a time.
            _nameInput = null;
            _nameInputId = 0;
            _needsConfirmationOverview = true;
            _needsNameInputOverview = false;
            ResetSelection();
            Log("USER_ARCHIVE_CONFIRM_ACTIVE");

            Selectable currentSelection = GetCurrentSelection();
            if (currentSelection is not null && IsConfirmationSelection(currentSelection))
            {
                HandleSelection(currentSelection);
                return true;
            }

            _needsConfirmationOverview = false;
            Speak(_textReader.ReadConfirmationOverview(controller), "USER_ARCHIVE_CONFIRM_OVERVIEW_SPEECH");
            return true;
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_CONFIRM_FAILED:" + exception.GetType().Name);
            // Drops only this confirmation's state, so the archive context keeps working after the
            // failure.
            HandleConfirmationClosing(controller);
            return false;
        }
    }

    internal void HandleConfirmationClosing(ConfirmController? controller)
    {
        // Ignores closes from other confirmation instances, and closes that arrive when no
        // confirmation is tracked.
        if (controller is null
            || _confirmationId == 0
            || controller.GetInstanceID() != _confirmationId) return;

        _confirmation = null;
        _confirmationId = 0;
        _needsConfirmationOverview = false;
        ResetSelection();
        Log("USER_ARCHIVE_CONFIRM_CLOSED");
    }

    internal void HandleNameInputShown(UserArchiveNameInputController controller)
    {
        try
        {
            UserArchiveController? archive = _archive;
            // Only the name-input controller owned by the current archive screen is accepted.
            if (!IsArchiveAlive()
                || !IsActive(controller.gameObject)
                || archive?.NameInputController is null
                || archive.NameInputController.GetInstanceID() != controller.GetInstanceID()) return;

            _nameInput = controller;
            _nameInputId = controller.GetInstanceID();
            _confirmation = null;
            _confirmationId = 0;
            _needsNameInputOverview = true;
            _needsConfirmationOverview = false;
            ResetSelection();
            Log("USER_ARCHIVE_NAME_INPUT_ACTIVE");

            Selectable currentSelection = GetCurrentSelection();
            if (currentSelection is not null && IsNameInputSelection(currentSelection))
            {
                HandleSelection(currentSelection);
                return;
            }

            _needsNameInputOverview = false;
            Speak(_textReader.ReadNameInputOverview(controller), "USER_ARCHIVE_NAME_OVERVIEW_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_NAME_INPUT_FAILED:" + exception.GetType().Name);
            HandleNameInputClosing(controller);
        }
    }

    internal void HandleNameInputClosing(UserArchiveNameInputController? controller)
    {
        if (controller is null
            || _nameInputId == 0
            || controller.GetInstanceID() != _nameInputId) return;

        _nameInput = null;
        _nameInputId = 0;
        _needsNameInputOverview = false;
        ResetSelection();
        Log("USER_ARCHIVE_NAME_INPUT_CLOSED");
    }

    internal void HandleNameChanged(UserArchiveNameInputController? controller)
    {
        try
        {
            if (!IsArchiveAlive()) { Deactivate(); return; }
            // Runs before the ID check so a dialog that was hidden or covered without a closing
            // call no longer counts as open.
            RefreshInactiveModalState();
            if (controller is null
                || controller.GetInstanceID() != _nameInputId
                || !IsNameInputContext()
                || controller.Input is null) return;

            string announcement = _textReader.ReadNameField(controller.Input);
            // Keyed on the field's instance ID, the same key HandleSelection uses when the field
            // itself is focused. Focus and value events therefore share one dedupe record, and
            // unchanged text is not repeated.
            if (IsDuplicate(controller.Input.GetInstanceID(), announcement)) return;
            Remember(controller.Input.GetInstanceID(), announcement);
            Speak(announcement, "USER_ARCHIVE_NAME_VALUE_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_NAME_VALUE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleNameEditingStarted(UserArchiveNameInputController? controller)
    {
        try
        {
            if (!IsArchiveAlive()) { Deactivate(); return; }
            RefreshInactiveModalState();
            if (controller is null
                || controller.GetInstanceID() != _nameInputId
                || !IsNameInputContext()) return;

            Speak(_textReader.ReadEditingState(), "USER_ARCHIVE_NAME_EDITING_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_NAME_EDITING_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleArchiveItemMoved(
        UserArchiveController? controller,
        UserArchiveItemController? item)
    {
        try
        {
            // Runs before the checks so a move made after a dialog vanished is tested against the
            // archive context again.
            RefreshInactiveModalState();
            if (controller is null
                || item is null
                || controller.GetInstanceID() != _archiveId
                || !IsArchiveAlive()
                || !IsArchiveSelection(item)) return;

            string announcement = _textReader.ReadItem(item);
            int selectionId = item.GetInstanceID();
            Log(
                "USER_ARCHIVE_ITEM_MOVED item=" + selectionId
                + " content=" + (IsActive(item.Content) ? "1" : "0")
                + " empty=" + (IsActive(item.EmptyContent) ? "1" : "0")
                + " length=" + announcement.Length);
            // Logged before the dedupe check, so moves that produce no speech still leave a trace.
            if (IsDuplicate(selectionId, announcement)) return;

            // Clears any pending overview without speaking it, so the item text is never later
            // prefixed with it.
            _needsArchiveOverview = false;
            Remember(selectionId, announcement);
            Speak(announcement, "USER_ARCHIVE_FOCUS_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_ITEM_MOVE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            if (!IsArchiveAlive()) { Deactivate(); return; }
            RefreshInactiveModalState();

            string announcement;
            int selectionId;
            // A control matches at most one branch, because IsArchiveSelection fails while either
            // dialog ID is set.
            if (IsNameInputSelection(selectable))
            {
                announcement = ReadNameInputSelection(selectable!);
                if (_needsNameInputOverview)
                {
                    announcement = NativeButtonTextReader.JoinSections(new[]
                    {
                        _textReader.ReadNameInputOverview(_nameInput),
                        announcement
                    });
                    _needsNameInputOverview = false;
                }
            }
            else if (IsConfirmationSelection(selectable))
            {
                Button? button = selectable!.gameObject.GetComponent<Button>();
                // A focused confirmation control without a Button is not read, and the
                // confirmation overview stays owed.
                if (button is null) return;
                announcement = _textReader.ReadButton(button);
                if (_needsConfirmationOverview)
                {
                    announcement = NativeButtonTextReader.JoinSections(new[]
                    {
                        _textReader.ReadConfirmationPrompt(_confirmation),
                        announcement
                    });
                    _needsConfirmationOverview = false;
                }
            }
            else if (IsArchiveSelection(selectable))
            {
                announcement = ReadArchiveSelection(selectable!);
                if (_needsArchiveOverview)
                {
                    announcement = NativeButtonTextReader.JoinSections(new[]
                    {
                        _textReader.ReadOverview(_archive),
                        announcement
                    });
                    _needsArchiveOverview = false;
                }
            }
            else return;

            selectionId = selectable!.GetInstanceID();
            if (IsDuplicate(selectionId, announcement)) return;
            Remember(selectionId, announcement);
            Speak(announcement, "USER_ARCHIVE_FOCUS_SPEECH");
        }
        catch (Exception exception)
        {
            Log("USER_ARCHIVE_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    private string ReadArchiveSelection(Selectable selectable)
    {
        // Archive slots are read as items. Other buttons are read with the item they sit under,
        // found by FindArchiveItem, or with no item when they sit outside one.
        UserArchiveItemController? item = selectable.gameObject.GetComponent<UserArchiveItemController>();
        if (item is not null) return _textReader.ReadItem(item);
        Button? button = selectable.gameObject.GetComponent<Button>();
        return button is null
            ? string.Empty
            : _textReader.ReadArchiveButton(button, FindArchiveItem(button.transform));
    }

    private string ReadNameInputSelection(Selectable selectable)
    {
        TMP_InputField? field = selectable.gameObject.GetComponent<TMP_InputField>();
        if (field is not null) return _textReader.ReadNameField(field);
        Button? button = selectable.gameObject.GetComponent<Button>();
        return button is not null && _nameInput is not null
            ? _textReader.ReadNameInputButton(_nameInput, button)
            : string.Empty;
    }

    private UserArchiveItemController? FindArchiveItem(Transform? transform)
    {
        Transform? archiveRoot = _archive?.transform;
        Transform? current = transform;
        // Walks up from the button and stops at the archive root, so a component above the screen
        // is never used. With no tracked archive the result is null.
        while (current is not null && archiveRoot is not null)
        {
            UserArchiveItemController? item = current.gameObject.GetComponent<UserArchiveItemController>();
            if (item is not null) return item;
            // For example, a button nested two levels below an item finds it on the second step
            // up.
            if (current.GetInstanceID() == archiveRoot.GetInstanceID()) break;
            current = current.parent;
        }
        return null;
    }

    private bool IsArchiveSelection(Selectable selectable)
    {
        return _confirmationId == 0
            && _nameInputId == 0
            && IsSelectionInside(selectable, _archive?.transform)
            && IsContextTop(_archiveId);
    }

    private bool IsConfirmationSelection(Selectable selectable)
    {
        return _confirmationId != 0
            && IsSelectionInside(selectable, _confirmation?.transform)
            && IsContextTop(_confirmationId);
    }

    private bool IsNameInputSelection(Selectable selectable)
    {
        return _nameInputId != 0
            && IsSelectionInside(selectable, _nameInput?.transform)
            && IsNameInputContext();
    }

    private bool IsNameInputContext()
    {
        return IsContextTop(_nameInputId);
    }

    private void RefreshInactiveModalState()
    {
        // Dialogs can disappear, or lose the top of the control stack, without a close event. Both
        // cases are caught here, and dedupe is reset so the archive control focused next is
        // announced.
        if (_confirmationId != 0 && (!IsComponentActive(_confirmation) || !IsContextTop(_confirmationId)))
        {
            _confirmation = null;
            _confirmationId = 0;
            _needsConfirmationOverview = false;
            ResetSelection();
            Log("USER_ARCHIVE_CONFIRM_CLOSED");
        }
        if (_nameInputId != 0 && (!IsComponentActive(_nameInput) || !IsContextTop(_nameInputId)))
        {
            _nameInput = null;
            _nameInputId = 0;
            _needsNameInputOverview = false;
            ResetSelection();
            Log("USER_ARCHIVE_NAME_INPUT_CLOSED");
        }
    }

    private bool IsContextTop(int expectedId)
    {
        if (expectedId == 0) return false;
        Il2CppSystem.Collections.Generic.Stack<ActiveControl>? stack =
            GameApplication.input?.activePanelManager?.activeControlStack;
        // A missing or empty stack counts as no competing panel, so the context is treated as on
        // top.
        if (stack is null || stack.Count == 0) return true;
        ActiveControl? top = stack.Peek();
        // Passes only when the top entry's instance ID equals the stored controller ID.
        return top is not null && top.GetInstanceID() == expectedId;
    }

    private static bool IsSelectionInside(Selectable selectable, Transform? root)
    {
        return selectable?.gameObject is not null
            && IsActive(selectable.gameObject)
            && selectable.enabled
            && selectable.transform is not null
            && root is not null
            && (selectable.transform.GetInstanceID() == root.GetInstanceID()
                || selectable.transform.IsChildOf(root));
    }
    private bool IsArchiveAlive() => !_disposed && _archive is not null && IsComponentActive(_archive);

    private static bool IsComponentActive(Component? component)
    {
        // Any exception while reading the object, such as from one already destroyed, counts as
        // inactive.
        try { return component is not null && IsActive(component.gameObject); }
        catch { return false; }
    }

    private static bool IsActive(GameObject? gameObject)
    {
        return gameObject is not null && gameObject.activeInHierarchy;
    }

    private static Selectable? GetCurrentSelection()
    {
        // Prefers the game's own selection record and falls back to the event system's selected
        // object.
        GameObject? selected = GameApplication.input?.currentSelectionGameObject
            ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        return selected is null ? null : selected.GetComponent<Selectable>();
    }

    private bool IsDuplicate(int selectionId, string announcement)
    {
        return _lastSelectionId == selectionId
            && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal);
    }

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
    }

    private void ResetSelection()
    {
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    private void Speak(string announcement, string marker)
    {
        // Empty text is logged as a failure and never sent to speech.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        // Each announcement interrupts current speech, so quick navigation voices only the latest
        // focus.
        bool spoken = _speech.Speak(announcement, interrupt: true);
        Log(spoken ? marker + "_OK length=" + announcement.Length : marker + "_FAILED");
    }

    private void Log(string message)
    {
        // A throwing diagnostic callback is swallowed, so logging cannot abort narration.
        try { _diagnostic(message); }
        catch { }
    }
}
