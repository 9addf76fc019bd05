// Stand-in for TMPro.TextMeshProUGUI: TextMeshPro text on a canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
