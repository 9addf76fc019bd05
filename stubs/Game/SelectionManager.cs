// Stand-in for the game's SelectionManager (GameApplication.selection): its current selection and event system.
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionManager
{
    public Selectable currentSelectionGameObject;

    public EventSystem eventSystem;
}
