// Stand-in for the game's WizardRedrawDropper (the Sudan's prompt to redraw a card): only the members the plug-in uses.
using System.Runtime.CompilerServices;

public class WizardRedrawDropper : ActiveControl
{
    /// <summary>The bags whose cards may be redrawn.</summary>
    public Il2CppSystem.Collections.Generic.List<int> qualified_bags_has_cards = new Il2CppSystem.Collections.Generic.List<int>();

    /// <summary>The prompt becomes active.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnActive()
    {
        gameObject.SetActive(true);
    }

    /// <summary>The prompt goes out of use.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeactive()
    {
        gameObject.SetActive(false);
    }
}
