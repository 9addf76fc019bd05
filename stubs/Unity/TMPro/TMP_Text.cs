// Stand-in for TMPro.TMP_Text: TextMeshPro text.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }
}
