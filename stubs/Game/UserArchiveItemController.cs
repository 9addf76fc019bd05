// Stand-in for the game's UserArchiveItemController (one save slot): only the members the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserArchiveItemController : Selectable
{
    /// <summary>The filled slot's content and the empty slot's content (one of them shows).</summary>
    public GameObject Content;
    public GameObject EmptyContent;
    /// <summary>The slot's number, name and description.</summary>
    public TMP_Text TextNo;
    public TMP_Text TextName;
    public TMP_Text TextDesc;
    /// <summary>The slot's delete button.</summary>
    public Button DeleteButton;

    /// <summary>The rename button's handler: asks for a new name for this slot.</summary>
    public void OnModifyName()
    {
        for (var current = transform; current != null; current = current.parent)
        {
            var archive = current.gameObject.GetComponent<UserArchiveController>();
            if (archive != null)
            {
                archive.NameInputController?.Show(TextName != null ? TextName.text : string.Empty);
                return;
            }
        }
    }
}
