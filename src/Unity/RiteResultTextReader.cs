/*
 * Builds the spoken text for the rite result panel. ReadOverview combines the title, the result
 * and the dice prompt, with localized fallbacks when the title or result cannot be read. Other
 * methods describe the current result, operation cards, reward cards, and the panel's next and
 * auto-play buttons. The result text is taken from the visible component first, and the caller's
 * initialResult is used only when that is empty. Card descriptions come from a
 * DesktopControlTextReader on the same catalog, and non-interactable controls get the shared
 * disabled suffix.
 */
using System.Globalization;
using SultansGameAccessibility.Localization;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class RiteResultTextReader
{
    private readonly LocalizationCatalog _localization;
    private readonly DesktopControlTextReader _cardReader;

    internal RiteResultTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _cardReader = new DesktopControlTextReader(localization);
    }

    /// <summary>
    /// The dice prompt is added only when it is non-empty and differs from the result text (ordinal
    /// comparison), so identical text is not read twice.
    /// </summary>
    internal string ReadOverview(RiteResultPanelController controller, string initialResult)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var title = ReadVisibleText(controller.title);
        var result = ReadVisibleText(controller.textResult?.content);
        if (result.Length == 0)
        {
            result = ReadResultText(initialResult);
        }

        var prompt = ReadVisibleText(controller.textDicePrompt?.content);
        return NativeButtonTextReader.JoinSections(
            _localization.Get("rite_result.overview"),
            title.Length > 0 ? title : _localization.Get("rite_result.unreadable_title"),
            result.Length > 0 ? result : _localization.Get("rite_result.unreadable_content"),
            prompt.Length > 0 && !string.Equals(prompt, result, StringComparison.Ordinal)
                ? Format("rite_result.dice_prompt", prompt)
                : null);
    }

    internal string ReadCurrentResult(RiteResultPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // Returns the visible result text only, with no fallback, so a hidden result gives an
        // empty string.
        return ReadVisibleText(controller.textResult?.content);
    }

    internal string ReadResultText(string? text) => NativeButtonTextReader.Normalize(text);

    /// <summary>
    /// Combines the card description, pop text, tag change, life count and tag text in that order.
    /// Each piece is normalized, and empty pieces and exact repeats are dropped, keeping the first
    /// occurrence.
    /// </summary>
    internal string ReadOperationCard(OpCardNewController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var modifier = ReadVisibleText(controller.TagModify);
        return JoinUnique(
            controller.CardData is null ? string.Empty : _cardReader.ReadCard(controller.CardData),
            ReadVisibleText(controller.PopText),
            ReadTagChange(controller.Tag?.TagNode, modifier),
            ReadVisibleText(controller.lifeCount),
            ReadVisibleText(controller.tagText));
    }

    internal string ReadRewardCard(Card card)
    {
        ArgumentNullException.ThrowIfNull(card);
        return Format("rite_result.card_reward", _cardReader.ReadCard(card));
    }

    /// <summary>
    /// The next button reads its native label, or a fallback, plus the disabled suffix when needed.
    /// The auto-play button is handed to ReadAutoControl. Any other selectable, or one without a
    /// Button, yields an empty string.
    /// </summary>
    internal string ReadControl(
        RiteResultPanelController controller,
        UnityEngine.UI.Selectable selectable)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(selectable);

        var button = selectable.gameObject?.GetComponent<UnityEngine.UI.Button>();
        if (button is null)
        {
            return string.Empty;
        }

        if (SameControl(button, controller.btnNext))
        {
            var label = NativeButtonTextReader.Read(button.gameObject);
            return AppendControlState(
                label.Length > 0 ? label : _localization.Get("rite_result.control.next"),
                button);
        }

        var autoButton = controller.autoPlayButton?.button;
        return SameControl(button, autoButton)
            ? ReadAutoControl(controller)
            : string.Empty;
    }

    /// <summary>
    /// Reads on when the sprite button's currentState is above 0, otherwise off. Without an
    /// assigned button the result is empty.
    /// </summary>
    internal string ReadAutoControl(RiteResultPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var spriteButton = controller.autoPlayButton;
        if (spriteButton?.button is not { } button)
        {
            return string.Empty;
        }

        var label = NativeButtonTextReader.Read(button.gameObject);
        if (label.Length == 0)
        {
            label = _localization.Get("rite_result.control.auto");
        }

        return AppendControlState(
            NativeButtonTextReader.JoinSections(
                label,
                _localization.Get(
                    spriteButton.currentState > 0
                        ? "settings.state_on"
                        : "settings.state_off")),
            button);
    }

    private string AppendControlState(string label, UnityEngine.UI.Selectable control) =>
        control.IsInteractable()
            ? label
            : NativeButtonTextReader.JoinSections(
                label,
                _localization.Get("desktop.disabled_suffix"));

    private string Format(string key, params object[] values) =>
        string.Format(
            CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);

    /// <summary>
    /// With no modifier text this returns an empty string even when a tag is present. Otherwise the
    /// modifier is paired with the tag's label, which is the text before the first colon or the
    /// whole tips. When there is no label at all, the modifier is read alone.
    /// </summary>
    private string ReadTagChange(TagNode? tag, string modifier)
    {
        if (modifier.Length == 0)
        {
            return string.Empty;
        }

        var tips = tag is null
            ? string.Empty
            : NativeButtonTextReader.Normalize(TagNodeExtensions.GetTips(tag));
        var label = ReadLeadingLabel(tips);
        if (label.Length == 0)
        {
            label = tips;
        }

        return label.Length > 0
            ? Format("card_info.tag.value", label, modifier)
            : modifier;
    }

    private static bool SameControl(UnityEngine.UI.Selectable first, UnityEngine.UI.Selectable? second) =>
        second is not null
        && first.GetInstanceID() == second.GetInstanceID();

    /// <summary>
    /// Uses whichever colon comes first, ASCII or full-width. The result is empty when no colon is
    /// found or the colon is at position 0.
    /// </summary>
    private static string ReadLeadingLabel(string value)
    {
        var index = value.IndexOf(':');
        var chineseIndex = value.IndexOf('：');
        if (index < 0 || (chineseIndex >= 0 && chineseIndex < index))
        {
            index = chineseIndex;
        }

        return index <= 0 ? string.Empty : value.Substring(0, index).Trim();
    }

    /// <summary>
    /// Values are compared after Normalize with ordinal equality. Example: ("A", "", "A", "B")
    /// joins as "A" and "B".
    /// </summary>
    private static string JoinUnique(params string[] values)
    {
        var unique = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 0; index < values.Length; index++)
        {
            var value = NativeButtonTextReader.Normalize(values[index]);
            if (value.Length > 0 && seen.Add(value))
            {
                unique.Add(value);
            }
        }

        return NativeButtonTextReader.JoinSections(unique.ToArray());
    }

    /// <summary>
    /// Returns an empty string unless the component is enabled and has an object that is active in
    /// the hierarchy.
    /// </summary>
    private static string ReadVisibleText(TMP_Text? text) =>
        text?.enabled == true
        && text.gameObject is not null
        && text.gameObject.activeInHierarchy
            ? NativeButtonTextReader.Normalize(text.text)
            : string.Empty;
}
