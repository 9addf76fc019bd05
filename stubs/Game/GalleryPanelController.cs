// Stand-in for the game's GalleryPanelController (the gallery panel and its page tabs): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class GalleryPanelController : PanelBase
{
    /// <summary>The page tabs.</summary>
    public Toggle[] toggles;

    /// <summary>The achievement tab.</summary>
    public Toggle AchieveToggle;

    /// <summary>The control selected when the gallery opens.</summary>
    public GameObject FirstSelect;

    /// <summary>Unity's enable message: the gallery opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
    }

    /// <summary>Closes the gallery.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }
}
