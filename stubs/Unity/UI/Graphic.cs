// Stand-in for UnityEngine.UI.Graphic: the base of everything drawn on a canvas (images, text).
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
    }
}
