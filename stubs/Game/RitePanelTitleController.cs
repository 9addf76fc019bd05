// Stand-in for the game's rite panel title bar (title, duration, prompt, tags and tool buttons): only the members the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RitePanelTitleController : MonoBehaviour
{
    public TMP_Text title;

    /// <summary>The visible duration label.</summary>
    public TMP_Text round;

    /// <summary>The rite's prompt text.</summary>
    public ContentTextController text;

    /// <summary>The tag tip list; its parent holds the rite's tags.</summary>
    public Transform tagTipList;

    public Button LastState;
    public Button Stop;
    public Button Confirm;
    public Button HelpBtn;
    public Toggle AutoResult;
}
