// Stand-in for UnityEngine.EventSystems.EventSystem: the current UI selection.
using System;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private bool _selecting;

        /// <summary>The active event system; the host (a test) sets it.</summary>
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>
        /// Deselects the old object and selects the new one, sending OnDeselect and OnSelect to the
        /// active, enabled handlers on each, as the engine does. A selection made from inside a
        /// select handler is refused.
        /// </summary>
        internal void SetSelectedGameObject(GameObject selected, BaseEventData eventData)
        {
            if (_selecting)
                return;
            _selecting = true;
            try
            {
                if (ReferenceEquals(selected, currentSelectedGameObject))
                    return;
                GameObject previous = currentSelectedGameObject;
                if (previous != null)
                {
                    foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(previous))
                        handler.OnDeselect(eventData);
                }

                currentSelectedGameObject = selected;
                if (selected != null)
                {
                    foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
                        handler.OnSelect(eventData);
                }
            }
            finally
            {
                _selecting = false;
            }
        }

        private static T[] Handlers<T>(GameObject target)
        {
            if (!target.activeInHierarchy)
                return Array.Empty<T>();
            return Array.FindAll(
                target.GetComponentsOnSelf<T>(),
                handler => handler is not Behaviour behaviour || behaviour.isActiveAndEnabled);
        }
    }
}
