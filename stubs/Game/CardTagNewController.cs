// Stand-in for the game's CardTagNewController (one focusable tag with its value on a card's details): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardTagNewController : Selectable
{
    public TagNode TagNode;

    /// <summary>The visible title, e.g. "Wealth 3".</summary>
    public TMP_Text TitleText;

    public int Value;

    /// <summary>A move on a tag is handed to the details panel that holds it.</summary>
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
