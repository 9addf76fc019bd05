/*
 * Describes the Sudan card pool shown on a WizardController screen, using GameApplication.player
 * and GameApplication.datapool. ReadOverview reports the days and the card counts.
 * ReadGroupSummaries walks sudan_pool_cards and groups each id by card name and then by rarity. It
 * marks an entry as remaining while copies of that id are still counted in sudan_card_pool plus
 * GetCurrentSudanCard, then formats one line per group listing remaining and consumed counts by
 * rarity. Groups keep the order in which their names first appear in the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SultansGameAccessibility.Localization;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class SudanProgressTextReader
{
    private const string OverviewKey = "sudan_progress.overview";
    private const string OverviewVisibleKey = "sudan_progress.overview_visible";
    private const string DaysFallbackKey = "sudan_progress.days_fallback";
    private const string GroupKey = "sudan_progress.group";
    private const string RankCountKey = "sudan_progress.rank_count";
    private const string SeparatorKey = "sudan_progress.separator";
    private const string NoneKey = "sudan_progress.none";
    private const string UnreadableTypeKey = "sudan_progress.unreadable_type";
    private const string UnknownRarityKey = "sudan_progress.unknown_rarity";
    private const string HelpKey = "sudan_progress.help";
    /// <summary>
    /// The rarity number is appended to form a game key, for example rarity 3 gives "CARD_RARE_3".
    /// </summary>
    private const string GameRarityKeyPrefix = "CARD_RARE_";

    private readonly LocalizationCatalog _localization;

    internal SudanProgressTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(WizardController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var player = GameApplication.player;
        var days = ReadVisibleText(controller.LifeText);
        // player.round is used only when the LifeText label yields nothing.
        if (days.Length == 0 && player is not null)
            days = Format(DaysFallbackKey, player.round);

        var draw = player?.sudan_pool_cards;
        var pool = player?.sudan_card_pool;
        // The total is the sudan_card_pool entries plus the GetCurrentSudanCard entries, and the
        // list count is passed third. With 5, 2 and 10, the call formats (days, 7, 10). Without
        // these lists, the visible Number text is used, or the days alone.
        if (draw is not null && pool is not null)
        {
            var drawnCards = GameController.Inst?.GetCurrentSudanCard();
            var total = pool.Count + (drawnCards is null ? 0 : drawnCards.Count);
            return Format(OverviewKey, days, total, draw.Count);
        }

        var visibleProgress = ReadVisibleText(controller.Number);
        return visibleProgress.Length <= 0
            ? days
            : Format(OverviewVisibleKey, days, visibleProgress);
    }

    internal IReadOnlyList<string> ReadGroupSummaries()
    {
        var player = GameApplication.player;
        var datapool = GameApplication.datapool;
        var draw = player?.sudan_pool_cards;
        if (player is null || datapool is null || draw is null)
            return Array.Empty<string>();

        // Maps each card id to how many copies are still counted as remaining.
        var remaining = new Dictionary<int, int>();
        AddRemainingCards(remaining, player.sudan_card_pool);
        AddRemainingCards(remaining, GameController.Inst?.GetCurrentSudanCard());

        var groups = new List<GroupSnapshot>();
        var groupMap = new Dictionary<string, GroupSnapshot>(StringComparer.Ordinal);
        for (var index = 0; index < draw.Count; index++)
        {
            var id = draw[index];
            var card = datapool.GetCardData(id);
            var cardName = NativeButtonTextReader.Normalize(card is null ? string.Empty : card.GetName());
            // Named cards with the same name merge across ids. Unnamed cards are grouped by id, so
            // different unreadable cards stay apart.
            var key = cardName.Length > 0 ? cardName : "unreadable:" + id.ToString(CultureInfo.InvariantCulture);
            if (!groupMap.TryGetValue(key, out var group))
            {
                group = new GroupSnapshot(cardName.Length > 0 ? cardName : _localization.Get(UnreadableTypeKey));
                groupMap.Add(key, group);
                groups.Add(group);
            }

            // A card with no data counts as rarity 0, which has no local fallback name.
            var rarity = card?.rare ?? 0;
            if (!group.Rarities.TryGetValue(rarity, out var counts))
            {
                counts = new RaritySnapshot();
                group.Rarities.Add(rarity, counts);
            }
            counts.Total++;

            // Each remaining copy matches at most one list entry. If id 7 appears 3 times and 2
            // copies remain, the result is Total 3, Remaining 2 and consumed 1.
            if (remaining.TryGetValue(id, out var stock) && stock > 0)
            {
                counts.Remaining++;
                remaining[id] = stock - 1;
            }
        }

        var result = new List<string>(groups.Count);
        for (var index = 0; index < groups.Count; index++)
            result.Add(FormatGroup(groups[index]));
        return result;
    }

    internal string ReadHelp()
    {
        return _localization.Get(HelpKey);
    }

    private string FormatGroup(GroupSnapshot group)
    {
        var ranks = new List<int>(group.Rarities.Keys);
        // Highest rarity is listed first.
        ranks.Sort((left, right) => right.CompareTo(left));

        var remainingParts = new List<string>();
        var consumedParts = new List<string>();
        for (var index = 0; index < ranks.Count; index++)
        {
            var rank = ranks[index];
            var counts = group.Rarities[rank];
            if (counts.Remaining > 0)
                remainingParts.Add(FormatRankCount(rank, counts.Remaining));

            var consumed = counts.Total - counts.Remaining;
            if (consumed > 0)
                consumedParts.Add(FormatRankCount(rank, consumed));
        }

        return Format(GroupKey, group.Name, JoinOrNone(remainingParts), JoinOrNone(consumedParts));
    }

    private string FormatRankCount(int rarity, int count)
    {
        return Format(RankCountKey, ReadRarity(rarity), count.ToString(CultureInfo.CurrentUICulture));
    }

    private string ReadRarity(int rarity)
    {
        var rarityKey = GameRarityKeyPrefix + rarity.ToString(CultureInfo.InvariantCulture);
        var gameValue = NativeButtonTextReader.ReadGameTranslation(rarityKey);
        // A result equal to the key itself is treated as no translation.
        if (gameValue.Length > 0 && !string.Equals(gameValue, rarityKey, StringComparison.Ordinal))
            return gameValue;

        // Only rarities 1 to 4 have local names. Any other value is formatted with the
        // unknown-rarity text and the number.
        var fallbackKey = rarity switch
        {
            1 => "desktop.card_rarity.stone",
            2 => "desktop.card_rarity.copper",
            3 => "desktop.card_rarity.silver",
            4 => "desktop.card_rarity.gold",
            _ => string.Empty
        };
        return fallbackKey.Length > 0 ? _localization.Get(fallbackKey) : Format(UnknownRarityKey, rarity);
    }

    private string JoinOrNone(List<string> values)
    {
        // An empty list reads as the local "none" text.
        return values.Count <= 0 ? _localization.Get(NoneKey) : string.Join(_localization.Get(SeparatorKey), values);
    }

    private string Format(string key, params object[] values)
    {
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    /// <summary>
    /// Null entries are skipped. Counts add to whatever the dictionary already holds, so the two
    /// sources are summed.
    /// </summary>
    private static void AddRemainingCards(Dictionary<int, int> counts, Il2CppSystem.Collections.Generic.List<Card>? cards)
    {
        if (cards is null)
            return;

        for (var index = 0; index < cards.Count; index++)
        {
            var card = cards[index];
            if (card is null)
                continue;

            counts.TryGetValue(card.id, out var current);
            counts[card.id] = current + 1;
        }
    }

    private static string ReadVisibleText(TMP_Text? text)
    {
        if (text?.gameObject is null || !text.enabled || !text.gameObject.activeInHierarchy)
            return string.Empty;

        return NativeButtonTextReader.Normalize(text.text);
    }

    /// <summary>
    /// One card name with its per-rarity counts, built up while walking the list.
    /// </summary>
    private sealed class GroupSnapshot
    {
        internal GroupSnapshot(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal Dictionary<int, RaritySnapshot> Rarities { get; } = new();
    }

    private sealed class RaritySnapshot
    {
        internal int Total { get; set; }
        internal int Remaining { get; set; }
    }
}
