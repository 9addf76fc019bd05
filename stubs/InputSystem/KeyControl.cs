// Stand-in for the Input System's KeyControl: one key on the keyboard.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : ButtonControl
    {
        internal KeyControl(InputDevice device, string name)
            : base(device, name)
        {
        }
    }
}
