// Stand-in for the game's CardInfoNewController (the card details panel, with its equipment slots): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardInfoNewController : PanelBase
{
    /// <summary>The card shown.</summary>
    public Card Card;

    /// <summary>True when the card shown is locked in a rite (its equipment can't change).</summary>
    public bool IsLockInRite;

    public TMP_Text Name;
    public TMP_Text Title;
    public TMP_Text RareText;
    public TMP_Text Content;

    public RectTransform StateTagContainer;
    public RectTransform TagContainer;
    public RectTransform AttributeContainer;
    public RectTransform EquipContainer;
    public RectTransform EquipSlotContainer;

    /// <summary>The empty slot whose candidate list is open, if any.</summary>
    private CardEquipSlotController _choosingSlot;

    /// <summary>Shows a card's details.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Show(Card card)
    {
        Card = card;
        _choosingSlot = null;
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
        _choosingSlot = null;
        gameObject.SetActive(false);
    }

    /// <summary>A move on one of the panel's controls: follows that control's navigation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void HandleMove(Selectable selectable, AxisEventData eventData)
    {
        if (selectable == null || eventData == null)
            return;
        Navigation navigation = selectable.navigation;
        Selectable target = eventData.moveDir switch
        {
            MoveDirection.Up => navigation.selectOnUp,
            MoveDirection.Down => navigation.selectOnDown,
            MoveDirection.Left => navigation.selectOnLeft,
            MoveDirection.Right => navigation.selectOnRight,
            _ => null,
        };
        if (target != null && target.isActiveAndEnabled)
            SelectControl(target);
    }

    /// <summary>Focuses the first visible tag, or else the panel's first visible control.</summary>
    public void SelectFirstTag()
    {
        CardTagNewController[] tags = TagContainer != null
            ? TagContainer.GetComponentsInChildren<CardTagNewController>(false)
            : new CardTagNewController[0];
        foreach (CardTagNewController tag in tags)
        {
            if (tag.isActiveAndEnabled)
            {
                SelectControl(tag);
                return;
            }
        }
        foreach (Selectable control in GetComponentsInChildren<Selectable>(false))
        {
            if (control.isActiveAndEnabled && control.IsInteractable())
            {
                SelectControl(control);
                return;
            }
        }
    }

    /// <summary>Moves the focus as the game does, through its input manager when there is one.</summary>
    private static void SelectControl(Selectable control)
    {
        if (GameApplication.input != null)
            GameApplication.input.SetSelectionGameObject(control.gameObject);
        else
            control.Select();
    }

    /// <summary>
    /// A press on an equipment slot: an equipped slot takes its equipment off; an empty one opens the
    /// candidate list (the hand), whose first card gets the focus.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ToggleEquip(CardEquipSlotController equipSlot)
    {
        if (equipSlot == null || Card == null)
            return;
        if (equipSlot.Equiped)
        {
            Card.equips.Remove(equipSlot.EquipType ?? string.Empty);
            equipSlot.Equiped = false;
            return;
        }
        _choosingSlot = equipSlot;
        if (GameController.Inst == null || !GameController.Inst.SelectFirstCard())
            _choosingSlot = null;
    }

    /// <summary>A card chosen from the candidate list goes into the slot that opened it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void CardSubmit(CardController cardController)
    {
        CardEquipSlotController slot = _choosingSlot;
        _choosingSlot = null;
        if (slot == null || Card == null || cardController?.card == null)
            return;
        Card.equips[slot.EquipType ?? string.Empty] = cardController.card;
        slot.Equiped = true;
    }

    /// <summary>Cancel: closes an open candidate list, or else the panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void GamepadCancel()
    {
        if (_choosingSlot != null)
        {
            _choosingSlot = null;
            return;
        }
        OnClose();
    }
}
