// Stand-in for the game's CardSlotController (one card slot of the rite panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardSlotController : Selectable, IDropHandler
{
    /// <summary>The card in the slot; null when it is empty.</summary>
    public Card Current;

    /// <summary>The slot's requirement tip.</summary>
    public TipsHolder tipsHolder;

    /// <summary>True when the slot fills itself automatically.</summary>
    public bool is_adsorb;

    /// <summary>True when a card may be put in or taken out.</summary>
    public bool can_move;

    /// <summary>The rite panel the slot belongs to.</summary>
    public RitePanelShowController panel;

    /// <summary>The slot's data.</summary>
    public CardSlot Slot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
    }

    /// <summary>A card dropped on the slot goes into it and leaves the hand.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDrop(PointerEventData eventData)
    {
        CardController card = eventData?.pointerDrag != null ? eventData.pointerDrag.GetComponent<CardController>() : null;
        if (card?.card == null || !can_move)
            return;
        Current = card.card;
        card.transform.SetParent(transform);
    }
}
