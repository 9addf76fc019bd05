/*
 * Produces the spoken text for the difficulty selection panel. ReadOverview joins the page title,
 * the page description and the current choice. ReadHelp adds fixed navigation hints after that
 * overview, and ReadConfirm describes the confirm button together with the current selection. Page
 * text comes from the game's translations, falling back to an active TMP text tagged with the same
 * key; all other text is read only while it is visible.
 */
using SultansGameAccessibility.Localization;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class DifficultyTextReader
{
    /// <summary>
    /// Game keys, used both for translation lookup and for matching a TextTranslate component's
    /// key.
    /// </summary>
    private const string PageTitleKey = "DIFFICULTY_CHOOSE_TITLE";
    private const string PageDescriptionKey = "DIFFICULTY_CHOOSE_DESC";
    private const string UnreadableNarratorKey = "difficulty.unreadable_narrator";
    private const string DisabledSuffixKey = "difficulty.disabled_suffix";
    private const string NavigationHintKey = "difficulty.navigation_hint";
    private const string SubmitHintKey = "difficulty.submit_hint";
    private const string ConfirmControlKey = "difficulty.confirm_control";
    private const string CurrentSelectionKey = "difficulty.current_selection";
    private const string ConfirmHintKey = "difficulty.confirm_hint";
    private const string HelpHintKey = "difficulty.help_hint";
    private readonly LocalizationCatalog _localization;

    internal DifficultyTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(DifficultyPanelController controller, DifficultyItemController? item)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            ReadPageText(controller, PageTitleKey),
            ReadPageText(controller, PageDescriptionKey),
            ReadChoice(controller, item));
    }

    internal string ReadHelp(DifficultyPanelController controller, DifficultyItemController? item)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            ReadOverview(controller, item),
            _localization.Get(NavigationHintKey),
            _localization.Get(SubmitHintKey),
            _localization.Get(ConfirmHintKey),
            _localization.Get(HelpHintKey));
    }

    internal string ReadChoice(DifficultyPanelController controller, DifficultyItemController? item)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var label = NativeButtonTextReader.JoinSections(
            ReadNarrator(item),
            ReadVisibleText(controller.DifficultyText),
            ReadVisibleText(controller.DifficultyDesc));
        // The disabled suffix is added only when a toggle exists and is not interactable; a null
        // item or toggle adds none.
        return item?.toggle?.IsInteractable() is false
            ? NativeButtonTextReader.JoinSections(label, _localization.Get(DisabledSuffixKey))
            : label;
    }

    internal string ReadConfirm(DifficultyPanelController controller, DifficultyItemController? item)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var label = NativeButtonTextReader.JoinSections(
            _localization.Get(ConfirmControlKey),
            Format(CurrentSelectionKey, ReadNarrator(item), ReadVisibleText(controller.DifficultyText)));
        // A missing confirm button adds no suffix, because null == false is false.
        return controller.ConfirmButton?.IsInteractable() == false
            ? NativeButtonTextReader.JoinSections(label, _localization.Get(DisabledSuffixKey))
            : label;
    }

    private string ReadNarrator(DifficultyItemController? item)
    {
        var narrator = ReadVisibleText(item?.text);
        // Falls back to the unreadable-narrator text, so a choice never opens with an empty
        // narrator.
        return narrator.Length > 0 ? narrator : _localization.Get(UnreadableNarratorKey);
    }

    private static string ReadPageText(DifficultyPanelController controller, string key)
    {
        var translated = NativeButtonTextReader.ReadGameTranslation(key);
        // Any non-empty translation is returned directly.
        if (translated.Length > 0)
            return translated;

        // Searches only active child texts, and the first one whose TextTranslate key matches
        // wins. Its visible text is returned, which is empty if that text component is disabled.
        var texts = controller.gameObject?.GetComponentsInChildren<TMP_Text>(false);
        if (texts == null)
            return string.Empty;
        for (int index = 0; index < texts.Length; index++)
        {
            var candidate = texts[index];
            var translate = candidate?.GetComponent<TextTranslate>();
            if (translate != null && string.Equals(translate.key, key, System.StringComparison.Ordinal))
                return ReadVisibleText(candidate);
        }

        return string.Empty;
    }

    private string Format(string key, params object[] values)
    {
        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    private static string ReadVisibleText(TMP_Text? text)
    {
        // Null, disabled or inactive text reads as empty.
        if (text?.gameObject == null || !text.enabled || !text.gameObject.activeInHierarchy)
            return string.Empty;

        return NativeButtonTextReader.Normalize(text.text);
    }
}
