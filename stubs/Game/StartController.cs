// Stand-in for the game's StartController (the main menu): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class StartController : PanelBase
{
    /// <summary>The New Game button; its parent holds the menu's buttons.</summary>
    public GameObject NewGame;
    /// <summary>The gallery button.</summary>
    public GameObject ButtonGallery;
    /// <summary>The full-screen mask shown while the menu is loading.</summary>
    public GameObject GlobalMask;
    /// <summary>The notice (announcement) pop-up and its text.</summary>
    public GameObject NoticeGO;
    public TMP_Text NoticeText;

    /// <summary>Unity's start message: the menu is ready.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    /// <summary>Unity's destroy message: the menu scene is left.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
    }
}
