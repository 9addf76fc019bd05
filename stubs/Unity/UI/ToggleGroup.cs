// Stand-in for UnityEngine.UI.ToggleGroup: toggles of which at most one is on.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class ToggleGroup : MonoBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        internal void Register(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
                _toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle) => _toggles.Remove(toggle);

        /// <summary>Turns the group's other toggles off when one turns on.</summary>
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in _toggles.ToArray())
            {
                if (!ReferenceEquals(other, toggle))
                    other.isOn = false;
            }
        }
    }
}
