// Stand-in for the game's BeginGuideItemController (a beginner-guide callout): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class BeginGuideItemController : MonoBehaviour
{
    /// <summary>The callout's text.</summary>
    public TMP_Text Text;

    /// <summary>Shows the callout with its text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string text)
    {
        if (Text != null)
        {
            Text.text = text;
        }

        gameObject.SetActive(true);
    }
}
