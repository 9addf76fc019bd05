// Stand-in for the Input System's InputActionAsset: a set of action maps; destroying it disables its actions.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds uniquely named action maps; FindAction searches them in added order, and destroying
    /// the asset disables all their actions.
    /// </summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An action map needs a name.", nameof(name));
            }
            foreach (InputActionMap map in _maps)
            {
                if (string.Equals(map.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The asset already has a map '" + name + "'.");
                }
            }
            var added = new InputActionMap(name);
            _maps.Add(added);
            return added;
        }

        /// <summary>The action named "action" or "map/action" (case-insensitive), or null.</summary>
        public InputAction FindAction(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath))
            {
                return null;
            }
            // E.g. "Player/Jump" searches only the map Player for Jump, while "Jump" takes the
            // first map that holds it.
            int slash = nameOrPath.IndexOf('/');
            string mapName = slash >= 0 ? nameOrPath.Substring(0, slash) : null;
            string actionName = slash >= 0 ? nameOrPath.Substring(slash + 1) : nameOrPath;
            foreach (InputActionMap map in _maps)
            {
                if (mapName != null && !string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                InputAction action = map.FindAction(actionName);
                if (action != null)
                {
                    return action;
                }
            }
            return null;
        }

        internal override void OnDestroyed()
        {
            foreach (InputActionMap map in _maps)
            {
                foreach (InputAction action in map.actions)
                {
                    action.Disable();
                }
            }
        }
    }
}
