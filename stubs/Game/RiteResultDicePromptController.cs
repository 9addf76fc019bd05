// Stand-in for the game's RiteResultDicePromptController (the dice preparation prompt): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class RiteResultDicePromptController : MonoBehaviour
{
    /// <summary>The preparation tips.</summary>
    public TMP_Text DempDiceTips;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>The prompt's opening animation finished.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnAnimationDone()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
