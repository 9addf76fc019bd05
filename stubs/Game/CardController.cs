// Stand-in for the game's CardController (a card on the desk or in the bag): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardController : Selectable
{
    public Card card;
    public CardRender cardRender;
    /// <summary>The desk that holds the card.</summary>
    public GameController controller;
    /// <summary>The card's story bubble.</summary>
    public GameObject Pop;
    public TMP_Text PopText;

    /// <summary>Shows the card's story bubble with the given text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowPop(string content)
    {
        if (PopText != null) PopText.text = content;
        if (Pop != null) Pop.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnSubmit(BaseEventData eventData)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnCancel(BaseEventData eventData)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
    }

    /// <summary>True while the card is fixed in its equip slot.</summary>
    public bool lockedInSlot;

    /// <summary>Whether the card may be taken out of the equip slot it sits in.</summary>
    public bool CanRemoveFromSlot() => !lockedInSlot;

    /// <summary>Stacks the source card onto this one; false when they are not the same kind.</summary>
    public bool CardStack(CardController source)
    {
        if (source == null || source == this || source.card == null || card == null || source.card.id != card.id)
            return false;
        card.count += source.card.count;
        source.card.count = 0;
        source.gameObject.SetActive(false);
        return true;
    }

    /// <summary>Takes count cards off this stack into a new card beside it; null when it can't.</summary>
    public CardController CardSplit(int count)
    {
        if (card == null || count < 1 || count >= card.count)
            return null;
        var split = new Card
        {
            id = card.id, uid = NextUid(), count = count, bag = card.bag, bagpos = card.bagpos,
            life = card.life, data = card.data,
        };
        card.count -= count;
        GameApplication.player?.cards?.Add(split);
        var created = new GameObject(gameObject.name).AddComponent<CardController>();
        created.transform.SetParent(transform.parent);
        created.card = split;
        created.controller = controller;
        return created;
    }

    private int NextUid()
    {
        int max = card.uid;
        var cards = GameApplication.player?.cards;
        for (int i = 0; cards != null && i < cards.Count; i++)
            if (cards[i] != null && cards[i].uid > max) max = cards[i].uid;
        return max + 1;
    }
}
