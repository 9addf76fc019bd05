// Stand-in for UnityEngine.EventSystems.AxisEventData: a navigation move (arrow key or stick).
namespace UnityEngine.EventSystems
{
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }
}
