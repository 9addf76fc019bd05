// Stand-in for the game's SpriteStateButton (a button whose sprite shows a numbered state, e.g. auto play on/off): only the members the plug-in uses.
using UnityEngine;
using UnityEngine.UI;

public class SpriteStateButton : MonoBehaviour
{
    /// <summary>The button that is pressed.</summary>
    public Button button;

    /// <summary>The state shown: 0 is off, above 0 is on.</summary>
    public int currentState;
}
