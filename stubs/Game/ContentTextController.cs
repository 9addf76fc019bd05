// Stand-in for the game's text block controller (a label with its content text): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class ContentTextController : MonoBehaviour
{
    /// <summary>The text the block shows.</summary>
    public TMP_Text content;
}
