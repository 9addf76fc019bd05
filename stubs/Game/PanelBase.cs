// Stand-in for the game's PanelBase (the base of its UI panels): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

public class PanelBase : ActiveControl
{
    /// <summary>Unity's disable message: the panel goes out of use.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDisable()
    {
    }

    /// <summary>The game's Cancel on a panel: closes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnCancel(BaseEventData baseEventData)
    {
        gameObject.SetActive(false);
    }
}
