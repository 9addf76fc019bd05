// Stand-in for the game's PointShopItemController (one item of the point shop): only the members the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PointShopItemController : MonoBehaviour
{
    public PointShopNode Item;

    /// <summary>The shop that owns this item.</summary>
    public PointShopController Parent;

    public TMP_Text Name;
    public TMP_Text Desc;
    public TMP_Text Cost;

    /// <summary>Shown while the item is activated.</summary>
    public GameObject Activated;

    public Button BtnBuy;
    public Button BtnActivate;
    public Button BtnDeactivate;
}
