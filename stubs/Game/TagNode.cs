// Stand-in for the game's TagNode (one tag: its data and tooltip): only the members the plug-in uses.
public class TagNode
{
    /// <summary>The tag's tooltip text, e.g. "Wealth: grants coins".</summary>
    public string tips = string.Empty;
}
