// Stand-in for the game's StoryItemController (one quest row of the story page): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class StoryItemController : MonoBehaviour
{
    /// <summary>The quest this row shows.</summary>
    public QuestNode Item;
    public TMP_Text Title;

    /// <summary>The story page that owns this row.</summary>
    public StoryController StoryController;
}
