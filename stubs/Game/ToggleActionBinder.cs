// Stand-in for the game's ToggleActionBinder: switches its Toggle on when its action is performed (e.g. the Bag1..Bag4 tabs).
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ToggleActionBinder : ActionBinder
{
    /// <summary>The toggle the action switches on, as the scene wires it.</summary>
    public Toggle toggle;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPerformed(InputAction.CallbackContext context)
    {
        if (toggle != null)
        {
            toggle.isOn = true;
        }
    }

    protected override void Performed(InputAction.CallbackContext context) => OnPerformed(context);
}
