// Stand-in for the game's CardExtensions (helpers on Card): only the members the plug-in uses.
public static class CardExtensions
{
    /// <summary>True when the card is among the player's own cards (in hand or bags, not in a rite).</summary>
    public static bool IsHandCard(this Card card)
        => card != null && GameApplication.player?.cards != null && GameApplication.player.cards.Contains(card);

    /// <summary>The card's value of a tag: its own tags first, then its configuration's; 0 when absent.</summary>
    public static int GetTag(this Card card, string tag, bool includeEquip)
    {
        if (card == null || string.IsNullOrEmpty(tag)) return 0;
        if (card.tag != null && card.tag.TryGetValue(tag, out int value)) return value;
        if (card.data?.tag != null && card.data.tag.TryGetValue(tag, out int dataValue)) return dataValue;
        return 0;
    }
}
