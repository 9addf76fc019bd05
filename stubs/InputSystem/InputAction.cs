// Stand-in for the Input System's InputAction: an action bound to key paths; enabled, it fires performed when a bound key goes down and canceled when that key goes up.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction : IDisposable
    {
        // Enabled actions in the order they were enabled: the ones a key change reaches.
        private static readonly List<InputAction> s_enabled = new List<InputAction>();

        private readonly List<string> _bindings = new List<string>();

        // Bound keys whose press this action reported while enabled: only their release reports canceled.
        private readonly List<ButtonControl> _down = new List<ButtonControl>();

        internal InputAction(string name, string binding)
        {
            this.name = name;
            if (!string.IsNullOrEmpty(binding))
            {
                _bindings.Add(binding);
            }
        }

        public string name { get; }

        public bool enabled { get; private set; }

        /// <summary>
        /// When set, Enable reports a bound key that is already down as a press (at once here; the engine
        /// does it at the next input update). A button action leaves it off by default.
        /// </summary>
        public bool wantsInitialStateCheck { get; set; }

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        /// <summary>Adds a control path the action listens to, e.g. "&lt;Keyboard&gt;/2".</summary>
        public void AddBinding(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("A binding needs a path.", nameof(path));
            }
            _bindings.Add(path);
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            s_enabled.Add(this);
            if (!wantsInitialStateCheck)
            {
                return;
            }
            foreach (string path in _bindings)
            {
                ButtonControl control = Keyboard.current.Find(path);
                if (control != null && control.isPressed && !_down.Contains(control))
                {
                    _down.Add(control);
                }
            }
            if (_down.Count > 0)
            {
                performed?.Invoke(new CallbackContext());
            }
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            s_enabled.Remove(this);
            _down.Clear();
        }

        /// <summary>Disables the action and drops its callbacks.</summary>
        public void Dispose()
        {
            Disable();
            performed = null;
            canceled = null;
        }

        /// <summary>
        /// A button went down or up: each enabled action bound to it fires performed (down), or canceled (up)
        /// when it reported that key's press, as the Input System does for a button action when the key
        /// crosses its press point; a key already down when the action was enabled raises no cancel.
        /// </summary>
        internal static void OnControlChanged(ButtonControl control)
        {
            foreach (InputAction action in s_enabled.ToArray())
            {
                // A callback earlier in this loop may have disabled it.
                if (!action.enabled || !action.IsBoundTo(control))
                {
                    continue;
                }
                var context = new CallbackContext();
                if (control.isPressed)
                {
                    action._down.Add(control);
                    action.performed?.Invoke(context);
                }
                else if (action._down.Remove(control))
                {
                    action.canceled?.Invoke(context);
                }
            }
        }

        private bool IsBoundTo(ButtonControl control)
        {
            foreach (string path in _bindings)
            {
                if (control.device.Matches(path, control))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>What a performed or canceled callback receives (the plug-in reads nothing from it).</summary>
        public readonly struct CallbackContext
        {
        }
    }
}
