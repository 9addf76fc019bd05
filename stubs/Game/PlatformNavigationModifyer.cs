// Stand-in for the game's PlatformNavigationModifyer (a per-platform navigation override on a button): only the members the plug-in uses.
using UnityEngine;
using UnityEngine.UI;

public class PlatformNavigationModifyer : MonoBehaviour
{
    private Navigation _navigation = new Navigation();

    /// <summary>The navigation the button gets on this platform. Like Selectable.navigation, the getter returns a copy and the setter stores one.</summary>
    public Navigation navigation
    {
        get => _navigation?.Copy();
        set => _navigation = value?.Copy();
    }
}
