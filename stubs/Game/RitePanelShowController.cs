// Stand-in for the game's RitePanelShowController (the rite panel: slots, title and tools): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class RitePanelShowController : PanelBase, IDropHandler
{
    public RitePanelTitleController RiteTitle;

    /// <summary>The auto-result button.</summary>
    public SpriteStateButton AutoResult;

    /// <summary>The rite shown.</summary>
    public Rite Current;

    public Il2CppSystem.Collections.Generic.List<CardSlotController> Slots =
        new Il2CppSystem.Collections.Generic.List<CardSlotController>();

    /// <summary>The panel becomes the active one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnActive()
    {
        gameObject.SetActive(true);
    }

    /// <summary>Another panel went on top of this one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeactive()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }

    /// <summary>The panel's initial focus: its first visible slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SelectFirstSlot()
    {
        for (int index = 0; index < Slots.Count; index++)
        {
            CardSlotController slot = Slots[index];
            if (slot != null && slot.isActiveAndEnabled)
            {
                if (GameApplication.input != null)
                    GameApplication.input.SetSelectionGameObject(slot.gameObject);
                else
                    slot.Select();
                return;
            }
        }
    }

    /// <summary>A slot was chosen: the hand opens for choosing the card to put in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ChooseSlotCard(CardSlotController controller)
    {
        if (controller != null && GameController.Inst != null)
            GameController.Inst.SelectFirstCard();
    }

    /// <summary>A hand card submitted on the panel is dropped on the panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void CardSubmit(CardController cardController)
    {
        CardDropManager dropManager = GameController.Inst?.cardDropManager;
        if (cardController == null || cardController.gameObject == null || dropManager == null)
            return;
        var eventData = new PointerEventData(EventSystem.current) { pointerDrag = cardController.gameObject };
        dropManager.DropCard(this, eventData);
    }

    /// <summary>A card dropped on the panel goes into its first empty slot that takes cards.</summary>
    public void OnDrop(PointerEventData eventData)
    {
        for (int index = 0; index < Slots.Count; index++)
        {
            CardSlotController slot = Slots[index];
            if (slot != null && slot.isActiveAndEnabled && slot.Current == null && slot.can_move)
            {
                slot.OnDrop(eventData);
                return;
            }
        }
    }

    /// <summary>Opens the details of the focused card, or of the card in the focused slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowCardOrSlotInfo()
    {
        GameObject selected = GameApplication.input?.currentSelectionGameObject ?? EventSystem.current?.currentSelectedGameObject;
        if (selected == null)
            return;
        Card card = selected.GetComponent<CardController>()?.card ?? selected.GetComponent<CardSlotController>()?.Current;
        if (card != null && GameController.Inst?.cardInfo != null)
            GameController.Inst.cardInfo.Show(card);
    }
}
