// Stand-in for the game's OptionController (a panel offering a choice of options): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionController : PanelBase
{
    /// <summary>The question, the container of the option items, the chosen option and the confirm button.</summary>
    public TMP_Text Content;
    public RectTransform Options;
    public Toggle CurrentToggle;
    public Button Confirm;
    /// <summary>The pending answer while the panel is shown; null once it is answered.</summary>
    public object showPromise;

    /// <summary>Shows the panel with its question and waits for a choice.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string content)
    {
        if (Content != null)
        {
            Content.text = content;
        }

        showPromise = new object();
        gameObject.SetActive(true);
    }
}
