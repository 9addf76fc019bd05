// Stand-in for the game's BeginGuideController (the beginner guide panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;

public class BeginGuideController : PanelBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        gameObject.SetActive(false);
    }
}
