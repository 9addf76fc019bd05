// Stand-in for UnityEngine.EventSystems.BaseEventData: an event sent through the event system.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            EventSystem = eventSystem;
        }

        internal EventSystem EventSystem { get; }

        public bool used { get; private set; }

        /// <summary>Marks the event handled.</summary>
        public void Use() => used = true;
    }
}
