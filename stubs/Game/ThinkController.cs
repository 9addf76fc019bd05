// Stand-in for the game's ThinkController (the thinking rite on the desk): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ThinkController : MonoBehaviour
{
    /// <summary>The rite the thinking card would start.</summary>
    public Rite ThinkRite;
    /// <summary>The thought's story bubble.</summary>
    public GameObject Pop;
    public TMP_Text PopText;

    /// <summary>Shows the thought's bubble with the given text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowPop(string content)
    {
        if (PopText != null) PopText.text = content;
        if (Pop != null) Pop.SetActive(true);
    }
}
