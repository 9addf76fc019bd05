// Stand-in for the game's data of one point-shop item: only the members the plug-in uses.
public class PointShopNode
{
    public int id;

    /// <summary>The card this item grants, when it grants one.</summary>
    public Card link_card_inst;
}
