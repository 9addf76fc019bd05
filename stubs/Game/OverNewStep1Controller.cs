// Stand-in for the game's OverNewStep1Controller (the end of game's opening step): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class OverNewStep1Controller : MonoBehaviour
{
    public TMP_Text Name;
    public TMP_Text Title;
}
