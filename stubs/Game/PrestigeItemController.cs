// Stand-in for the game's PrestigeItemController (a status counter on the desk): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PrestigeItemController : Selectable
{
    /// <summary>The counter's value label.</summary>
    public TMP_Text Count;
    /// <summary>The player counter the item shows.</summary>
    public int counter_id;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);
    }
}
