// Stand-in for UnityEngine.EventSystems.PointerEventData: a mouse click or drag.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        /// <summary>The object being dragged, if any.</summary>
        public GameObject pointerDrag { get; set; }
    }
}
