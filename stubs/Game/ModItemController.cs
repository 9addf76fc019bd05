// Stand-in for the game's ModItemController (one mod of the mod panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ModItemController : MonoBehaviour
{
    public ModNode ModNode;

    /// <summary>The mod panel that owns this item.</summary>
    public ModPanelController Parent;

    public TMP_Text Title;
    public TMP_Text Description;

    /// <summary>Shown while the mod is activated.</summary>
    public GameObject ActivedBackground;

    /// <summary>Shown, with ProcessContent, while the mod is being activated, uploaded or downloaded.</summary>
    public GameObject ProcessMask;
    public TMP_Text ProcessContent;

    /// <summary>The activation finished: the mask hides and the activated state flips.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnModActived()
    {
        if (ProcessMask != null)
            ProcessMask.SetActive(false);
        if (ActivedBackground != null)
            ActivedBackground.SetActive(!ActivedBackground.activeSelf);
    }

    /// <summary>The download finished: the mask hides.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnItemDownloaded()
    {
        if (ProcessMask != null)
            ProcessMask.SetActive(false);
    }
}
