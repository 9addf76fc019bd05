// Stand-in for UnityEngine.UI.Text: legacy UI text.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }
}
