// Stand-in for the game's RiteResultPanelController (a rite's result, page by page): only the members the plug-in uses.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RiteResultPanelController : PanelBase
{
    public TMP_Text title;

    /// <summary>The result text shown so far.</summary>
    public ContentTextController textResult;

    /// <summary>The dice prompt.</summary>
    public ContentTextController textDicePrompt;

    public SpriteStateButton autoPlayButton;

    public Button btnNext;

    /// <summary>Holds the operation cards the result changed.</summary>
    public Transform opCards;

    /// <summary>The result's pages not shown yet; each DoNext adds the next one to the result text.</summary>
    public List<string> pendingResults = new List<string>();

    /// <summary>Opens the panel on a rite's result.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Settlement()
    {
        gameObject.SetActive(true);
    }

    /// <summary>Shows the result's next page after what is shown.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DoNext()
    {
        if (pendingResults.Count == 0 || textResult?.content == null)
            return;
        string next = pendingResults[0];
        pendingResults.RemoveAt(0);
        TMP_Text content = textResult.content;
        content.text = string.IsNullOrEmpty(content.text) ? next : content.text + " " + next;
    }

    /// <summary>Adds text to the dice prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void AppendDicePrompt(string text)
    {
        if (textDicePrompt?.content != null)
            textDicePrompt.content.text += text;
    }

    /// <summary>Switches automatic play on or off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnAutoPlay()
    {
        if (autoPlayButton != null)
            autoPlayButton.currentState = autoPlayButton.currentState > 0 ? 0 : 1;
    }

    /// <summary>Confirm on the panel: the next page.</summary>
    public void OnConfirm()
    {
        DoNext();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }
}
