// Stand-in for the game's Rite (one rite's data): only the members the plug-in uses.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class Rite
{
    public int id;
    public string name = string.Empty;
    /// <summary>True once the rite is running.</summary>
    public bool start;
    public int life;
    public RiteData data;
    public List<Card> cards = new List<Card>();
    /// <summary>The rite's object on the desk.</summary>
    public GameObject gameObject;

    public string GetName() => name;
}
