// Stand-in for the Input System's InputAction: an action bound to key paths; enabled, it fires performed when a bound key goes down and canceled when it goes up.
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
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            s_enabled.Remove(this);
        }

        /// <summary>Disables the action and drops its callbacks.</summary>
        public void Dispose()
        {
            Disable();
            performed = null;
            canceled = null;
        }

        /// <summary>
        /// A button went down or up: each enabled action bound to it fires performed (down) or canceled (up),
        /// as the Input System does for a button action when the key crosses its press point.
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
                    action.performed?.Invoke(context);
                }
                else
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
