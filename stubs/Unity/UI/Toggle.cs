// Stand-in for UnityEngine.UI.Toggle: an on/off Selectable, optionally in a ToggleGroup.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;
        private ToggleGroup _group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a new value raises onValueChanged; turning on switches the group's others off.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                if (value)
                    _group?.NotifyToggleOn(this);
                onValueChanged?.Invoke(value);
            }
        }

        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group?.Unregister(this);
                _group = value;
                _group?.Register(this);
                if (_isOn)
                    _group?.NotifyToggleOn(this);
            }
        }
    }
}
