/*
 * Turns the rite result panel's content and control changes into speech, using stored text
 * snapshots so the same text is not spoken twice. Activate reads the current result, builds an
 * overview plus the selected control, and speaks it. Deactivate clears every snapshot. Event
 * handlers for selection, page advance (PrepareForAdvance before HandleAdvanced), appended text,
 * auto-play, operation-card pops and reward additions first check that the event belongs to the
 * active controller. After a reward announcement is queued, a protection flag makes control,
 * auto-play and page speech queue behind it rather than interrupt it. Activate's overview consumes
 * that flag.
 */
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

// Replaces visual stage discovery with semantic result speech while keeping the original panel.
// It owns its snapshots so stage advances and transferable-card reports are never duplicated.
public sealed class RiteResultAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Produces localized text for the panel, its controls, operation cards and reward cards.
    /// </summary>
    private readonly RiteResultTextReader _textReader;

    private RiteResultPanelController? _controller;
    /// <summary>
    /// Instance id of the active controller, or 0 when inactive. CanHandle compares event sources
    /// against it.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// The id of the last announced control. It is paired with _lastSelectionAnnouncement so a
    /// repeat of the same control with the same text is skipped.
    /// </summary>
    private int _lastSelectionId;
    /// <summary>
    /// Set when a reward announcement was accepted by speech. While it is set and the panel is
    /// active, other announcements queue instead of interrupting. Only Activate (after the
    /// overview) and Deactivate clear it.
    /// </summary>
    private bool _rewardQueueNeedsProtection;
    private bool _disposed;
    private string _lastSelectionAnnouncement = string.Empty;
    /// <summary>
    /// The last text spoken by the appended-text and page paths. Identical text is not repeated.
    /// </summary>
    private string _lastDynamicAnnouncement = string.Empty;
    /// <summary>
    /// The result text as last read. ReadNewText diffs against it to find only the appended part.
    /// </summary>
    private string _lastResultSnapshot = string.Empty;
    /// <summary>
    /// Text found new at PrepareForAdvance. It is spoken together with post-advance text in
    /// HandleAdvanced.
    /// </summary>
    private string _pendingAdvanceAnnouncement = string.Empty;
    /// <summary>
    /// The last announcement for each operation card id. A re-pop with unchanged text is skipped.
    /// </summary>
    private readonly Dictionary<int, string> _operationCardAnnouncements = [];
    /// <summary>
    /// Keys of the form id:uid:count for rewards already announced during this activation.
    /// </summary>
    private readonly HashSet<string> _rewardAnnouncements = new(StringComparer.Ordinal);

    public RiteResultAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        // The catalog is only validated and passed to the reader. It is not kept on this instance.
        ArgumentNullException.ThrowIfNull(localization);
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new RiteResultTextReader(localization);
    }

    public void Activate(RiteResultPanelController controller, string initialResult)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // Calls are ignored after disposal or while the panel's GameObject is inactive.
        if (_disposed || controller.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        try
        {
            // A reward announcement of the exact overview still owns the queue. Preserve it instead
            // of interrupting unrelated result navigation or silently consuming its identity.
            bool preserveRewardQueue = _rewardQueueNeedsProtection;
            // Deactivate clears the reward flag, so it is captured before the call and put back
            // after it.
            Deactivate();
            _rewardQueueNeedsProtection = preserveRewardQueue;
            _controller = controller;
            _controllerId = controller.GetInstanceID();
            _lastResultSnapshot = _textReader.ReadCurrentResult(controller);
            // When the panel shows no result yet, the initial result string becomes the diff base.
            if (_lastResultSnapshot.Length == 0)
            {
                _lastResultSnapshot = _textReader.ReadResultText(initialResult);
            }
            // Seeding the dynamic snapshot with the current result keeps the appended and page
            // paths from speaking it again right after the overview.
            _lastDynamicAnnouncement = _lastResultSnapshot;
            string overview = _textReader.ReadOverview(controller, initialResult);
            // The selection comes from the input layer's current object first, then from the event
            // system's selected object.
            UnityEngine.UI.Selectable? selected = GameApplication.input?.currentSelectionGameObject?.GetComponent<UnityEngine.UI.Selectable>()
                ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject?.GetComponent<UnityEngine.UI.Selectable>();
            if (selected is not null)
            {
                string selection = _textReader.ReadControl(controller, selected);
                if (selection.Length > 0)
                {
                    // A selection already at the end of the overview is not appended twice. It is
                    // still recorded, so HandleSelection skips it afterwards.
                    if (!overview.EndsWith(selection, StringComparison.Ordinal))
                    {
                        overview = NativeButtonTextReader.JoinSections([overview, selection]);
                    }
                    _lastSelectionId = selected.GetInstanceID();
                    _lastSelectionAnnouncement = selection;
                }
            }

            Log("RITE_RESULT_MODULE_ACTIVE");
            // While a reward is queued, the overview queues behind it instead of interrupting. It
            // then releases the protection flag.
            bool spoken = _speech.Speak(overview, interrupt: !preserveRewardQueue);
            if (preserveRewardQueue)
            {
                _rewardQueueNeedsProtection = false;
                Log("RITE_RESULT_REWARD_QUEUE_RELEASED consumer=overview");
            }
            Log(spoken ? "RITE_RESULT_OVERVIEW_SPEECH_OK length=" + overview.Length : "RITE_RESULT_OVERVIEW_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_MODULE_ACTIVATE_FAILED:" + ex.GetType().Name);
            // A failed activation clears only this controller's state.
            Deactivate(controller);
        }
    }

    public void Deactivate(RiteResultPanelController? controller = null)
    {
        // A different controller is ignored. No argument clears state unconditionally.
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastSelectionAnnouncement = string.Empty;
        _lastDynamicAnnouncement = string.Empty;
        _lastResultSnapshot = string.Empty;
        _pendingAdvanceAnnouncement = string.Empty;
        _operationCardAnnouncements.Clear();
        _rewardAnnouncements.Clear();
        _rewardQueueNeedsProtection = false;
    }

    public void Dispose()
    {
        // Repeated calls do nothing. Afterwards Activate returns early and IsActivePanel is false.
        if (_disposed)
        {
            return;
        }
        Deactivate();
        _disposed = true;
    }

    internal void HandleSelection(UnityEngine.UI.Selectable? selectable)
    {
        try
        {
            RiteResultPanelController? controller = _controller;
            // Selections count only while this panel is on top of the active control stack.
            if (controller is null || !IsActivePanelTop())
            {
                return;
            }

            string announcement = _textReader.ReadControl(controller, selectable);
            if (announcement.Length == 0)
            {
                return;
            }

            int id = selectable!.GetInstanceID();
            // Both the id and the text must match to skip, so the same control is spoken again
            // when its text changes.
            if (_lastSelectionId == id && string.Equals(_lastSelectionAnnouncement, announcement, StringComparison.Ordinal))
            {
                return;
            }
            _lastSelectionId = id;
            _lastSelectionAnnouncement = announcement;

            bool preserveReward = ShouldPreserveRewardQueue("control");
            bool spoken = _speech.Speak(announcement, interrupt: !preserveReward);
            Log(spoken
                ? "RITE_RESULT_CONTROL_SPEECH_OK length=" + announcement.Length
                : "RITE_RESULT_CONTROL_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_SELECTION_FAILED:" + ex.GetType().Name);
        }
    }

    // The game clears visible stages before mutating the next page. Snapshot on the previous
    // advance click, then speak only the genuinely new appended text after OnNextPage rebuilds.
    internal void PrepareForAdvance(RiteResultPanelController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }

            string current = _textReader.ReadCurrentResult(controller);
            _pendingAdvanceAnnouncement = ReadNewText(_lastResultSnapshot, current);
            // An empty read leaves the snapshot alone, so a cleared page does not reset the diff
            // base.
            if (current.Length > 0)
            {
                _lastResultSnapshot = current;
            }
            Log("RITE_RESULT_ADVANCE_PREPARED pending_length=" + _pendingAdvanceAnnouncement.Length);
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_ADVANCE_PREPARE_FAILED:" + ex.GetType().Name);
        }
    }

    internal void HandleAdvanced(RiteResultPanelController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }
            string current = _textReader.ReadCurrentResult(controller);
            // This diff is against the snapshot that PrepareForAdvance just updated. The pending
            // part is joined first, then cleared so a later advance without a prepare does not
            // reuse it.
            string visibleSincePrepared = ReadNewText(_lastResultSnapshot, current);
            string announcement = NativeButtonTextReader.JoinSections([_pendingAdvanceAnnouncement, visibleSincePrepared]);
            _pendingAdvanceAnnouncement = string.Empty;
            if (current.Length > 0)
            {
                _lastResultSnapshot = current;
            }
            SpeakDynamic(controller, announcement, "PAGE");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_ADVANCE_FAILED:" + ex.GetType().Name);
        }
    }

    // A short, already-current acquisition can be fully emitted by the one-argument-per-call vanilla
    // queue. Its appended notice is safe to voice, but ordinary AddText/AddMultiLanguageText calls
    // during page advancement rebuild the result panel and must instead be captured from the rebuilt tree.
    internal void HandleVisibleTextAppended(RiteResultPanelController controller, string? text)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }
            string announcement = _textReader.ReadResultText(text);
            // Text equal to the last dynamic announcement is dropped. For example, this happens
            // when the overview already read it.
            if (announcement.Length == 0 || string.Equals(_lastDynamicAnnouncement, announcement, StringComparison.Ordinal))
            {
                return;
            }
            string currentVisible = _textReader.ReadCurrentResult(controller);
            // Moving the snapshot to the visible text excludes this already-spoken text from the
            // next page diff.
            if (currentVisible.Length > 0)
            {
                _lastResultSnapshot = currentVisible;
            }
            _lastDynamicAnnouncement = announcement;
            bool spoken = _speech.Speak(announcement, interrupt: false);
            Log(spoken
                ? "RITE_RESULT_APPENDED_TEXT_SPEECH_OK queued=1 length=" + announcement.Length
                : "RITE_RESULT_APPENDED_TEXT_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_APPENDED_TEXT_FAILED:" + ex.GetType().Name);
        }
    }

    internal void HandleAutoPlayChanged(RiteResultPanelController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }
            string announcement = _textReader.ReadAutoControl(controller);
            if (announcement.Length == 0)
            {
                return;
            }
            // The text is stored as the last selection text, so HandleSelection skips it if the
            // last selected control reports the same text. The stored id is left unchanged.
            _lastSelectionAnnouncement = announcement;
            bool preserveReward = ShouldPreserveRewardQueue("auto");
            bool spoken = _speech.Speak(announcement, interrupt: !preserveReward);
            Log(spoken ? "RITE_RESULT_AUTO_SPEECH_OK" : "RITE_RESULT_AUTO_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_AUTO_FAILED:" + ex.GetType().Name);
        }
    }

    internal void HandleOperationCardPop(OpCardNewController? source)
    {
        try
        {
            RiteResultPanelController? controller = _controller;
            OpCardNewController? card = source?.gameObject?.GetComponent<OpCardNewController>();
            // The card is resolved from its GameObject and must lie under the controller's opCards
            // transform. This path checks only that the panel is active, not that it is on top of
            // the stack.
            if (controller is null || card?.gameObject is null || !card.gameObject.activeInHierarchy
                || !IsActivePanel() || !BelongsTo(card.transform, controller.opCards))
            {
                return;
            }
            string announcement = _textReader.ReadOperationCard(card);
            if (announcement.Length == 0)
            {
                return;
            }
            int cardId = card.GetInstanceID();
            if (_operationCardAnnouncements.TryGetValue(cardId, out string? previous)
                && string.Equals(previous, announcement, StringComparison.Ordinal))
            {
                return;
            }
            // Speech is queued so card changes never cut off other result speech.
            _operationCardAnnouncements[cardId] = announcement;
            bool spoken = _speech.Speak(announcement, interrupt: false);
            Log(spoken
                ? "RITE_RESULT_CARD_CHANGE_SPEECH_OK queued=1 length=" + announcement.Length
                : "RITE_RESULT_CARD_CHANGE_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_CARD_CHANGE_FAILED:" + ex.GetType().Name);
        }
    }

    // Read the exact synthesized card vanilla synchronously added to the player inventory. The
    // owner only reads its schema text; it never decides whether the card can exist there.
    internal void HandleRewardAdded(Player? player, NoteType noteType, int id, int uid, int count)
    {
        try
        {
            // Only GetCard notes with a positive id and uid are handled, and only while the panel
            // is active.
            if (player is null || noteType != NoteType.GetCard || id <= 0 || uid <= 0 || !IsActivePanel())
            {
                return;
            }
            // For id 12, uid 345 and count 1 the key is "12:345:1". The same card reported with a
            // different count gets a new key.
            string rewardKey = id + ":" + uid + ":" + count;
            if (_rewardAnnouncements.Contains(rewardKey))
            {
                return;
            }
            Card? reward = player.GetCardByUId(id, uid);
            // The lookup must return a card with the same id and uid. Otherwise the reward is
            // logged and skipped.
            if (reward is null || reward.id != id || reward.uid != uid)
            {
                Log("RITE_RESULT_CARD_REWARD_NOT_FOUND id=" + id + " uid=" + uid);
                return;
            }
            string announcement = _textReader.ReadRewardCard(reward);
            if (announcement.Length == 0)
            {
                return;
            }
            // The key is recorded only once readable text exists, so a reward with empty text can
            // be announced on a later call.
            _rewardAnnouncements.Add(rewardKey);
            bool spoken = _speech.Speak(announcement, interrupt: false);
            // Protection is armed only when the speech output accepted the announcement.
            if (spoken)
            {
                _rewardQueueNeedsProtection = true;
            }
            Log(spoken
                ? "RITE_RESULT_CARD_REWARD_SPEECH_OK queued=1 length=" + announcement.Length
                : "RITE_RESULT_CARD_REWARD_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_CARD_REWARD_FAILED:" + ex.GetType().Name);
        }
    }

    /// <summary>
    /// Reports whether callers should queue rather than interrupt. It does not clear the flag. On
    /// any exception it returns false, so speech interrupts as usual.
    /// </summary>
    internal bool ShouldPreserveRewardQueue(string consumer)
    {
        try
        {
            if (!_rewardQueueNeedsProtection || !IsActivePanel())
            {
                return false;
            }
            Log("RITE_RESULT_REWARD_QUEUE_PRESERVED consumer=" + consumer);
            return true;
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_REWARD_QUEUE_CHECK_FAILED:" + ex.GetType().Name);
            return false;
        }
    }

    private void SpeakDynamic(RiteResultPanelController controller, string announcement, string kind)
    {
        try
        {
            // The controller check is repeated here because this method is reached from the page
            // path. Empty text and a repeat of the last dynamic announcement are dropped.
            if (!CanHandle(controller) || announcement.Length == 0
                || string.Equals(_lastDynamicAnnouncement, announcement, StringComparison.Ordinal))
            {
                return;
            }
            _lastDynamicAnnouncement = announcement;
            bool preserveReward = ShouldPreserveRewardQueue("dynamic");
            bool spoken = _speech.Speak(announcement, interrupt: !preserveReward);
            Log(spoken
                ? "RITE_RESULT_DYNAMIC_SPEECH_OK kind=" + kind + " length=" + announcement.Length
                : "RITE_RESULT_DYNAMIC_SPEECH_FAILED kind=" + kind);
        }
        catch (Exception ex)
        {
            Log("RITE_RESULT_DYNAMIC_FAILED:" + ex.GetType().Name);
        }
    }

    private bool CanHandle(RiteResultPanelController controller)
    {
        // The event must come from the exact activated controller, and that panel must be on top.
        return controller.GetInstanceID() == _controllerId && IsActivePanelTop();
    }

    /// <summary>
    /// Checks only that the panel is live and active, not the stack. The card and reward paths use
    /// it.
    /// </summary>
    private bool IsActivePanel()
    {
        return !_disposed && _controllerId != 0
            && _controller?.gameObject is not null
            && _controller.gameObject.activeInHierarchy;
    }

    private bool IsActivePanelTop()
    {
        RiteResultPanelController? controller = _controller;
        if (controller?.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        if (stack is not null && stack.Count > 0)
        {
            ActiveControl? top = stack.Peek();
            // The top entry is compared by instance id with the active controller.
            return top is not null && top.GetInstanceID() == _controllerId;
        }
        // Some active panel containers omit the optional stack. An active exact controller is then
        // the strongest observable top-level context available to this owner.
        return true;
    }

    private static bool BelongsTo(Transform? child, Transform? parent)
    {
        // True when the child is the parent itself or lies anywhere beneath it.
        return child is not null && parent is not null
            && (child.GetInstanceID() == parent.GetInstanceID() || child.IsChildOf(parent));
    }

    /// <summary>
    /// Returns only the appended tail when the current text extends the previous one: previous "A",
    /// current "A B" gives "B". Unchanged or empty current text gives an empty string. Text that
    /// does not start with the previous snapshot, or any text after an empty snapshot, is returned
    /// whole.
    /// </summary>
    private static string ReadNewText(string previous, string current)
    {
        if (current.Length == 0 || string.Equals(previous, current, StringComparison.Ordinal))
        {
            return string.Empty;
        }
        if (previous.Length > 0 && current.StartsWith(previous, StringComparison.Ordinal))
        {
            return current[previous.Length..].Trim();
        }
        return current;
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must never affect the live game or accessibility queue.
        }
    }
}
