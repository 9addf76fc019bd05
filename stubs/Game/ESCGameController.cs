// Stand-in for the game's ESCGameController (the desk's ESC menu): only the members the plug-in uses.
using System.Runtime.CompilerServices;

public class ESCGameController : PanelBase
{
    /// <summary>Closes the menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
