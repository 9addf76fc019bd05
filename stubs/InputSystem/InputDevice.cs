// Stand-in for the Input System's InputDevice: a device whose controls binding paths name ("<layout>/control").
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        private readonly Dictionary<string, ButtonControl> _controls =
            new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The layout name binding paths use for this kind of device, e.g. "Keyboard".</summary>
        public abstract string layout { get; }

        protected T AddControl<T>(T control) where T : ButtonControl
        {
            _controls.Add(control.name, control);
            return control;
        }

        /// <summary>Whether a binding path such as "&lt;Keyboard&gt;/f11" names this control.</summary>
        internal bool Matches(string path, ButtonControl control) => ReferenceEquals(Find(path), control);

        /// <summary>
        /// The control a binding path names on this device, or null: the layout and the control name are
        /// compared without regard to case, as the Input System does.
        /// </summary>
        internal ButtonControl Find(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string prefix = "<" + layout + ">/";
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string controlName = path.Substring(prefix.Length);
            return _controls.TryGetValue(controlName, out ButtonControl named) ? named : null;
        }
    }
}
