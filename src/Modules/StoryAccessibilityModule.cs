/*
 * Speaks story-page information for one tracked StoryController at a time. Activate records the
 * controller by instance id and enables a help key, and every later handler first checks that the
 * passed controller is that same active object. Item clicks read a detail text and skip it when
 * the quest and the text match the last ones remembered. Reward handling is split into two calls:
 * a Prepare call snapshots the quest state and point text before the reward runs, and the matching
 * Handle call compares afterwards, speaks the result and refreshes the remembered detail.
 * Diagnostic markers go to the injected callback, and failures inside that callback are swallowed.
 */
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;

namespace SultansGameAccessibility.Modules;

public sealed class StoryAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly StoryTextReader _textReader;
    private readonly PanelHelpInput _helpInput;
    /// <summary>
    /// Set together with _controllerId. A zero id means no page is active, and CanHandle then
    /// rejects every call.
    /// </summary>
    private StoryController? _controller;
    private int _controllerId;
    /// <summary>
    /// These hold the quest id and detail text last spoken or refreshed. HandleItemClicked uses the
    /// pair to drop repeated announcements.
    /// </summary>
    private int _lastQuestId;
    private string _lastDetailSnapshot = string.Empty;
    /// <summary>
    /// This snapshot is written by PrepareReward and read by HandleReward. It is cleared back to 0,
    /// false and empty after every HandleReward.
    /// </summary>
    private int _pendingRewardQuestId;
    private bool _pendingRewardReceived;
    private string _pendingRewardPointValue = string.Empty;
    /// <summary>
    /// This point text is taken by PrepareAllRewards. It is kept apart from the single-reward
    /// snapshot and reset after each HandleAllRewards.
    /// </summary>
    private string _pendingAllRewardPointValue = string.Empty;
    private bool _disposed;

    public StoryAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new StoryTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        _helpInput = new PanelHelpInput(diagnostic);
        // The subscription is removed in Dispose. Help requests that arrive while no page is
        // active are ignored by OnHelpRequested.
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void Activate(StoryController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject is null) return;

        try
        {
            // Fetching the component again through its GameObject confirms that the object still
            // carries a StoryController. An inactive page is not activated.
            StoryController? validController = controller.gameObject
                .GetComponent<StoryController>();
            if (validController?.gameObject is null ||
                !validController.gameObject.activeInHierarchy) return;

            // Any earlier page is reset first, including its help input and reward snapshots. Help
            // input is enabled only after that reset.
            Deactivate();
            _controller = validController;
            _controllerId = validController.GetInstanceID();
            _helpInput.Enable();
            Log("STORY_PAGE_MODULE_ACTIVE controller=" + _controllerId);
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_MODULE_ACTIVATE_FAILED:" + exc.GetType().Name);
            // Passing the controller makes the reset apply only if this controller is tracked or
            // nothing is tracked, so a failure does not drop another active page.
            Deactivate(controller);
        }
    }

    internal void Deactivate(StoryController? controller = null)
    {
        // A call that names a controller other than the tracked one is ignored. With no argument,
        // or with nothing tracked, the full reset runs.
        if (controller is not null && _controllerId != 0 &&
            controller.GetInstanceID() != _controllerId) return;
        if (_controllerId != 0)
            Log("STORY_PAGE_MODULE_INACTIVE controller=" + _controllerId);
        _helpInput.Disable();
        _controller = null;
        _controllerId = 0;
        _lastQuestId = 0;
        _lastDetailSnapshot = string.Empty;
        // ClearPendingReward leaves the all-rewards snapshot alone, so that snapshot is cleared on
        // the next line.
        ClearPendingReward();
        _pendingAllRewardPointValue = string.Empty;
    }

    public void Dispose()
    {
        // A second call returns at once. Deactivate runs before the help input is unhooked and
        // disposed.
        if (_disposed) return;
        Deactivate();
        _helpInput.HelpRequested -= OnHelpRequested;
        _helpInput.Dispose();
        _disposed = true;
    }

    internal void HandleItemClicked(StoryController controller, StoryItemController item)
    {
        try
        {
            if (!TryResolveItem(controller, item, out StoryItemController resolvedItem)) return;
            // The item's own quest id is used first, then the controller's current quest, and 0
            // when neither exists.
            int questId = resolvedItem.Item?.id ?? controller.CurrentQuest?.id ?? 0;
            string detail = _textReader.ReadDetail(controller, resolvedItem);
            // Example: clicking the same item twice with unchanged text speaks once and logs a
            // duplicate the second time. If the detail text changes for the same quest, it is
            // spoken again.
            if (_lastQuestId == questId &&
                string.Equals(_lastDetailSnapshot, detail, StringComparison.Ordinal))
            {
                Log("STORY_PAGE_FOCUS_DUPLICATE quest=" + questId);
                return;
            }

            // The detail is remembered before speaking, so an identical repeat is still suppressed
            // even if this speech attempt fails.
            RememberDetail(questId, detail);
            Speak(detail, "STORY_PAGE_FOCUS_SPEECH", questId,
                resolvedItem.GetInstanceID());
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_ITEM_FAILED:" + exc.GetType().Name);
        }
    }

    private void OnHelpRequested()
    {
        try
        {
            StoryController? controller = _controller;
            // Help is spoken only when this page is the top active panel, or when no panel stack
            // can be reached.
            if (controller is null || !IsActivePanelTop()) return;
            SpeakAction(_textReader.ReadOverview(controller), "STORY_PAGE_HELP_SPEECH");
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_HELP_FAILED:" + exc.GetType().Name);
        }
    }

    internal void HandleSortChanged(StoryController controller)
    {
        try
        {
            if (!CanHandle(controller)) return;
            SpeakAction(_textReader.ReadSortChanged(controller), "STORY_PAGE_SORT_SPEECH");
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_SORT_FAILED:" + exc.GetType().Name);
        }
    }

    internal void PrepareReward(StoryController controller)
    {
        // This method has no try block. An inactive or mismatched controller leaves the snapshot
        // fields unchanged.
        if (!CanHandle(controller)) return;
        QuestNode? quest = controller.CurrentQuest;
        _pendingRewardQuestId = quest?.id ?? 0;
        _pendingRewardReceived = quest?.isReceived ?? false;
        _pendingRewardPointValue = _textReader.ReadPointValue(controller);
    }

    internal void HandleReward(StoryController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                ClearPendingReward();
                return;
            }

            QuestNode? quest = controller.CurrentQuest;
            string currentPointValue = _textReader.ReadPointValue(controller);
            // This is true only when the current quest has the snapshot's quest id and, in
            // addition, either the quest went from not received to received or the point text
            // changed. Example: the snapshot holds quest 7, not received, points "10". Afterwards,
            // quest 7 received gives true; quest 7 still not received with points "10" gives
            // false; quest 8 gives false.
            bool activatedThisQuest = quest is not null &&
                quest.id == _pendingRewardQuestId &&
                ((!_pendingRewardReceived && quest.isReceived) ||
                 !string.Equals(_pendingRewardPointValue, currentPointValue,
                    StringComparison.Ordinal));
            SpeakAction(_textReader.ReadRewardResult(controller, activatedThisQuest),
                "STORY_PAGE_REWARD_SPEECH");
            // The remembered detail becomes the post-reward text of the controller's current item.
            // Focusing that item again right away with unchanged text is therefore treated as a
            // duplicate.
            RefreshRememberedDetail(controller);
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_REWARD_FAILED:" + exc.GetType().Name);
        }
        finally
        {
            // This runs on every exit path, so each PrepareReward snapshot feeds at most one
            // HandleReward.
            ClearPendingReward();
        }
    }

    internal void PrepareAllRewards(StoryController controller)
    {
        if (CanHandle(controller))
            _pendingAllRewardPointValue = _textReader.ReadPointValue(controller);
    }

    internal void HandleAllRewards(StoryController controller)
    {
        try
        {
            if (!CanHandle(controller)) return;
            string currentPointValue = _textReader.ReadPointValue(controller);
            // Any difference from the snapshot counts as a change. If PrepareAllRewards was
            // skipped, the snapshot is empty, so any non-empty point text reads as changed.
            bool changed = !string.Equals(
                _pendingAllRewardPointValue,
                currentPointValue,
                StringComparison.Ordinal);
            SpeakAction(_textReader.ReadAllRewardResult(controller, changed),
                "STORY_PAGE_ALL_REWARDS_SPEECH");
            RefreshRememberedDetail(controller);
        }
        catch (Exception exc)
        {
            Log("STORY_PAGE_ALL_REWARDS_FAILED:" + exc.GetType().Name);
        }
        finally
        {
            _pendingAllRewardPointValue = string.Empty;
        }
    }

    private bool TryResolveItem(StoryController controller, StoryItemController item,
        out StoryItemController nativeItem)
    {
        // This value is assigned only to satisfy the out parameter. Callers read the item only
        // when true is returned.
        nativeItem = null!;
        if (!CanHandle(controller) || item?.gameObject is null) return false;

        StoryItemController? validatedItem = item.gameObject
            .GetComponent<StoryItemController>();
        // The item must belong, through its StoryController reference, to the tracked page. Items
        // from another page instance are rejected.
        StoryController? ownerController = validatedItem?.StoryController?.gameObject
            ?.GetComponent<StoryController>();
        if (validatedItem is null || ownerController is null ||
            ownerController.GetInstanceID() != _controllerId) return false;

        nativeItem = validatedItem;
        return true;
    }

    private bool CanHandle(StoryController? controller)
    {
        // The call is rejected after disposal, when nothing is tracked, or when the page object is
        // missing or inactive. After that, the instance ids must match.
        if (_disposed || _controllerId == 0 ||
            controller?.gameObject is null || !controller.gameObject.activeInHierarchy)
            return false;

        StoryController? validController = controller.gameObject
            .GetComponent<StoryController>();
        return validController is not null &&
            validController.GetInstanceID() == _controllerId;
    }

    private bool IsActivePanelTop()
    {
        StoryController? controller = _controller;
        if (!CanHandle(controller)) return false;

        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        if (stack is not null && stack.Count > 0)
        {
            // Only the top entry of the stack counts, and the page itself must be that active
            // control.
            ActiveControl? activePanel = stack.Peek();
            return activePanel is not null &&
                activePanel.GetInstanceID() == _controllerId;
        }

        // This line is reached when the input system, panel manager or stack is missing, or when
        // the stack is empty. In those cases the page is treated as on top.
        return true;
    }

    private void RefreshRememberedDetail(StoryController controller)
    {
        // The controller's current item is read here, not the clicked one. The method returns
        // silently when that item or its component is missing.
        StoryItemController? item = controller.Current;
        if (item?.gameObject is null) return;
        StoryItemController? nativeItem = item.gameObject.GetComponent<StoryItemController>();
        if (nativeItem is null) return;

        int questId = nativeItem.Item?.id ?? controller.CurrentQuest?.id ?? 0;
        string detail = _textReader.ReadDetail(controller, nativeItem);
        RememberDetail(questId, detail);
    }

    private void RememberDetail(int questId, string detail)
    {
        _lastQuestId = questId;
        _lastDetailSnapshot = detail;
    }

    private void ClearPendingReward()
    {
        _pendingRewardQuestId = 0;
        _pendingRewardReceived = false;
        _pendingRewardPointValue = string.Empty;
    }

    /// <summary>
    /// Empty text is logged and not sent to speech. This variant adds the quest and item ids to the
    /// success marker, while SpeakAction logs only the length.
    /// </summary>
    private void Speak(string announcement, string marker, int questId, int itemId)
    {
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        bool success = _speech.Speak(announcement);
        Log(success
            ? marker + "_OK quest=" + questId + " item=" + itemId + " length=" + announcement.Length
            : marker + "_FAILED");
    }

    private void SpeakAction(string announcement, string marker)
    {
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        bool success = _speech.Speak(announcement);
        Log(success
            ? marker + "_OK length=" + announcement.Length
            : marker + "_FAILED");
    }

    private void Log(string message)
    {
        // Failures inside the diagnostic callback are swallowed, so logging cannot break a handler
        // or escape a catch block.
        try { _diagnostic(message); }
        catch { }
    }
}
