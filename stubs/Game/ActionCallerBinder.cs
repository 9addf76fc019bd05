// Stand-in for the game's ActionCallerBinder: raises OnEvent when its action is performed and OnCancel when it is canceled.
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class ActionCallerBinder : ActionBinder
{
    public UnityEvent OnEvent;

    public UnityEvent OnCancel;

    protected override void Performed(InputAction.CallbackContext context) => OnEvent?.Invoke();

    protected override void Canceled(InputAction.CallbackContext context) => OnCancel?.Invoke();
}
