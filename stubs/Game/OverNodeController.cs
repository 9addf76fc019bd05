// Stand-in for the game's OverNodeController (one row of past endings): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class OverNodeController : MonoBehaviour
{
    public TMP_Text SuccessTitle;
    public TMP_Text DeadTitle;
    public TMP_Text Title;
    public TMP_Text Time;
    public TMP_Text SubName;
}
