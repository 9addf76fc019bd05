// Stand-in for the game's CardTagController (one tag with its value, as on the rite panel's title or an operation card): only the members the plug-in uses.
using UnityEngine;

public class CardTagController : MonoBehaviour
{
    public TagNode TagNode;

    public int Value;
}
