/*
 * Builds spoken text for the story quest page from a StoryController. The overview joins the
 * game's page title and description, the point count, navigation hints and the sort and claim-all
 * controls. The detail describes one quest item: its title, status, description, each target's
 * completion and the reward. Short announcements report sort changes and claim results. On-screen
 * labels count only when enabled and active in the hierarchy; the local catalog supplies hints and
 * fallback wording.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SultansGameAccessibility.Localization;
using TMPro;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class StoryTextReader
{
    private readonly LocalizationCatalog _localization;

    internal StoryTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(StoryController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Both values are game translations. An empty title is replaced by the local overview
        // wording.
        var title = NativeButtonTextReader.ReadGameTranslation("STORY_TITLE");
        var description = NativeButtonTextReader.ReadGameTranslation("STORY_DESC");
        var sortMode = ReadControl(controller.SortToggle, "story_page.control.sort");
        var allRewards = ReadControl(controller.AllReward, "story_page.control.all_reward");
        var points = ReadPointCount(controller);

        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("story_page.overview"),
            description,
            points,
            _localization.Get("story_page.navigation_hint"),
            _localization.Get("story_page.current_reward_hint"),
            sortMode,
            _localization.Get("story_page.control.sort_hint"),
            allRewards,
            _localization.Get("story_page.control.all_reward_hint"),
            _localization.Get("story_page.return_hint"));
    }

    internal string ReadDetail(StoryController controller, StoryItemController item)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(item);

        // Prefers the item's own quest over the controller's current quest. A null quest is
        // handled by ReadStatus and ReadTargets.
        var quest = item.Item ?? controller.CurrentQuest;
        // The controller's quest panel title wins, with the item's own title as the fallback.
        var title = ReadVisibleText(controller.QuestTitle);
        if (title.Length == 0)
            title = ReadVisibleText(item.Title);
        var description = ReadVisibleText(controller.QuestDesc);
        var rewardPoints = ReadVisibleText(controller.QuestPoint);
        var reward = rewardPoints.Length == 0
            ? string.Empty
            : Format("story_page.reward_points", rewardPoints);
        // The claim hint appears only for a quest that is complete but not yet received.
        var claimHint = quest?.isComplete == true && !quest.isReceived
            ? _localization.Get("story_page.claim_hint")
            : string.Empty;

        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("story_page.unreadable_story"),
            ReadStatus(quest),
            description,
            ReadTargets(controller, quest),
            reward,
            claimHint);
    }

    internal string ReadSortChanged(StoryController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // A sort toggle that is on means claimable quests first. A toggle that is off or missing
        // means received quests first.
        var mode = _localization.Get(controller.SortToggle?.isOn == true
            ? "story_page.sort.claimable_first"
            : "story_page.sort.received_first");
        return Format("story_page.sort_changed", mode);
    }

    /// <summary>
    /// The status is reread from CurrentQuest, so it reflects the quest state after the claim
    /// attempt.
    /// </summary>
    internal string ReadRewardResult(StoryController controller, bool changed)
    {
        return NativeButtonTextReader.JoinSections(
            _localization.Get(changed ? "story_page.reward_received" : "story_page.reward_unchanged"),
            ReadStatus(controller.CurrentQuest),
            ReadPointCount(controller));
    }

    internal string ReadAllRewardResult(StoryController controller, bool changed)
    {
        return NativeButtonTextReader.JoinSections(
            _localization.Get(changed ? "story_page.all_rewards_received" : "story_page.all_rewards_unchanged"),
            ReadPointCount(controller));
    }

    internal string ReadPointValue(StoryController controller)
    {
        return ReadVisibleText(controller.PointCount);
    }

    private string ReadPointCount(StoryController controller)
    {
        var points = ReadPointValue(controller);
        // Empty when no point count label is visible.
        return points.Length <= 0 ? string.Empty : Format("story_page.point_count", points);
    }

    /// <summary>
    /// Pairs each active target row, by index, with quest.target. A row past the array's end or
    /// with a null target reads as incomplete: with 3 rows and 2 targets, the third row is
    /// incomplete. When no row is added, the heading is followed by the unreadable placeholder.
    /// </summary>
    private string ReadTargets(StoryController controller, QuestNode? quest)
    {
        var targets = quest?.target;
        var items = controller.QuestTargetItemContainer?.gameObject?.GetComponentsInChildren<StoryTargetItemController>(false);
        var sections = new List<string> { _localization.Get("story_page.section.targets") };
        if (items is not null)
        {
            for (var index = 0; index < items.Length; index++)
            {
                var item = items[index];
                if (item?.gameObject is null)
                    continue;

                var content = ReadVisibleText(item.Content);
                var target = targets is not null && index < targets.Length ? targets[index] : null;
                sections.Add(NativeButtonTextReader.JoinSections(
                    _localization.Get(target?.isComplete == true
                        ? "story_page.target.complete"
                        : "story_page.target.incomplete"),
                    content.Length > 0 ? content : _localization.Get("story_page.target.unreadable")));
            }
        }

        if (sections.Count == 1)
            sections.Add(_localization.Get("story_page.target.unreadable"));

        return NativeButtonTextReader.JoinSections(sections.ToArray());
    }

    private string ReadStatus(QuestNode? quest)
    {
        // Received is checked before complete, so a received quest never reads as claimable.
        var key = quest is null
            ? "story_page.status.unknown"
            : quest.isReceived
                ? "story_page.status.received"
                : quest.isComplete
                    ? "story_page.status.claimable"
                    : "story_page.status.unfinished";
        return _localization.Get(key);
    }

    /// <summary>
    /// Uses the control's own text, or the fallback key when that is empty, and appends the
    /// disabled suffix when the control is not interactable. A missing control gives an empty
    /// string.
    /// </summary>
    private string ReadControl(Selectable? control, string fallbackKey)
    {
        if (control?.gameObject is null)
            return string.Empty;

        var text = NativeButtonTextReader.Read(control.gameObject);
        if (text.Length == 0)
            text = _localization.Get(fallbackKey);
        return control.IsInteractable()
            ? text
            : NativeButtonTextReader.JoinSections(text, _localization.Get("story_page.disabled_suffix"));
    }

    private string Format(string key, params object[] values)
    {
        // Placeholders come from the catalog string and are filled using the current UI culture.
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    private static string ReadVisibleText(TMP_Text? text)
    {
        if (text?.gameObject is null || !text.enabled || !text.gameObject.activeInHierarchy)
            return string.Empty;

        return NativeButtonTextReader.Normalize(text.text);
    }
}
