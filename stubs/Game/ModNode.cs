// Stand-in for the game's ModNode (the data of one mod): only the members the plug-in uses.
public class ModNode
{
    public int Id;
}
