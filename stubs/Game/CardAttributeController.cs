// Stand-in for the game's CardAttributeController (one attribute on a card's details): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class CardAttributeController : MonoBehaviour
{
    public TagNode TagNode;

    public TMP_Text Text;
}
