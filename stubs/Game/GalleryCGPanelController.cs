// Stand-in for the game's GalleryCGPanelController (the gallery's picture page): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GalleryCGPanelController : MonoBehaviour
{
    /// <summary>Holds the picture icons.</summary>
    public RectTransform CGIconContainer;

    /// <summary>The enlarged picture, with its title.</summary>
    public RectTransform BigCGContainer;
    public TMP_Text CGTitle;

    /// <summary>Unity's enable message: the page opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
    }

    /// <summary>Enlarges the selected picture: shows the big picture with its title.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowBigCG()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        var icon = selected != null ? selected.GetComponent<GalleryCGIconController>() : null;
        if (icon != null && icon.node != null && CGTitle != null)
            CGTitle.text = icon.node.title;
        if (BigCGContainer != null)
            BigCGContainer.gameObject.SetActive(true);
    }
}
