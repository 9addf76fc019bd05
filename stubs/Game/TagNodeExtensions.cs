// Stand-in for the game's TagNode extension methods: only the members the plug-in uses.
public static class TagNodeExtensions
{
    /// <summary>The tag's tooltip text, e.g. "Wealth: grants coins".</summary>
    public static string GetTips(this TagNode node)
    {
        return node?.tips ?? string.Empty;
    }
}
