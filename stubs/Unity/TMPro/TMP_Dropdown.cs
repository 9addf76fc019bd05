// Stand-in for TMPro.TMP_Dropdown: a Selectable that opens a list of options.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>The text showing the chosen option; kept in step with value.</summary>
        public TMP_Text captionText { get; set; }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>
        /// Setting a new index (clamped to the options) shows its option in the caption and raises
        /// onValueChanged. With no options there is nothing to choose.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                if (options is null || options.Count == 0)
                    return;
                int index = Math.Clamp(value, 0, options.Count - 1);
                if (_value == index)
                    return;
                _value = index;
                if (captionText != null)
                    captionText.text = options[index]?.text ?? string.Empty;
                onValueChanged?.Invoke(index);
            }
        }

        /// <summary>Submit opens the list.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Show()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Hide()
        {
        }
    }
}
