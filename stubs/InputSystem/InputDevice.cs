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

        /// <summary>
        /// Whether a binding path such as "&lt;Keyboard&gt;/f11" names this control: the layout and the
        /// control name are compared without regard to case, as the Input System does.
        /// </summary>
        internal bool Matches(string path, ButtonControl control)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string prefix = "<" + layout + ">/";
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string controlName = path.Substring(prefix.Length);
            return _controls.TryGetValue(controlName, out ButtonControl named) && ReferenceEquals(named, control);
        }
    }
}
