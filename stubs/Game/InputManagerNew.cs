// Stand-in for the game's InputManagerNew (GameApplication.input): current selection, the active-panel stack, its own actions and binders.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class InputManagerNew : MonoBehaviour
{
    private readonly Dictionary<InputAction, InputActionReference> _references =
        new Dictionary<InputAction, InputActionReference>();
    private readonly List<ActionCallerBinder> _binders = new List<ActionCallerBinder>();

    /// <summary>The game's own actions ("Cancel" and the rest), as the scene sets them up.</summary>
    public InputActionAsset actions;

    /// <summary>The object the event system has selected.</summary>
    public GameObject currentSelectionGameObject => EventSystem.current?.currentSelectedGameObject;

    public ActivePanelManager activePanelManager = new ActivePanelManager();

    /// <summary>Makes the object the current selection, through the event system as the game does.</summary>
    public void SetSelectionGameObject(GameObject gameObject)
    {
        EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    /// <summary>A reference to the game's action of that name, or null when it has none.</summary>
    public InputActionReference GetInputActionReference(string actionName)
    {
        InputAction action = actions?.FindAction(actionName);
        if (action is null)
        {
            return null;
        }
        if (!_references.TryGetValue(action, out InputActionReference reference) || reference == null)
        {
            reference = InputActionReference.Create(action);
            _references[action] = reference;
        }
        return reference;
    }

    /// <summary>Registers a binder: its action's performed/canceled now reach its events.</summary>
    public void AddActionBinder(ActionCallerBinder binder)
    {
        if (binder is null || _binders.Contains(binder))
        {
            return;
        }
        _binders.Add(binder);
        binder.Bind();
    }

    public void RemoveActionBinder(ActionCallerBinder binder)
    {
        if (binder is null || !_binders.Remove(binder))
        {
            return;
        }
        binder.Unbind();
    }
}
