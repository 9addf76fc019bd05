// Stand-in for the game's tooltip holder on a control (a slot's requirement or name tip): only the members the plug-in uses.
using UnityEngine;

public class TipsHolder : MonoBehaviour
{
    /// <summary>The tip the holder shows on hover or focus.</summary>
    public string tipText = string.Empty;

    public string GetTipText() => tipText;
}
