// Stand-in for the game's OpCardNewController (a card changed by a rite's result, with its pop-up): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class OpCardNewController : MonoBehaviour
{
    /// <summary>The card changed.</summary>
    public Card CardData;

    /// <summary>The pop-up text saying what changed.</summary>
    public TMP_Text PopText;

    /// <summary>The tag changed and its modifier, e.g. "+2".</summary>
    public CardTagController Tag;
    public TMP_Text TagModify;

    public TMP_Text lifeCount;
    public TMP_Text tagText;

    /// <summary>Shows the pop-up over the card.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowPop()
    {
        gameObject.SetActive(true);
        if (PopText != null)
            PopText.gameObject.SetActive(true);
    }
}
