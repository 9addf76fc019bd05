// Stand-in for the game's OverNewAfterStoryItemController (one page of the after-story): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class OverNewAfterStoryItemController : MonoBehaviour
{
    public TMP_Text Content;
}
