// Stand-in for the game's OverNewStep2Controller (the end of game's picture step): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class OverNewStep2Controller : MonoBehaviour
{
    public TMP_Text Name;
}
