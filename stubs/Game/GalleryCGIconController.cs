// Stand-in for the game's GalleryCGIconController (one picture of the gallery): only the members the plug-in uses.
using UnityEngine;
using UnityEngine.UI;

public class GalleryCGIconController : MonoBehaviour
{
    public GalleryCGNode node;

    /// <summary>Shown while the picture is locked.</summary>
    public Image cgLock;

    /// <summary>Shown while the picture is new.</summary>
    public GameObject cgNewView;
}
