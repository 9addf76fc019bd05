// Stand-in for the game's ContactButton (a button that opens a web link): only the members the plug-in uses.
using UnityEngine;

public class ContactButton : MonoBehaviour
{
    /// <summary>The address the button opens.</summary>
    public string Link;
}
