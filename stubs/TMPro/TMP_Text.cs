// Stand-in for TextMeshPro's TMP_Text and TextMeshProUGUI: the text is kept; nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; }

        /// <summary>No font is measured, so the preferred size is zero.</summary>
        public Vector2 GetPreferredValues() => Vector2.zero;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
