// Stand-in for the game's SettingToggleGroupsController (the settings toggles): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class SettingToggleGroupsController : MonoBehaviour
{
    public Toggle dataCollect;
    public Toggle harmonious;
    public Toggle mobile_ui;

    /// <summary>Unity's start message: each toggle reports its changes to its handler.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        dataCollect?.onValueChanged.AddListener(OnDataCollectChanged);
        harmonious?.onValueChanged.AddListener(OnHarmoniousChanged);
        mobile_ui?.onValueChanged.AddListener(OnMobileUIChanged);
    }

    /// <summary>The data-collection toggle changed (the game stores the setting).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDataCollectChanged(bool isOn)
    {
    }

    /// <summary>The harmonious-content toggle changed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHarmoniousChanged(bool isOn)
    {
    }

    /// <summary>The mobile-UI toggle changed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMobileUIChanged(bool isOn)
    {
    }
}
