// Stand-in for the game's UserArchiveController (the save/load screen): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;

public class UserArchiveController : PanelBase
{
    /// <summary>The screen's title and description.</summary>
    public TMP_Text Title;
    public TMP_Text Desc;
    /// <summary>True when the screen saves, false when it loads.</summary>
    public bool IsSaveMode;
    /// <summary>The dialog that asks for a save's name.</summary>
    public UserArchiveNameInputController NameInputController;

    /// <summary>Opens the screen to save or to load.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(bool isSaveMode)
    {
        IsSaveMode = isSaveMode;
        gameObject.SetActive(true);
    }

    /// <summary>A slot was moved to (the focus moved onto it).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnItemMoved(UserArchiveItemController item)
    {
    }
}
