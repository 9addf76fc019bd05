/*
 * Builds the spoken text for each step of the end-of-game sequence from its on-screen text fields,
 * joining the parts into newline-separated sections with a localized hint at the end. Each Read
 * method takes the same end controller and reads one step's sub-controller. A missing or hidden
 * field gives an empty string, which JoinSections then leaves out. The after-story step also
 * reports the current item's position and falls back to a catalog message when the item text
 * cannot be read.
 */
using System.Globalization;
using Il2CppInterop.Runtime;
using SultansGameAccessibility.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class GameEndTextReader
{
    private readonly LocalizationCatalog _localization;

    internal GameEndTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    /// <summary>
    /// The name and title are included only while they are visible; if both are hidden, only the
    /// advance hint remains.
    /// </summary>
    internal string ReadOpening(OverNewController controller) =>
        NativeButtonTextReader.JoinSections(
            ReadVisible(controller.overNewStep1Controller?.Name),
            ReadVisible(controller.overNewStep1Controller?.Title),
            _localization.Get("game_end.advance_hint"));

    internal string ReadCg(OverNewController controller) =>
        NativeButtonTextReader.JoinSections(
            ReadVisible(controller.overNewStep2Controller?.Name),
            _localization.Get("game_end.advance_hint"));

    internal string ReadStory(OverNewController controller) =>
        NativeButtonTextReader.JoinSections(
            ReadVisible(controller.overNewStep2StoryController?.StoryTitle),
            ReadVisible(controller.overNewStep2StoryController?.StoryText),
            _localization.Get("game_end.story_hint"));

    internal string ReadAfterStory(OverNewController controller)
    {
        // Without the story controller there is no index or total to report, so nothing is
        // announced.
        var storyController = controller.overNewStep2StoryController;
        if (storyController == null)
        {
            return string.Empty;
        }

        var narration = ReadCurrentAfterStory(storyController);
        // If the current item can't be read, a catalog message takes its place, so the position
        // and hint are still spoken.
        if (narration.Length == 0)
        {
            narration = _localization.Get("game_end.after_story_unreadable");
        }

        // The stored index is zero-based and the spoken position is one-based: index 0 with a
        // total of 4 is formatted as 1 and 4.
        var position = string.Format(
            CultureInfo.CurrentUICulture,
            _localization.Get("game_end.after_story_position"),
            storyController.AfterStoryItemIndex + 1,
            storyController.AfterStoryItemTotal);
        return NativeButtonTextReader.JoinSections(
            position,
            narration,
            _localization.Get("game_end.after_story_hint"));
    }

    internal string ReadResult(OverNewController controller) =>
        NativeButtonTextReader.JoinSections(
            ReadVisible(controller.overNewStep3Controller?.ExtraText),
            ReadVisible(controller.overNewStep3Controller?.PointText),
            NativeButtonTextReader.Read(controller.MainMenuButton),
            _localization.Get("game_end.activate_hint"));

    internal string ReadControl(Selectable selectable)
    {
        ArgumentNullException.ThrowIfNull(selectable);

        var text = NativeButtonTextReader.Read(selectable.gameObject);
        // Controls without a readable label return empty rather than announcing only the disabled
        // suffix.
        if (text.Length == 0)
        {
            return string.Empty;
        }

        return selectable.IsInteractable()
            ? text
            : NativeButtonTextReader.JoinSections(text, _localization.Get("game_end.disabled_suffix"));
    }

    private static string ReadCurrentAfterStory(OverNewStep2StoryController controller)
    {
        var container = controller.AfterStoryContainer;
        var index = controller.AfterStoryItemIndex;
        // Checks bounds before GetChild: with three children, index 3 or -1 returns empty instead
        // of reaching for a child that does not exist.
        if (container == null || index < 0 || index >= container.childCount)
        {
            return string.Empty;
        }

        var item = container.GetChild(index)?.GetComponent<OverNewAfterStoryItemController>();
        return ReadVisible(item?.Content);
    }

    private static string ReadVisible(TMPro.TMP_Text? text)
    {
        // Text counts only when the component exists and is enabled and its object is active in
        // the hierarchy; otherwise the result is empty.
        if (
            text == null
            || !text.enabled
            || text.gameObject == null
            || !text.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }

        return NativeButtonTextReader.Normalize(text.text);
    }
}
