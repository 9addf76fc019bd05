// Stand-in for the game's TextTranslate component (a label's translation key): only the members the plug-in uses.
using UnityEngine;

public class TextTranslate : MonoBehaviour
{
    /// <summary>The translation key the label shows.</summary>
    public string key;
    /// <summary>A format string the translation is filled into; empty when the label shows the plain translation.</summary>
    public string format;
}
