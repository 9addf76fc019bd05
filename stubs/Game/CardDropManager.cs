// Stand-in for the game's CardDropManager (delivers a dropped card to its target, or back to hand or bag): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class CardDropManager : MonoBehaviour
{
    /// <summary>Puts the card back into the given bag at the given position.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void BackToHandOrBag(Card card, int bag, int bagpos, bool save)
    {
        if (card == null) return;
        card.bag = bag;
        card.bagpos = bagpos;
    }

    /// <summary>Drops the dragged card on the drop target.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DropCard(IDropHandler dropHandler, PointerEventData eventData)
    {
        dropHandler?.OnDrop(eventData);
    }
}
