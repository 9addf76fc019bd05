// Stand-in for the game's KeyMapController (the key-map page of the settings): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;

public class KeyMapController : MonoBehaviour
{
    /// <summary>Unity's enable message: the key-map page opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
    }
}
