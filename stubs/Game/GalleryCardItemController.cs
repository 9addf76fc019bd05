// Stand-in for the game's GalleryCardItemController (one card of the gallery): only the members the plug-in uses.
using UnityEngine;

public class GalleryCardItemController : MonoBehaviour
{
    public Card Card;

    /// <summary>The card's picture, shown once the card has been seen.</summary>
    public RectTransform render;
}
