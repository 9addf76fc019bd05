// Stand-in for the game's DifficultyPanelController (the narrator/difficulty choice): only the members the plug-in uses.
using TMPro;
using UnityEngine.UI;

public class DifficultyPanelController : PanelBase
{
    /// <summary>The chosen narrator's difficulty and its description, and the confirm button.</summary>
    public TMP_Text DifficultyText;
    public TMP_Text DifficultyDesc;
    public Button ConfirmButton;
}
