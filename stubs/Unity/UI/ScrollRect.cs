// Stand-in for UnityEngine.UI.ScrollRect: a scrolling view.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        /// <summary>0 is the bottom, 1 the top.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
