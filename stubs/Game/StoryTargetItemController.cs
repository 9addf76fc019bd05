// Stand-in for the game's StoryTargetItemController (one target row of a quest): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class StoryTargetItemController : MonoBehaviour
{
    public TMP_Text Content;
}
