// Stand-in for the game's BagButtonController (one bag's title and classification filter): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BagButtonController : MonoBehaviour
{
    public HandBagPanelController handBagPanel;
    /// <summary>The bag (0..3) this button stands for.</summary>
    public int bagIndex;
    public TMP_Text Title;
    /// <summary>The classification filter's drop-down.</summary>
    public GameObject Dropdown;
    /// <summary>The filter's tag toggles; each toggle's name is its tag type.</summary>
    public List<Toggle> toggles = new List<Toggle>();

    /// <summary>Builds the filter's toggles from the drop-down's children.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void GenerateToggles()
    {
        toggles = new List<Toggle>();
        if (Dropdown == null) return;
        var found = Dropdown.GetComponentsInChildren<Toggle>(true);
        for (int i = 0; i < found.Length; i++) toggles.Add(found[i]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnShowClassifyClick()
    {
        if (Dropdown != null) Dropdown.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnHideClassifyClick()
    {
        if (Dropdown != null) Dropdown.SetActive(false);
    }

    /// <summary>Assigns the toggle's tag to this bag when it is on, and removes it when off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnToggle(Toggle toggle)
    {
        Global global = GameApplication.global;
        if (toggle == null || global == null) return;
        if (global.autoClassifyBagTags == null) global.autoClassifyBagTags = new Dictionary<int, List<string>>();
        if (!global.autoClassifyBagTags.ContainsKey(bagIndex)) global.autoClassifyBagTags[bagIndex] = new List<string>();
        List<string> tags = global.autoClassifyBagTags[bagIndex];
        if (toggle.isOn)
        {
            if (!tags.Contains(toggle.name)) tags.Add(toggle.name);
        }
        else
        {
            tags.Remove(toggle.name);
        }
    }
}
