// Stand-in for the Input System's Keyboard: Keyboard.current with the keys the plug-in reads and binds.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Only the keys created here exist in this stub, so a binding path naming any other key
        /// finds no control; the Input System's keyboard has a control for every key.
        /// </summary>
        public Keyboard()
        {
            // Key names are the control names used in binding paths ("<Keyboard>/pageDown").
            digit1Key = AddControl(new KeyControl(this, "1"));
            digit2Key = AddControl(new KeyControl(this, "2"));
            digit3Key = AddControl(new KeyControl(this, "3"));
            digit4Key = AddControl(new KeyControl(this, "4"));
            cKey = AddControl(new KeyControl(this, "c"));
            fKey = AddControl(new KeyControl(this, "f"));
            gKey = AddControl(new KeyControl(this, "g"));
            xKey = AddControl(new KeyControl(this, "x"));
            f1Key = AddControl(new KeyControl(this, "f1"));
            f2Key = AddControl(new KeyControl(this, "f2"));
            f11Key = AddControl(new KeyControl(this, "f11"));
            enterKey = AddControl(new KeyControl(this, "enter"));
            numpadEnterKey = AddControl(new KeyControl(this, "numpadEnter"));
            escapeKey = AddControl(new KeyControl(this, "escape"));
            pageUpKey = AddControl(new KeyControl(this, "pageUp"));
            pageDownKey = AddControl(new KeyControl(this, "pageDown"));
            leftBracketKey = AddControl(new KeyControl(this, "leftBracket"));
            rightBracketKey = AddControl(new KeyControl(this, "rightBracket"));
            // Either Ctrl, Alt or Shift key: one button each here.
            ctrlKey = AddControl(new ButtonControl(this, "ctrl"));
            altKey = AddControl(new ButtonControl(this, "alt"));
            shiftKey = AddControl(new ButtonControl(this, "shift"));
        }

        /// <summary>The keyboard in use (one is always attached here).</summary>
        public static Keyboard current { get; } = new Keyboard();

        public override string layout => "Keyboard";

        public KeyControl digit1Key { get; }
        public KeyControl digit2Key { get; }
        public KeyControl digit3Key { get; }
        public KeyControl digit4Key { get; }
        public KeyControl cKey { get; }
        public KeyControl fKey { get; }
        public KeyControl gKey { get; }
        public KeyControl xKey { get; }
        public KeyControl f1Key { get; }
        public KeyControl f2Key { get; }
        public KeyControl f11Key { get; }
        public KeyControl enterKey { get; }
        public KeyControl numpadEnterKey { get; }
        public KeyControl escapeKey { get; }
        public KeyControl pageUpKey { get; }
        public KeyControl pageDownKey { get; }
        public KeyControl leftBracketKey { get; }
        public KeyControl rightBracketKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public ButtonControl shiftKey { get; }
    }
}
