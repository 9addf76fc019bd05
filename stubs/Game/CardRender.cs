// Stand-in for the game's CardRender (a card's face on screen): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class CardRender : MonoBehaviour
{
    /// <summary>The card's name label.</summary>
    public TMP_Text text;
    /// <summary>The stack count label.</summary>
    public TMP_Text stackCount;
}
