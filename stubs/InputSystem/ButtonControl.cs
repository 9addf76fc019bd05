// Stand-in for the Input System's ButtonControl: a button on a device (isPressed), with Press/Release to play the user's part.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal ButtonControl(InputDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        /// <summary>The control's name in binding paths, e.g. "f11" in "&lt;Keyboard&gt;/f11".</summary>
        public string name { get; }

        public InputDevice device { get; }

        public bool isPressed { get; private set; }

        /// <summary>
        /// The user presses the button: it reads as pressed, and every enabled action bound to it fires
        /// performed. Pressing a button already down does nothing (no key repeat).
        /// </summary>
        public void Press()
        {
            if (isPressed)
            {
                return;
            }
            isPressed = true;
            InputAction.OnControlChanged(this);
        }

        /// <summary>The user lets go: the button reads as up, and every enabled action bound to it fires canceled.</summary>
        public void Release()
        {
            if (!isPressed)
            {
                return;
            }
            isPressed = false;
            InputAction.OnControlChanged(this);
        }
    }
}
