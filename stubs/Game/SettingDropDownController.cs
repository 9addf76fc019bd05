// Stand-in for the game's SettingDropDownController (the settings dropdowns): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class SettingDropDownController : MonoBehaviour
{
    public TMP_Dropdown fullScreen_dropDown;
    public TMP_Dropdown resolution_dropDown;
    public TMP_Dropdown language_dropDown;
    public TMP_Dropdown fontsize_dropDown;

    /// <summary>Unity's enable message.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
    }

    /// <summary>Unity's start message: the dropdowns are filled.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}
