/*
 * Builds the spoken text for the game's main desktop screen: an overview of days, hand, rites and
 * notes, plus labels for cards, rites, commands, prestige counters and region names. Each reader
 * first uses text the UI currently shows, through ReadVisibleText. When that text is hidden, empty
 * or lacks a digit, it falls back to game data or to keys in the mod's catalog. Format fills
 * catalog templates with the current UI culture, and NativeButtonTextReader supplies
 * normalization, section joining and game translation lookups. The only state is the catalog given
 * to the constructor.
 */
using System.Text;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Modules;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class DesktopControlTextReader
{
    /// <summary>
    /// Keys into the mod's LocalizationCatalog; many are templates filled by Format, so their
    /// placeholders must match the arguments passed below, for example CardSummaryKey takes the
    /// label and then the rarity.
    /// </summary>
    private const string OverviewKey = "desktop.overview";
    private const string ExecutionDaysRemainingKey = "desktop.overview.execution_days_remaining";
    private const string HandCountKey = "desktop.overview.hand_count";
    private const string RiteCountKey = "desktop.overview.rite_count";
    private const string NoteCountKey = "desktop.overview.note_count";
    private const string CardCountKey = "desktop.card_count";
    private const string CardSummaryKey = "desktop.card_summary";
    private const string CardSudanCountdownKey = "desktop.card_sudan_countdown";
    /// <summary>
    /// Prefix for the game's own translation keys rather than the mod's catalog; the card's Rare
    /// value is appended, so Rare 3 gives CARD_RARE_3.
    /// </summary>
    private const string GameRarityKeyPrefix = "CARD_RARE_";
    private const string UnreadableCardKey = "desktop.unreadable_card";
    private const string UnreadableRiteKey = "desktop.unreadable_rite";
    private const string RiteDurationKey = "rite_panel.duration";
    private const string RiteExistenceRemainingKey = "rite_panel.existence_remaining";
    private const string DisabledSuffixKey = "desktop.disabled_suffix";
    private readonly LocalizationCatalog _localization;

    internal DesktopControlTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // The heading is the first line, and Append puts each later section on its own line.
        var result = new StringBuilder(_localization.Get(OverviewKey));
        // Execution days are tried in order: roundNumber text, then NumberSprite text, each
        // accepted only if it contains a digit, then CurrentRoundNumber if it is positive. If both
        // texts are hidden and CurrentRoundNumber is 5, the line reads 5; if nothing yields a
        // digit, the line is left out.
        var executionDays = ReadVisibleText(controller.roundNumber);
        if (!HasDigit(executionDays))
            executionDays = ReadVisibleText(controller.NumberSprite);
        if (!HasDigit(executionDays) && controller.CurrentRoundNumber > 0)
            executionDays = controller.CurrentRoundNumber.ToString(System.Globalization.CultureInfo.CurrentUICulture);
        Append(result, Format(ExecutionDaysRemainingKey, executionDays), HasDigit(executionDays));
        // Hand and rite counts are always included, even when they are zero.
        Append(result, Format(HandCountKey, CountActiveHandCards(controller)), true);
        Append(result, Format(RiteCountKey, CountAvailableRites(controller)), true);
        // A null noteListController gives an empty string, so the note line is dropped rather than
        // read as blank.
        var noteCount = ReadVisibleText(controller.noteListController?.NoteCount);
        Append(result, Format(NoteCountKey, noteCount), noteCount.Length > 0);
        return result.ToString();
    }

    internal int CountActiveHandCards(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Passing false returns only components that are active in the hierarchy; the loop also
        // requires the CardController itself to be enabled. A null hand gives 0.
        var cards = controller.hand?.GetComponentsInChildren<CardController>(false);
        int count = 0;
        if (cards == null)
            return count;

        for (int index = 0; index < cards.Length; index++)
        {
            var card = cards[index];
            if (card != null
                && card.gameObject?.activeInHierarchy == true
                && card.enabled)
                count++;
        }

        return count;
    }

    internal int CountAvailableRites(GameController controller)
    {
        // Delegates to the navigation module, so the spoken count matches the rites that module
        // returns.
        return DesktopNavigationModule.GetAvailableRites(controller).Count;
    }

    internal string ReadCard(CardController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // The label is built in a fixed order: rendered card text or the unreadable fallback, then
        // rarity folded in through CardSummaryKey, then the count, then the Sudan countdown, then
        // the disabled suffix.
        string label = NativeButtonTextReader.Normalize(controller.cardRender?.text?.text);
        if (label.Length == 0)
            label = _localization.Get(UnreadableCardKey);
        label = AppendRarity(label, controller.card);
        var count = ReadVisibleText(controller.cardRender?.stackCount);
        // The stack-count text is preferred. If it is hidden, card.count is used only above 1: a
        // count of 3 gives 3, and a count of 1 adds no count section.
        int cardCount = controller.card?.count ?? 0;
        if (count.Length == 0 && cardCount > 1)
            count = cardCount.ToString(System.Globalization.CultureInfo.CurrentUICulture);
        if (count.Length > 0)
            label = NativeButtonTextReader.JoinSections(label, Format(CardCountKey, count));
        label = AppendSudanCountdown(label, controller.card);
        return controller.IsInteractable() ? label : NativeButtonTextReader.JoinSections(label, _localization.Get(DisabledSuffixKey));
    }

    /// <summary>
    /// Reads a card from data alone, without a rendered controller. It adds no Sudan countdown and
    /// no disabled suffix, and shows the count only above 1.
    /// </summary>
    internal string ReadCard(Card card)
    {
        ArgumentNullException.ThrowIfNull(card);

        var label = NativeButtonTextReader.Normalize(card.GetName());
        if (label.Length == 0)
            label = _localization.Get(UnreadableCardKey);
        label = AppendRarity(label, card);
        return card.count <= 1 ? label : NativeButtonTextReader.JoinSections(label, Format(CardCountKey, card.count));
    }

    internal string ReadRite(RiteController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // The title comes from the rendered Title, then the rite's name, then the unreadable-rite
        // fallback.
        string label = ReadVisibleText(controller.render?.Title);
        if (label.Length == 0 && controller.rite != null)
            label = NativeButtonTextReader.Normalize(controller.rite.GetName());
        if (label.Length == 0)
            label = _localization.Get(UnreadableRiteKey);
        var rite = controller.rite;
        // A positive round_number adds a duration section; a zero or missing value adds none.
        int duration = rite?.data?.round_number ?? 0;
        if (duration > 0)
            label = NativeButtonTextReader.JoinSections(label, Format(RiteDurationKey, duration.ToString(System.Globalization.CultureInfo.CurrentUICulture)));
        var life = ReadVisibleText(controller.render?.Life);
        // A rite that has not started, has a positive waiting_round and shows Life text gets that
        // text as time remaining. If there is no duration, visible Life text is appended as it is,
        // unless it equals the label, so the same words are not read twice.
        if (rite?.start == false && (rite.data?.waiting_round ?? 0) > 0 && life.Length > 0)
            label = NativeButtonTextReader.JoinSections(label, Format(RiteExistenceRemainingKey, life));
        else if (duration <= 0 && life.Length > 0 && !string.Equals(label, life, System.StringComparison.Ordinal))
            label = NativeButtonTextReader.JoinSections(label, life);
        return label;
    }

    internal string ReadCommand(DesktopCommandTarget command)
    {
        ArgumentNullException.ThrowIfNull(command);

        var visibleValue = NativeButtonTextReader.Read(command.Control.gameObject);
        // Visible text containing any letter is used as it stands. Otherwise, for example a bare
        // number like 12 or nothing at all, the command's localized name comes first, with the
        // visible value appended when there is one.
        var baseLabel = HasWords(visibleValue) ? visibleValue : AppendValue(_localization.Get(command.LocalizationKey), visibleValue);
        return command.Control.IsInteractable() ? baseLabel : NativeButtonTextReader.JoinSections(baseLabel, _localization.Get(DisabledSuffixKey));
    }

    internal string ReadPrestige(PrestigeItemController prestige)
    {
        ArgumentNullException.ThrowIfNull(prestige);

        // The visible count is used if it contains a digit. Otherwise, when counter_id is positive
        // and a player exists, the player's counter value is read. With a counter_id of 0 or below
        // there is neither that fallback nor a description.
        var value = ReadVisibleText(prestige.Count);
        if (!HasDigit(value) && prestige.counter_id > 0)
        {
            var player = GameApplication.player;
            if (player != null)
                value = PlayerExtensions.GetCounter(player, prestige.counter_id).ToString(System.Globalization.CultureInfo.CurrentUICulture);
        }

        var descriptionKey = prestige.counter_id > 0
            ? "PRESTIGE_TIPS_" + prestige.counter_id.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : string.Empty;
        // A translation equal to its key, such as PRESTIGE_TIPS_7 coming back unchanged, is
        // treated as missing.
        var description = descriptionKey.Length > 0 ? NativeButtonTextReader.ReadGameTranslation(descriptionKey) : string.Empty;
        if (string.Equals(description, descriptionKey, System.StringComparison.Ordinal))
            description = string.Empty;
        return NativeButtonTextReader.JoinSections(value, description);
    }

    internal string ReadRegionName(DesktopRegion region)
    {
        // Only the five listed regions have names; any other value throws.
        return _localization.Get(region switch
        {
            DesktopRegion.Overview => "desktop.region.overview",
            DesktopRegion.Status => "desktop.region.status",
            DesktopRegion.Rites => "desktop.region.rites",
            DesktopRegion.Hand => "desktop.region.hand",
            DesktopRegion.Commands => "desktop.region.commands",
            _ => throw new ArgumentOutOfRangeException(nameof(region))
        });
    }

    private string AppendRarity(string label, Card? card)
    {
        if (card == null)
            return label;

        // The game's translation for CARD_RARE_<n> is tried first. If it is empty or equals the
        // key, the mod's fallbacks cover Rare 1 to 4. Any other value leaves the label without a
        // rarity.
        var gameKey = GameRarityKeyPrefix + card.Rare.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var rarity = NativeButtonTextReader.ReadGameTranslation(gameKey);
        if (rarity.Length == 0 || string.Equals(rarity, gameKey, System.StringComparison.Ordinal))
        {
            rarity = card.Rare switch
            {
                1 => _localization.Get("desktop.card_rarity.stone"),
                2 => _localization.Get("desktop.card_rarity.copper"),
                3 => _localization.Get("desktop.card_rarity.silver"),
                4 => _localization.Get("desktop.card_rarity.gold"),
                _ => string.Empty
            };
        }

        return rarity.Length == 0 ? label : Format(CardSummaryKey, label, rarity);
    }

    private string AppendSudanCountdown(string label, Card? card)
    {
        // Only cards in the current Sudan card list get a countdown; a card with no data is
        // returned unchanged.
        if (card?.data == null || !IsCurrentSudanCard(card))
            return label;

        // This is card_vanishing minus life. For example, 10 and 7 give 3, the number of rounds
        // left before the card vanishes.
        int remainingRounds = card.data.card_vanishing - card.life;
        return NativeButtonTextReader.JoinSections(
            label,
            Format(CardSudanCountdownKey, remainingRounds.ToString(System.Globalization.CultureInfo.CurrentUICulture)));
    }

    private static bool IsCurrentSudanCard(Card card)
    {
        // A null GameController.Inst or a null list means no match. Otherwise a card matches only
        // when both uid and id are equal.
        var current = GameController.Inst?.GetCurrentSudanCard();
        if (current == null)
            return false;

        for (int index = 0; index < current.Count; index++)
        {
            Card? candidate = current[index];
            if (candidate != null && candidate.uid == card.uid && candidate.id == card.id)
                return true;
        }

        return false;
    }

    private string Format(string key, params object[] values)
    {
        // string.Format throws FormatException if a template has more placeholders than arguments,
        // and it ignores extra arguments.
        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    /// <summary>
    /// Hidden, disabled or inactive text returns empty, so callers treat it as missing and use
    /// their fallbacks.
    /// </summary>
    private static string ReadVisibleText(TMP_Text? text)
    {
        if (text == null
            || !text.enabled
            || text.gameObject == null
            || !text.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }

        return NativeButtonTextReader.Normalize(text.text);
    }

    private static bool HasWords(string value)
    {
        // char.IsLetter accepts letters of any script, so translated labels count as words.
        for (int index = 0; index < value.Length; index++)
        {
            if (char.IsLetter(value[index]))
                return true;
        }

        return false;
    }

    private static bool HasDigit(string value)
    {
        // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
        for (int index = 0; index < value.Length; index++)
        {
            if (char.IsDigit(value[index]))
                return true;
        }

        return false;
    }

    private static string AppendValue(string label, string value)
    {
        return value.Length == 0 ? label : NativeButtonTextReader.JoinSections(label, value);
    }

    /// <summary>
    /// Skips the section when include is false or the text is empty. Sections are joined with
    /// newlines here, unlike the JoinSections calls elsewhere.
    /// </summary>
    private static void Append(StringBuilder builder, string value, bool include)
    {
        if (!include || value.Length == 0)
            return;

        builder.Append('\n');
        builder.Append(value);
    }
}
