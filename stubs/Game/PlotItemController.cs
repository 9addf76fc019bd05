// Stand-in for the game's PlotItemController (one plot of a gallery card): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class PlotItemController : MonoBehaviour
{
    public TMP_Text Title;
}
