// Stand-in for the Input System's InputActionMap: a named group of actions in an asset.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        internal IReadOnlyList<InputAction> actions => _actions;

        /// <summary>Adds an action, optionally with its first binding path.</summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An action needs a name.", nameof(name));
            }
            if (FindAction(name) != null)
            {
                throw new InvalidOperationException("Map '" + this.name + "' already has an action '" + name + "'.");
            }
            var action = new InputAction(name, binding);
            _actions.Add(action);
            return action;
        }

        /// <summary>The action with this name (case-insensitive), or null.</summary>
        public InputAction FindAction(string name)
        {
            foreach (InputAction action in _actions)
            {
                if (string.Equals(action.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            return null;
        }
    }
}
