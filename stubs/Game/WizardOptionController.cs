// Stand-in for the game's WizardOptionController (one option of the tutorial wizard): only the members the plug-in uses.
using TMPro;
using UnityEngine;

public class WizardOptionController : MonoBehaviour
{
    /// <summary>The option's text.</summary>
    public TMP_Text Text;
}
