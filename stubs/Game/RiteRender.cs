// Stand-in for the game's RiteRender (a rite's face on the desk): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class RiteRender : MonoBehaviour
{
    public TMP_Text Title;
    /// <summary>The rite's remaining-time label.</summary>
    public TMP_Text Life;
}
