// Stand-in for the game's data of one rite slot: only the members the plug-in uses.
public class CardSlot
{
    /// <summary>True when the slot draws its card in by itself.</summary>
    public bool open_adsorb;
}
