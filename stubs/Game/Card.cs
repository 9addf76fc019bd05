// Stand-in for the game's Card (one card instance): only the members the plug-in uses.
using Il2CppSystem.Collections.Generic;

public class Card
{
    /// <summary>The card's model id and its unique instance id.</summary>
    public int id;
    public int uid;

    /// <summary>How many cards the stack holds.</summary>
    public int count = 1;

    /// <summary>The bag (0..3) that holds the card, and the card's position in it.</summary>
    public int bag;
    public int bagpos;

    /// <summary>How many rounds the card has lived.</summary>
    public int life;

    /// <summary>The card's model data.</summary>
    public CardData data;

    /// <summary>The card's own tags (tag code to value).</summary>
    public Dictionary<string, int> tag = new Dictionary<string, int>();

    /// <summary>The card's object on the table, while one shows it.</summary>
    public UnityEngine.GameObject gameObject;

    /// <summary>The equipment the card wears, by equip type.</summary>
    public System.Collections.Generic.Dictionary<string, Card> equips = new System.Collections.Generic.Dictionary<string, Card>();

    /// <summary>The card's type and rarity, from its model data.</summary>
    public string Type => data?.type ?? string.Empty;
    public int Rare => data?.rare ?? 0;

    /// <summary>The card's name, as the game shows it.</summary>
    public string GetName() => data?.GetName() ?? string.Empty;

    /// <summary>The equipment worn in an equip type; null when none.</summary>
    public Card FindEquip(string equipType)
    {
        return equipType != null && equips.TryGetValue(equipType, out Card equip) ? equip : null;
    }
}
