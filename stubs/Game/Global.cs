// Stand-in for the game's Global (settings kept across saves): only the members the plug-in uses.
using Il2CppSystem.Collections.Generic;

public class Global
{
    /// <summary>True when new cards go to the bag their tags are assigned to.</summary>
    public bool isAutoClassify;
    /// <summary>Per bag index, the tag types assigned to it.</summary>
    public Dictionary<int, List<string>> autoClassifyBagTags = new Dictionary<int, List<string>>();
}
