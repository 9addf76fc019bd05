// Stand-in for the game's ActionBinder: the base of its components that join an input action to a UI response.
using UnityEngine;
using UnityEngine.InputSystem;

public class ActionBinder : MonoBehaviour
{
    private InputAction _bound;

    /// <summary>The action this binder listens to.</summary>
    public InputActionReference Action;

    /// <summary>Joins the action's performed and canceled callbacks to this binder (once).</summary>
    public void Bind()
    {
        InputAction action = Action?.action;
        if (action is null || ReferenceEquals(action, _bound))
        {
            return;
        }
        Unbind();
        action.performed += HandlePerformed;
        action.canceled += HandleCanceled;
        _bound = action;
    }

    public void Unbind()
    {
        if (_bound is null)
        {
            return;
        }
        _bound.performed -= HandlePerformed;
        _bound.canceled -= HandleCanceled;
        _bound = null;
    }

    protected virtual void Performed(InputAction.CallbackContext context)
    {
    }

    protected virtual void Canceled(InputAction.CallbackContext context)
    {
    }

    private void HandlePerformed(InputAction.CallbackContext context) => Performed(context);

    private void HandleCanceled(InputAction.CallbackContext context) => Canceled(context);
}
