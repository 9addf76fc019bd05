// Stand-in for the game's SettingsController (the settings screen): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;

public class SettingsController : MonoBehaviour
{
    /// <summary>Unity's enable message: the settings screen opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
    }

    /// <summary>Closes the settings screen.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
