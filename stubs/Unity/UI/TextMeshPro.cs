// Part of the stand-in for the TextMeshPro package (TMPro): texts hold what the scripts set and are
// measured as a monospaced font (UnityEngine.TextMeasure): 0.5 * fontSize per character,
// 1.2 * fontSize per line, wrapped at the given width, rich-text tags not counted.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }

        public float preferredHeight => GetPreferredValues(value, rectTransform != null ? rectTransform.rect.width : 0f, 0f).y;

        // The size the text needs, lines wrapped at `width` less the margins (0 or less: no wrap).
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var m = margin;
            float wrap = width > 0f ? Mathf.Max(0.0001f, width - m.x - m.z) : 0f;
            var size = TextMeasure.Measure(text, fontSize, wrap, richText);
            return size == Vector2.zero ? size : new Vector2(size.x + m.x + m.z, size.y + m.y + m.w);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
