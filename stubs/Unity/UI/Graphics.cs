// Part of the stand-in for Unity's UI package (UnityEngine.UI.Graphic, Image, Text) and the legacy
// text types (UnityEngine.Font, TextAnchor, FontStyle). Nothing is drawn: graphics hold what the
// scripts set. Text is measured as a monospaced font (see TextMeasure).
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    /// The stand-in's text metrics, shared by Text and TextMeshPro: every character is
    /// 0.5 * fontSize wide, every line 1.2 * fontSize high; lines break at '\n' and wrap by words at
    /// `wrapWidth` (0 or less: no wrapping); rich-text tags take no room when `rich`.
    internal static class TextMeasure
    {
        static readonly Regex Tag = new Regex(@"<\/?[A-Za-z#][^<>]*>");

        public static Vector2 Measure(string text, float fontSize, float wrapWidth, bool rich, float lineScale = 1f)
        {
            if (string.IsNullOrEmpty(text) || fontSize <= 0f) return Vector2.zero;
            if (rich) text = Tag.Replace(text, "");
            text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            float cw = 0.5f * fontSize;
            int max = wrapWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(wrapWidth / cw + 1e-4f)) : int.MaxValue;
            int lines = 0, widest = 0;
            void Line(int n) { lines++; if (n > widest) widest = n; }
            foreach (var para in text.Split('\n'))
            {
                if (para.Length <= max) { Line(para.Length); continue; }
                int cur = 0;
                foreach (var word in para.Split(' '))
                {
                    string w = word;
                    int need = cur == 0 ? w.Length : cur + 1 + w.Length;
                    if (need <= max) { cur = need; continue; }
                    if (cur > 0) Line(cur);
                    while (w.Length > max) { Line(max); w = w.Substring(max); }
                    cur = w.Length;
                }
                Line(cur);
            }
            return new Vector2(widest * cw, lines * 1.2f * fontSize * lineScale);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        protected Color m_Color = Color.white;
        protected Material m_Material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float fill = 1f;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overridden != null ? overridden : sprite; set => overridden = value; }
        Sprite overridden;
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        /// The sprite's size in canvas units (100 per unit, Unity's reference pixels per unit).
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null) return;
            var r = rectTransform;
            r.anchorMax = r.anchorMin;
            r.sizeDelta = new Vector2(s.rect.width, s.rect.height) * (100f / s.pixelsPerUnit);
        }
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public float lineSpacing { get; set; } = 1f;
        public override Texture mainTexture => null;

        public virtual float preferredWidth => TextMeasure.Measure(value, fontSize, 0f, supportRichText, lineSpacing).x;
        public virtual float preferredHeight
        {
            get
            {
                float wrap = horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0f;
                return TextMeasure.Measure(value, fontSize, wrap, supportRichText, lineSpacing).y;
            }
        }
    }
}
