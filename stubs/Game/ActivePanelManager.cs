// Stand-in for the game's active-panel manager (InputManagerNew.activePanelManager): the stack of active panels, top first.
using Il2CppSystem.Collections.Generic;

public class ActivePanelManager
{
    public Stack<ActiveControl> activeControlStack = new Stack<ActiveControl>();
}
