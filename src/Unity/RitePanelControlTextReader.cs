/*
 * Builds the spoken text for a rite panel. ReadOverview gathers the title, tag values, duration,
 * remaining existence, start state, slot counts and prompt into one newline-separated block.
 * ReadSlot, ReadHandCard, ReadTool and ReadHelp each describe a single focus target. On-screen
 * text is taken only from enabled components whose objects are active in the hierarchy, and Append
 * drops blank pieces so that missing parts leave no empty lines. Card descriptions come from a
 * DesktopControlTextReader built on the same localization catalog. Every template is filled
 * through Format with the current UI culture.
 */
using System.Globalization;
using System.Text;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Modules;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class RitePanelControlTextReader
{
    /// <summary>
    /// Supplies every template and fixed phrase; Format uses its values as composite format
    /// strings.
    /// </summary>
    private readonly LocalizationCatalog _localization;
    /// <summary>
    /// Built from the same catalog, so card descriptions inside slot and hand text use the same
    /// wording as the rest of this reader.
    /// </summary>
    private readonly DesktopControlTextReader _cardReader;

    internal RitePanelControlTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _cardReader = new DesktopControlTextReader(localization);
    }

    /// <summary>
    /// Lines are appended in a fixed order: heading, title, tag values, duration, remaining
    /// existence, start state, slot counts and prompt. A hidden or empty title is replaced by the
    /// unreadable-title phrase. The other optional pieces are simply left out when they are empty.
    /// </summary>
    internal string ReadOverview(RitePanelShowController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var builder = new StringBuilder(_localization.Get("rite_panel.overview"));
        Append(builder, ReadVisibleText(controller.RiteTitle?.title) is var title && title.Length > 0
            ? title
            : _localization.Get("rite_panel.unreadable_title"));
        Append(builder, ReadTagValues(controller));

        var rite = controller.Current;
        // A positive round_number from the rite data wins. When it is 0, or there is no rite or
        // data, the visible round text is used instead, which may itself be empty.
        var round = rite?.data?.round_number is > 0 and var value
            ? value.ToString(CultureInfo.CurrentUICulture)
            : ReadVisibleText(controller.RiteTitle?.round);
        if (round.Length > 0)
        {
            Append(builder, Format("rite_panel.duration", round));
        }

        // Only rites that have not started and have a positive waiting_round report remaining
        // existence. Because start == false already rules out a null rite, rite.data is reached
        // only when rite is present. Example: waiting_round 5 and life 2 gives 3. If life is 6,
        // the result is -1 and nothing is added.
        if (rite?.start == false
            && rite.data?.waiting_round is > 0 and var waitingRound)
        {
            var remaining = waitingRound - rite.life;
            if (remaining >= 0)
            {
                Append(
                    builder,
                    Format(
                        "rite_panel.existence_remaining",
                        remaining.ToString(CultureInfo.CurrentUICulture)));
            }
        }

        // A null rite compares unequal to true, so it is read as not started.
        Append(
            builder,
            _localization.Get(rite?.start == true
                ? "rite_panel.state.started"
                : "rite_panel.state.not_started"));

        var totalSlots = 0;
        var filledSlots = 0;
        // A slot counts toward the total only when it is non-null, enabled and active in the
        // hierarchy, and it counts as filled when it also holds a Current card. Example: four
        // slots, one inactive, two holding cards, reads 2 of 3.
        var slots = controller.Slots;
        if (slots is not null)
        {
            for (var index = 0; index < slots.Count; index++)
            {
                var slot = slots[index];
                if (slot is null
                    || slot.gameObject?.activeInHierarchy != true
                    || !slot.enabled)
                {
                    continue;
                }

                totalSlots++;
                if (slot.Current is not null)
                {
                    filledSlots++;
                }
            }
        }

        // The filled count is passed first and the total second, to match the template's
        // placeholder order.
        Append(
            builder,
            Format(
                "rite_panel.slots",
                filledSlots.ToString(CultureInfo.CurrentUICulture),
                totalSlots.ToString(CultureInfo.CurrentUICulture)));

        var prompt = ReadVisibleText(controller.RiteTitle?.text?.content);
        if (prompt.Length > 0)
        {
            Append(builder, Format("rite_panel.prompt", prompt));
        }

        return builder.ToString();
    }

    /// <summary>
    /// GetComponentsInChildren with false already skips inactive objects, and the loop also skips
    /// disabled tag components. Each remaining tag becomes a label/value line. The label is the
    /// text before the first colon of the tag's tips, or the whole tips when there is no such
    /// colon. A tag with empty tips adds nothing.
    /// </summary>
    private string ReadTagValues(RitePanelShowController controller)
    {
        var builder = new StringBuilder();
        var tags = controller.RiteTitle?.tagTipList?.parent?
            .GetComponentsInChildren<CardTagController>(false);
        if (tags is null)
        {
            return string.Empty;
        }

        for (var index = 0; index < tags.Length; index++)
        {
            var tag = tags[index];
            if (tag is null || !tag.enabled || tag.gameObject?.activeInHierarchy != true)
            {
                continue;
            }

            var tips = tag.TagNode is null
                ? string.Empty
                : NativeButtonTextReader.Normalize(TagNodeExtensions.GetTips(tag.TagNode));
            var label = ReadLeadingLabel(tips);
            if (label.Length == 0)
            {
                label = tips;
            }

            if (label.Length > 0)
            {
                // The tag lines are joined by newlines in this builder, and ReadOverview then
                // appends the result as a single piece.
                Append(builder, Format("card_info.tag.value", label, tag.Value));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Reads the filled card or the empty phrase, then the requirement taken from the tips holder
    /// (or an unreadable fallback), then the automatic marker when is_adsorb is set, and last the
    /// disabled suffix when the slot is not interactable.
    /// </summary>
    internal string ReadSlot(CardSlotController slot)
    {
        ArgumentNullException.ThrowIfNull(slot);

        var builder = new StringBuilder();
        if (slot.Current is not null)
        {
            Append(builder, Format("rite_panel.slot.filled", _cardReader.ReadCard(slot.Current)));
        }
        else
        {
            Append(builder, _localization.Get("rite_panel.slot.empty"));
        }

        var requirement = NativeButtonTextReader.Normalize(slot.tipsHolder?.GetTipText());
        Append(
            builder,
            requirement.Length > 0
                ? Format("rite_panel.slot.requirement", requirement)
                : _localization.Get("rite_panel.slot.unreadable_requirement"));

        if (slot.is_adsorb)
        {
            Append(builder, _localization.Get("rite_panel.slot.automatic"));
        }

        if (!slot.IsInteractable())
        {
            Append(builder, _localization.Get("desktop.disabled_suffix"));
        }

        return builder.ToString();
    }

    /// <summary>
    /// With includeRegion the hand region name comes before the card text, so callers can announce
    /// the region along with the card.
    /// </summary>
    internal string ReadHandCard(CardController card, bool includeRegion)
    {
        ArgumentNullException.ThrowIfNull(card);

        var cardText = _cardReader.ReadCard(card);
        return includeRegion
            ? NativeButtonTextReader.JoinSections(
                _localization.Get("desktop.region.hand"),
                cardText)
            : cardText;
    }

    internal string ReadSlotRegion() => _localization.Get("rite_panel.region.slots");

    /// <summary>
    /// AutoResult tools also read an on/off state. A state toggle's isOn is preferred. Without a
    /// toggle, a state button with currentState above 0 reads on. With neither present, the tool
    /// reads off.
    /// </summary>
    internal string ReadTool(RitePanelToolTarget target, bool includeRegion)
    {
        ArgumentNullException.ThrowIfNull(target);

        var label = _localization.Get(target.LocalizationKey);
        if (target.Kind == RitePanelToolKind.AutoResult)
        {
            var enabled = target.StateToggle is not null
                ? target.StateToggle.isOn
                : target.StateButton is not null && target.StateButton.currentState > 0;
            label = NativeButtonTextReader.JoinSections(
                label,
                _localization.Get(enabled ? "settings.state_on" : "settings.state_off"));
        }

        // The disabled suffix comes after the state, and the region name goes in front of both.
        if (!target.Control.IsInteractable())
        {
            label = NativeButtonTextReader.JoinSections(
                label,
                _localization.Get("desktop.disabled_suffix"));
        }

        return includeRegion
            ? NativeButtonTextReader.JoinSections(_localization.Get("rite_panel.region.tools"), label)
            : label;
    }

    /// <summary>
    /// Each help key is tried first through the game's translation lookup. A result that is empty
    /// or equal to the key itself is treated as untranslated, and the visible TMP text tagged with
    /// that key is searched instead. Keys with no text are skipped, and if none yields text the
    /// unreadable phrase is appended.
    /// </summary>
    internal string ReadHelp(RitePanelShowController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var builder = new StringBuilder(_localization.Get("rite_panel.help.overview"));
        // The search covers the whole root hierarchy of the panel, or only the controller's own
        // object when there is no root transform.
        var root = controller.transform?.root?.gameObject ?? controller.gameObject;
        var texts = root?.GetComponentsInChildren<TMPro.TMP_Text>(false);
        var appended = 0;
        for (var index = 0; index < HelpTranslationKeys.Length; index++)
        {
            var key = HelpTranslationKeys[index];
            var text = NativeButtonTextReader.ReadGameTranslation(key);
            if (text.Length == 0 || string.Equals(text, key, StringComparison.Ordinal))
            {
                text = ReadTranslatedText(texts, key);
            }

            if (text.Length == 0)
            {
                continue;
            }

            Append(builder, text);
            appended++;
        }

        if (appended == 0)
        {
            Append(builder, _localization.Get("rite_panel.help.unreadable"));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Returns the first non-empty normalized text of an enabled, active candidate whose
    /// TextTranslate key matches exactly (ordinal). A null array or no match gives an empty string.
    /// </summary>
    private static string ReadTranslatedText(TMPro.TMP_Text[]? texts, string key)
    {
        if (texts is null)
        {
            return string.Empty;
        }

        for (var index = 0; index < texts.Length; index++)
        {
            var candidate = texts[index];
            if (candidate is null
                || !candidate.enabled
                || candidate.gameObject?.activeInHierarchy != true)
            {
                continue;
            }

            var translation = candidate.GetComponent<TextTranslate>();
            if (translation is null || !string.Equals(translation.key, key, StringComparison.Ordinal))
            {
                continue;
            }

            var text = NativeButtonTextReader.Normalize(candidate.text);
            if (text.Length > 0)
            {
                return text;
            }
        }

        return string.Empty;
    }

    private string Format(string key, params object[] values) =>
        string.Format(
            CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);

    /// <summary>
    /// Returns an empty string unless the component is enabled and its object is active in the
    /// hierarchy; a null component also gives an empty string.
    /// </summary>
    private static string ReadVisibleText(TMP_Text? text)
    {
        return text?.enabled == true
            && text.gameObject?.activeInHierarchy == true
                ? NativeButtonTextReader.Normalize(text.text)
                : string.Empty;
    }

    /// <summary>
    /// Uses whichever of the ASCII ':' or the full-width '：' comes first. Example: "Power：3 (a:b)"
    /// has the full-width colon at index 5, before the ASCII one, so the result is "Power". When no
    /// colon is found (-1), or a colon is the first character (0), the result is empty.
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
    /// Skips null and whitespace values, and puts a newline before every piece except the first, so
    /// the output never starts or ends with a separator.
    /// </summary>
    private static void Append(StringBuilder builder, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        if (builder.Length > 0)
        {
            builder.Append('\n');
        }

        builder.Append(value);
    }

    /// <summary>
    /// Help texts are read in this array order.
    /// </summary>
    private static readonly string[] HelpTranslationKeys =
    [
        "RITE_HELP_MAIN_PROMPT",
        "RITE_HELP_DESC_PROMPT",
        "RITE_HELP_TIME_PROMPT",
        "RITE_HELP_TAG_PROMPT"
    ];
}
