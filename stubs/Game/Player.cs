// Stand-in for the game's Player (the save's live state): only the members the plug-in uses.
using Il2CppSystem.Collections.Generic;

public class Player
{
    /// <summary>The bag (0..3) shown in the hand.</summary>
    public int BagIndex;
    public List<Card> cards = new List<Card>();
    public List<Rite> rites = new List<Rite>();
    public Dictionary<int, int> counter = new Dictionary<int, int>();
    /// <summary>The card the thinking rite holds.</summary>
    public Card ithink_card;
    /// <summary>The current round (day).</summary>
    public int round;
    /// <summary>The Sultan cards' draw list (card ids) and the cards still in the Sultan's pool.</summary>
    public List<int> sudan_pool_cards = new List<int>();
    public List<Card> sudan_card_pool = new List<Card>();

    /// <summary>The player's card with the given id and uid; null when there is none.</summary>
    public Card GetCardByUId(int id, int uid)
    {
        for (int i = 0; cards != null && i < cards.Count; i++)
        {
            if (cards[i] != null && cards[i].id == id && cards[i].uid == uid) return cards[i];
        }
        return null;
    }

    /// <summary>The player's cards that belong to the given bag.</summary>
    public List<Card> GetCardsByBagIndex(int index)
    {
        var result = new List<Card>();
        if (cards == null) return result;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i] != null && cards[i].bag == index) result.Add(cards[i]);
        }
        return result;
    }
}
