// Stand-in for the game's QuestNode (one quest of the story page): only the members the plug-in uses.
public class QuestNode
{
    public int id;
    public bool isComplete;
    public bool isReceived;

    /// <summary>The points its reward grants.</summary>
    public int point;

    /// <summary>The quest's targets, in the order the story page lists them.</summary>
    public Target[] target;

    /// <summary>One target of a quest.</summary>
    public class Target
    {
        public bool isComplete;
    }
}
