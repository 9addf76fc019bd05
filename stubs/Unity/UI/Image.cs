// Stand-in for UnityEngine.UI.Image: a picture on a canvas.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
    }
}
