// Stand-in for the game's OverNewStep2StoryController (the end of game's story and after-story step): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class OverNewStep2StoryController : MonoBehaviour
{
    public TMP_Text StoryTitle;
    public TMP_Text StoryText;

    /// <summary>Holds the after-story pages, one child each.</summary>
    public RectTransform AfterStoryContainer;

    /// <summary>The after-story page shown, from 0.</summary>
    public int AfterStoryItemIndex;

    /// <summary>How many after-story pages there are.</summary>
    public int AfterStoryItemTotal => AfterStoryContainer != null ? AfterStoryContainer.childCount : 0;

    /// <summary>Turns to the previous after-story page, if any.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnPrev()
    {
        if (AfterStoryItemIndex > 0)
            ShowPage(AfterStoryItemIndex - 1);
    }

    /// <summary>Turns to the next after-story page, if any.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnNext()
    {
        if (AfterStoryItemIndex + 1 < AfterStoryItemTotal)
            ShowPage(AfterStoryItemIndex + 1);
    }

    /// <summary>Shows one after-story page and hides the others.</summary>
    public void ShowPage(int index)
    {
        AfterStoryItemIndex = index;
        if (AfterStoryContainer == null)
            return;
        for (var child = 0; child < AfterStoryContainer.childCount; child++)
            AfterStoryContainer.GetChild(child).gameObject.SetActive(child == index);
    }
}
