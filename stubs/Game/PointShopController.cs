// Stand-in for the game's PointShopController (the point shop panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class PointShopController : PanelBase
{
    public TMP_Text PointCount;
    public Toggle OnlyShowBuy;
    public Toggle OnlyShowUnBuy;

    /// <summary>How many items the current filter shows.</summary>
    public int Count;

    /// <summary>The card details panel the shop opens (a scene reference).</summary>
    public CardInfoNewController CardInfo;

    /// <summary>Unity's enable message: the shop opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
        CountShownItems();
    }

    /// <summary>A filter toggle changed: the shown items are counted again.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ToggleFilter()
    {
        CountShownItems();
    }

    /// <summary>Opens the game's card details for an item's card.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowCardInfo(Card card)
    {
        if (CardInfo != null)
            CardInfo.Show(card);
    }

    private void CountShownItems()
    {
        var items = GetComponentsInChildren<PointShopItemController>(false);
        Count = items == null ? 0 : items.Length;
    }
}
