// Stand-in for the game's CardStateTagController (one state on a card's details): only the members the plug-in uses.
using UnityEngine;

public class CardStateTagController : MonoBehaviour
{
    public TagNode TagNode;
}
