// Stand-in for the game's CardEquipSlotController (one equipment slot on a card's details): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardEquipSlotController : Selectable
{
    /// <summary>The kind of equipment the slot takes; the card's equipment is found by it.</summary>
    public string EquipType = string.Empty;

    /// <summary>True while the slot holds equipment.</summary>
    public bool Equiped;

    /// <summary>The slot's tip, which names it.</summary>
    public TipsHolder TipsHolder;

    /// <summary>A move on a slot is handed to the details panel that holds it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnMove(AxisEventData eventData)
    {
        CardInfoNewController panel = null;
        for (UnityEngine.Transform node = transform; node != null && panel == null; node = node.parent)
            panel = node.GetComponent<CardInfoNewController>();
        if (panel != null)
            panel.HandleMove(this, eventData);
        else
            base.OnMove(eventData);
    }
}
