/*
 * Announces new game notifications and visual pop-ups through speech and reads the notification
 * history list while it is open. Activate binds one GameController and its note list by instance
 * ID, and Deactivate clears all bindings and pending state. A notification passes a keyed
 * handshake: BeginNotification counts the key as in flight, HandleItemTextReady stores the text or
 * speaks it, and CompleteNotification speaks stored text or marks the key as awaiting text. Speech
 * therefore happens whichever of text and completion arrives first. Story and achievement pop-ups
 * are read from their visible text and deduplicated per controller. Notification speech is queued
 * without interrupting, while history focus speech interrupts by the speech output's default.
 */
using System;
using Il2CppSystem.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;

namespace SultansGameAccessibility.Modules;

public sealed class NotificationAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly NotificationTextReader _textReader;
    private GameController? _gameController;
    private NoteListController? _noteList;
    /// <summary>
    /// Instance IDs of the bound game and note list controllers; 0 means unbound, and ownership and
    /// top-of-stack checks compare against these.
    /// </summary>
    private int _gameControllerId;
    private int _noteListId;
    /// <summary>
    /// Last spoken history selection and its text, used to skip repeated focus speech.
    /// </summary>
    private int _lastSelectionId;
    private string _lastSelectionAnnouncement = string.Empty;
    /// <summary>
    /// Gates history focus speech and stops HandleHistoryOpened from running twice for one opening.
    /// </summary>
    private bool _historyOpen;
    /// <summary>
    /// Set on opening so the history overview is prefixed to the first focus announcement, then
    /// cleared.
    /// </summary>
    private bool _needsOverview;
    private bool _disposed;
    /// <summary>
    /// Keys between BeginNotification and CompleteNotification, counted because the same key may be
    /// begun again before completing.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, int> _inFlight =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Keys already completed whose text has not arrived yet, counted so each completion can be
    /// spoken once.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, int> _awaitingText =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Text that arrived while its key was still in flight, spoken when the key completes.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, string> _formattedText =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Last announced stamp per visual pop-up controller ID.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, string> _visualAnnouncements = [];

    public NotificationAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        ArgumentNullException.ThrowIfNull(localization);
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new NotificationTextReader(localization);
    }

    public void Activate(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // A controller without a note list is never bound.
        if (_disposed ||
            controller.gameObject == null ||
            !controller.gameObject.activeInHierarchy ||
            controller.noteListController == null)
        {
            return;
        }

        try
        {
            var controllerId = controller.GetInstanceID();
            // Re-activating the same controller keeps history state and pending notifications
            // instead of resetting them.
            if (controllerId == _gameControllerId)
            {
                return;
            }

            Deactivate();
            _gameController = controller;
            _gameControllerId = controllerId;
            _noteList = controller.noteListController;
            _noteListId = _noteList.GetInstanceID();
            Log("NOTIFICATION_MODULE_ACTIVE");
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            Deactivate();
        }
    }

    public void Deactivate(GameController? controller = null)
    {
        // A call naming a different controller than the bound one is ignored; with no argument, or
        // nothing bound, everything is cleared.
        if (controller != null && _gameControllerId != 0 &&
            controller.GetInstanceID() != _gameControllerId)
        {
            return;
        }

        _gameController = null;
        _noteList = null;
        _gameControllerId = 0;
        _noteListId = 0;
        _lastSelectionId = 0;
        _lastSelectionAnnouncement = string.Empty;
        _historyOpen = false;
        _needsOverview = false;
        // Pending bookkeeping is dropped, so text arriving later for an old key is not spoken.
        _inFlight.Clear();
        _awaitingText.Clear();
        _formattedText.Clear();
        _visualAnnouncements.Clear();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _disposed = true;
    }

    internal void HandleHistoryOpened(NoteListController controller)
    {
        try
        {
            // A second open signal while already open is ignored.
            if (!IsOwnedController(controller) || _historyOpen)
            {
                return;
            }

            _historyOpen = true;
            _needsOverview = true;
            _lastSelectionId = 0;
            _lastSelectionAnnouncement = string.Empty;
            Log("NOTIFICATION_HISTORY_OPEN");

            // When focus already sits on a history control, it is spoken with the overview
            // prefixed because _needsOverview is still true; otherwise the overview is spoken
            // alone.
            var selected = GameApplication.input?.currentSelectionGameObject
                ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject;
            var selectable = selected?.GetComponent<Selectable>();
            if (selectable != null && IsHistoryControl(selectable))
            {
                HandleSelection(selectable);
                return;
            }

            _needsOverview = false;
            var overview = _textReader.ReadOverview();
            var queued = _speech.Speak(overview);
            Log(queued ? "NOTIFICATION_OVERVIEW_SPEECH_OK" : "NOTIFICATION_OVERVIEW_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_HISTORY_OPEN_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleShowCompleted(NoteListController controller)
    {
        try
        {
            if (!IsOwnedController(controller))
            {
                return;
            }

            // The close button's active state signals the list state: active means opened,
            // inactive while marked open means closed.
            if (controller.CloseBtn?.activeInHierarchy == true)
            {
                HandleHistoryOpened(controller);
            }
            else if (_historyOpen)
            {
                HandleHistoryClosed(controller);
            }
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_SHOW_STATE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleHistoryClosed(NoteListController controller)
    {
        if (!IsOwnedController(controller))
        {
            return;
        }

        _historyOpen = false;
        _needsOverview = false;
        _lastSelectionId = 0;
        _lastSelectionAnnouncement = string.Empty;
        Log("NOTIFICATION_HISTORY_CLOSED");
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            if (!IsHistoryControl(selectable) || !IsHistoryContext())
            {
                return;
            }

            var item = selectable.gameObject.GetComponent<NoteItemController>();
            string announcement;
            if (item != null)
            {
                // History focus includes the item's state, unlike automatic notification speech.
                announcement = _textReader.ReadItem(item, true);
            }
            else
            {
                // _noteList is set here because IsHistoryContext already required
                // CanQueueNotifications.
                var closeButton = _noteList!.CloseBtn?.GetComponent<Button>();
                if (closeButton == null ||
                    closeButton.GetInstanceID() != selectable.GetInstanceID())
                {
                    return;
                }
                announcement = _textReader.ReadClose(closeButton);
            }

            // The overview is consumed once, by the first focus announcement after opening.
            if (_needsOverview)
            {
                announcement = NativeButtonTextReader.JoinSections(
                    _textReader.ReadOverview(),
                    announcement);
                _needsOverview = false;
            }

            var selectionId = selectable.GetInstanceID();
            // The same selectable with unchanged text is not spoken again.
            if (_lastSelectionId == selectionId &&
                string.Equals(
                    _lastSelectionAnnouncement,
                    announcement,
                    StringComparison.Ordinal))
            {
                return;
            }

            _lastSelectionId = selectionId;
            _lastSelectionAnnouncement = announcement;
            var queued = _speech.Speak(announcement);
            Log(queued
                ? "NOTIFICATION_FOCUS_SPEECH_OK length=" + announcement.Length
                : "NOTIFICATION_FOCUS_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal string BeginNotification(NoteType noteType, int id, int uid, int count)
    {
        try
        {
            if (!CanQueueNotifications())
            {
                return string.Empty;
            }

            // For example, type 2, id 15, uid 300 and count 1 give the key 2:15:300:1, the same
            // key BuildKey(Note) builds for the matching item.
            var key = BuildKey((int)noteType, id, uid, count);
            if (!_inFlight.TryAdd(key, 1))
            {
                _inFlight[key]++;
            }
            // Only the outermost Begin for a key discards leftover text; nested Begins keep text
            // that has already arrived.
            if (_inFlight[key] == 1)
            {
                _formattedText.Remove(key);
            }

            Log("NOTIFICATION_ADD_BEGIN key=" + key);
            return key;
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_ADD_BEGIN_FAILED:" + exception.GetType().Name);
            return string.Empty;
        }
    }

    internal void CompleteNotification(string key)
    {
        try
        {
            // An empty key, as returned when Begin fails or notifications are unavailable, or a
            // key not in flight, is ignored.
            if (key.Length == 0 || !_inFlight.TryGetValue(key, out var referenceCount))
            {
                return;
            }

            // The key leaves the in-flight set only when its count drops to zero.
            if (referenceCount <= 1)
            {
                _inFlight.Remove(key);
            }
            else
            {
                _inFlight[key] = referenceCount - 1;
            }

            // Text that came during flight is spoken now and removed, so a later completion of the
            // same key waits for new text.
            if (_formattedText.Remove(key, out var announcement))
            {
                QueueNotification(announcement);
                return;
            }

            // No text yet, so this completion is parked and the next matching HandleItemTextReady
            // speaks it.
            if (!_awaitingText.TryAdd(key, 1))
            {
                _awaitingText[key]++;
            }
            Log("NOTIFICATION_ADD_AWAITING_TEXT key=" + key);
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_ADD_COMPLETE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleItemTextReady(NoteItemController item)
    {
        try
        {
            // Items outside the bound note list's container are ignored.
            if (!CanQueueNotifications() || item?.Note == null || !IsOwnedItem(item))
            {
                return;
            }

            var key = BuildKey(item.Note);
            // State is left out so only the notification text is spoken automatically.
            var announcement = _textReader.ReadItem(item, includeState: false);
            if (announcement.Length == 0)
            {
                return;
            }

            if (_inFlight.ContainsKey(key))
            {
                // While any Begin for the key is open, the latest text overwrites earlier text and
                // waits for completion.
                _formattedText[key] = announcement;
                Log("NOTIFICATION_ITEM_TEXT_READY phase=in_flight length=" + announcement.Length);
                return;
            }

            // Text for a key that was neither in flight nor awaiting is dropped, so ordinary item
            // refreshes are not spoken.
            if (!_awaitingText.TryGetValue(key, out var referenceCount) || referenceCount < 1)
            {
                return;
            }

            // Each awaiting completion consumes one text-ready event; the key is removed when its
            // count reaches zero.
            if (referenceCount == 1)
            {
                _awaitingText.Remove(key);
            }
            else
            {
                _awaitingText[key] = referenceCount - 1;
            }

            Log("NOTIFICATION_ITEM_TEXT_READY phase=after_add length=" + announcement.Length);
            QueueNotification(announcement);
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_ITEM_TEXT_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleStoryVisualNotification(StoryNotifyController controller)
    {
        try
        {
            if (controller?.Current == null)
            {
                // An empty pop-up clears its stamp so the same content can be announced again when
                // it returns.
                ForgetVisualNotification(controller);
                return;
            }

            QueueVisualNotification(
                controller,
                controller.Current.id,
                "story");
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_VISUAL_SPEECH_FAILED source=story error=" +
                exception.GetType().Name);
        }
    }

    internal void HandleAchievementVisualNotification(
        AchievementNotifyController controller)
    {
        try
        {
            if (controller?.Current == null)
            {
                ForgetVisualNotification(controller);
                return;
            }

            QueueVisualNotification(
                controller,
                controller.Current.id,
                "achievement");
        }
        catch (Exception exception)
        {
            Log("NOTIFICATION_VISUAL_SPEECH_FAILED source=achievement error=" +
                exception.GetType().Name);
        }
    }

    private void QueueVisualNotification(
        UnityEngine.Component controller,
        int currentId,
        string source)
    {
        if (!CanQueueNotifications() ||
            controller?.gameObject == null ||
            !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        // The announcement is the text visible on the pop-up's game object rather than the
        // notification data.
        var announcement = NativeButtonTextReader.Read(controller.gameObject);
        if (announcement.Length == 0)
        {
            Log("NOTIFICATION_VISUAL_SPEECH_FAILED source=" + source + " error=empty_text");
            return;
        }

        var controllerId = controller.GetInstanceID();
        // For example, id 7 with text T gives the stamp 7:T; an unchanged stamp is skipped, while
        // a change in either id or text is spoken.
        var stamp = currentId + ":" + announcement;
        if (_visualAnnouncements.TryGetValue(controllerId, out var previousStamp) &&
            string.Equals(previousStamp, stamp, StringComparison.Ordinal))
        {
            return;
        }

        _visualAnnouncements[controllerId] = stamp;
        var queued = QueueNotification(announcement);
        Log(queued
            ? "NOTIFICATION_VISUAL_SPEECH_OK source=" + source +
              " queued=1 length=" + announcement.Length
            : "NOTIFICATION_VISUAL_SPEECH_FAILED source=" + source);
    }

    private void ForgetVisualNotification(UnityEngine.Component? controller)
    {
        if (controller != null)
        {
            _visualAnnouncements.Remove(controller.GetInstanceID());
        }
    }

    private bool QueueNotification(string text)
    {
        // Not interrupting lets several notifications queue behind current speech instead of
        // cutting each other off.
        var queued = _speech.Speak(text, interrupt: false);
        Log(queued
            ? "NOTIFICATION_AUTO_SPEECH_OK queued=1 length=" + text.Length
            : "NOTIFICATION_AUTO_SPEECH_FAILED");
        return queued;
    }

    private bool IsOwnedController(NoteListController? controller)
    {
        return controller != null &&
               controller.GetInstanceID() == _noteListId &&
               controller.gameObject != null &&
               controller.gameObject.activeInHierarchy;
    }

    private bool IsOwnedItem(NoteItemController item)
    {
        // An item belongs to the list when its transform is the container itself or any descendant
        // of it.
        var container = _noteList?.NoteContainer;
        return item.gameObject != null &&
               item.transform != null &&
               container != null &&
               (item.transform.GetInstanceID() == container.GetInstanceID() ||
                item.transform.IsChildOf(container));
    }

    private bool IsHistoryControl(Selectable selectable)
    {
        // Only enabled, active note items in the bound container, or the close button itself,
        // count while the history is open.
        if (!_historyOpen ||
            selectable?.gameObject == null ||
            !selectable.gameObject.activeInHierarchy ||
            !selectable.enabled)
        {
            return false;
        }

        var item = selectable.gameObject.GetComponent<NoteItemController>();
        if (item != null)
        {
            return IsOwnedItem(item);
        }

        var closeButton = _noteList?.CloseBtn?.GetComponent<Button>();
        return closeButton != null &&
               closeButton.GetInstanceID() == selectable.GetInstanceID();
    }

    private bool IsHistoryContext()
    {
        if (!_historyOpen || !CanQueueNotifications())
        {
            return false;
        }

        // An unavailable or empty control stack counts as history context; otherwise the top entry
        // must be the note list or the game controller.
        var activeControls = GameApplication.input?.activePanelManager?.activeControlStack;
        if (activeControls == null || activeControls.Count == 0)
        {
            return true;
        }

        var top = activeControls.Peek();
        if (top == null)
        {
            return false;
        }
        var topId = top.GetInstanceID();
        return topId == _noteListId || topId == _gameControllerId;
    }

    private bool CanQueueNotifications()
    {
        // Requires a live module with both bound objects still present.
        return !_disposed &&
               _gameController?.gameObject != null &&
               _noteList?.gameObject != null;
    }

    private static string BuildKey(Note note)
    {
        return BuildKey((int)note.type, note.id, note.uid, note.count);
    }

    private static string BuildKey(int type, int id, int uid, int count)
    {
        return type + ":" + id + ":" + uid + ":" + count;
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must never alter game notification behavior.
        }
    }
}
