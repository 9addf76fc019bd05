// Stand-in for the game's OptionItemController (one option of an option panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionItemController : Toggle
{
    /// <summary>The option's text.</summary>
    public TMP_Text Text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
    }
}
