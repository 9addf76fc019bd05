// Stand-in for the game's data pool (GameApplication.datapool): only the members the plug-in uses.
using System.Collections.Generic;

public class DataPool
{
    /// <summary>The game's translations by key, as its language files would fill them (tests store them).</summary>
    public Dictionary<string, string> translations = new Dictionary<string, string>();

    /// <summary>The text stored for a key; empty when none is stored.</summary>
    public string Translate(string key)
    {
        return key != null && translations.TryGetValue(key, out var text) ? text : string.Empty;
    }

    /// <summary>The card models by id, as the game's data files would fill them (tests store them).</summary>
    public Dictionary<int, CardData> cardDatas = new Dictionary<int, CardData>();

    /// <summary>The card model of an id; null when none is stored.</summary>
    public CardData GetCardData(int id)
    {
        return cardDatas.TryGetValue(id, out var data) ? data : null;
    }
}
