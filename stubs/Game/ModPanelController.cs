// Stand-in for the game's ModPanelController (the mod panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModPanelController : PanelBase
{
    public Button RefreshModsButton;
    public Button LocalModsButton;
    public Button WorkshopModsButton;

    /// <summary>How many mods the list shows.</summary>
    public int Count;

    /// <summary>Unity's enable message: the panel opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
    }

    /// <summary>Asks for the mod list again; ShowMods draws it when it arrives.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void RefreshMods()
    {
    }

    /// <summary>Draws the mod list: counts the mods shown.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowMods()
    {
        var items = GetComponentsInChildren<ModItemController>(false);
        Count = items == null ? 0 : items.Length;
    }

    /// <summary>Starts activating or deactivating the selected mod: its progress mask shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ActiveOrDeactiveCurrentSelection()
    {
        ShowProgress(CurrentItem());
    }

    /// <summary>Starts uploading or downloading the selected mod: its progress mask shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UploadOrDownloadCurrentSelection()
    {
        ShowProgress(CurrentItem());
    }

    /// <summary>Shows the selected mod's details.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowCurrentSelectionDetail()
    {
    }

    private ModItemController CurrentItem()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        return selected != null ? selected.GetComponent<ModItemController>() : null;
    }

    private static void ShowProgress(ModItemController item)
    {
        if (item != null && item.ProcessMask != null)
            item.ProcessMask.SetActive(true);
    }
}
