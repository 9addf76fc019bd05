// Stand-in for the game's StoryController (the story quest page): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryController : PanelBase
{
    public Toggle SortToggle;
    public Button AllReward;
    public TMP_Text PointCount;
    public TMP_Text QuestTitle;
    public TMP_Text QuestDesc;
    public TMP_Text QuestPoint;
    public RectTransform QuestTargetItemContainer;

    /// <summary>The row last clicked, and its quest.</summary>
    public StoryItemController Current;
    public QuestNode CurrentQuest;

    /// <summary>The player's story points, shown in PointCount.</summary>
    public int Points;

    /// <summary>Unity's enable message: the page opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
    }

    /// <summary>A quest row is clicked: it becomes the current quest.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnItemClicked(StoryItemController item)
    {
        Current = item;
        CurrentQuest = item != null ? item.Item : null;
    }

    /// <summary>The sort toggle changed: the rows are sorted again.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnSortClicked()
    {
    }

    /// <summary>Claims the current quest's reward when it is complete and not yet received.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnRewardClicked()
    {
        Claim(CurrentQuest);
    }

    /// <summary>Claims every complete quest's reward on the page.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnRewardAllClicked()
    {
        var items = GetComponentsInChildren<StoryItemController>(true);
        for (var index = 0; index < items.Length; index++)
        {
            var item = items[index];
            if (item != null)
                Claim(item.Item);
        }
    }

    /// <summary>A complete, unclaimed quest's reward: marked received, its points added and shown.</summary>
    private void Claim(QuestNode quest)
    {
        if (quest == null || !quest.isComplete || quest.isReceived)
            return;
        quest.isReceived = true;
        Points += quest.point;
        if (PointCount != null)
            PointCount.text = Points.ToString();
    }

    /// <summary>Closes the page.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }
}
