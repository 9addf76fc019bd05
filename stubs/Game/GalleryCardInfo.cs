// Stand-in for the game's GalleryCardInfo (a gallery card's details and plots): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class GalleryCardInfo : MonoBehaviour
{
    /// <summary>The card page that opened these details.</summary>
    public GalleryCardPanel GalleryCardPanel;

    public TMP_Text Name;
    public TMP_Text Title;
    public TMP_Text Content;
    public RectTransform TagContainer;
    public RectTransform AttributeContainer;

    /// <summary>The plot last clicked.</summary>
    public PlotItemController Current;

    /// <summary>The spoiler mask that asks for confirmation before a plot shows.</summary>
    public GameObject PlotMask;
    public RectTransform PlotContentContainer;

    /// <summary>Shows the details.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>A plot is clicked: it becomes the current plot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnItemClicked(PlotItemController item)
    {
        Current = item;
    }

    /// <summary>The spoiler is confirmed: the mask hides and the plot shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void AddShowedGalleryCard()
    {
        if (PlotMask != null)
            PlotMask.SetActive(false);
        if (PlotContentContainer != null)
            PlotContentContainer.gameObject.SetActive(true);
    }

    /// <summary>Closes the details.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }
}
