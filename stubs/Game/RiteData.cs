// Stand-in for the game's rite model data (Rite.data): only the members the plug-in uses.
public class RiteData
{
    /// <summary>How many rounds the rite takes once started.</summary>
    public int round_number;

    /// <summary>How many rounds the rite waits to be started before it goes.</summary>
    public int waiting_round;
}
