// Stand-in for TMPro.TMP_InputField: an editable text field.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = string.Empty;

        /// <summary>The hint shown while the field is empty.</summary>
        public Graphic placeholder { get; set; }
    }
}
