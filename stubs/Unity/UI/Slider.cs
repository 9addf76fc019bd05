// Stand-in for UnityEngine.UI.Slider: a Selectable holding a number.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                onValueChanged?.Invoke(value);
            }
        }
    }
}
