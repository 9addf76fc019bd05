// Stand-in for UnityEngine.RectTransform: the Transform of a UI element.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
