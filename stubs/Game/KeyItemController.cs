// Stand-in for the game's KeyItemController (one key-map row): only the members the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeyItemController : MonoBehaviour
{
    /// <summary>The action's name and its bound key.</summary>
    public TMP_Text DisplayName;
    public TMP_Text KeyName;
    /// <summary>The button that rebinds the key.</summary>
    public Button KeyModify;
}
