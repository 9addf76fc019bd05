// Stand-in for the game's data of one gallery picture: only the members the plug-in uses.
public class GalleryCGNode
{
    public string title;
}
