// Part of the stand-in for the TextMeshPro package (TMPro): texts hold what the scripts set and are
// measured as a monospaced font (UnityEngine.TextMeasure): 0.5 * fontSize per character,
// 1.2 * fontSize per line, wrapped at the given width, rich-text tags not counted.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping { get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public Vector4 margin { get; set; }
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);

        public virtual float preferredWidth => GetPreferredValues(value, 0f, 0f).x;
        public virtual float preferredHeight => GetPreferredValues(value, rectTransform != null ? rectTransform.rect.width : 0f, 0f).y;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(value, width, height);

        /// The size the text needs, lines wrapped at `width` less the margins (0 or less: no wrap).
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var m = margin;
            float wrap = enableWordWrapping && width > 0f ? Mathf.Max(0.0001f, width - m.x - m.z) : 0f;
            var size = TextMeasure.Measure(text, fontSize, wrap, richText);
            return size == Vector2.zero ? size : new Vector2(size.x + m.x + m.z, size.y + m.y + m.w);
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// The world-space text: holds its text and sorting like the UI one.
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}
