// Stand-in for UnityEngine.UI.Selectable: a focusable UI control (selection, navigation, interactable).
using System;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        private Navigation _navigation = new Navigation();

        /// <summary>The getter hands out a copy and the setter stores one, as with the engine's struct.</summary>
        public Navigation navigation
        {
            get => _navigation.Copy();
            set => _navigation = (value ?? throw new ArgumentNullException(nameof(value))).Copy();
        }

        public bool interactable { get; set; } = true;

        public bool IsInteractable() => interactable;

        /// <summary>Selects this control through the current event system.</summary>
        public void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Follows explicit navigation in the move's direction and selects the target when it is
        /// active and enabled. Other modes find nothing here: there is no layout to search.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = FindSelectable(eventData.moveDir);
            if (target != null && target.isActiveAndEnabled)
                (eventData.EventSystem ?? EventSystem.current)?.SetSelectedGameObject(target.gameObject, eventData);
        }

        private Selectable FindSelectable(MoveDirection direction)
        {
            if (_navigation.mode != Navigation.Mode.Explicit)
                return null;
            return direction switch
            {
                MoveDirection.Up => _navigation.selectOnUp,
                MoveDirection.Down => _navigation.selectOnDown,
                MoveDirection.Left => _navigation.selectOnLeft,
                MoveDirection.Right => _navigation.selectOnRight,
                _ => null,
            };
        }
    }
}
