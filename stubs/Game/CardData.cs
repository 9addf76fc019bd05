// Stand-in for the game's card model data (Card.data, DataPool.GetCardData): only the members the plug-in uses.
public class CardData
{
    /// <summary>The rarity, 1 (stone) to 4 (gold).</summary>
    public int rare;

    /// <summary>The card's type, e.g. "person".</summary>
    public string type = string.Empty;

    /// <summary>The model's tags (tag code to value).</summary>
    public Il2CppSystem.Collections.Generic.Dictionary<string, int> tag = new Il2CppSystem.Collections.Generic.Dictionary<string, int>();

    /// <summary>After how many rounds the card vanishes.</summary>
    public int card_vanishing;

    /// <summary>The card's name, as the game shows it.</summary>
    public string name;

    public string GetName()
    {
        return name;
    }
}
