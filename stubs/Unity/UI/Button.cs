// Stand-in for UnityEngine.UI.Button: a Selectable that raises onClick on submit or left click.
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                Press();
        }

        private void Press()
        {
            if (isActiveAndEnabled && IsInteractable())
                onClick?.Invoke();
        }
    }
}
