// Part of the stand-in for Unity's UI package (UnityEngine.UI.Graphic, Image, Text) and the legacy
// text types (UnityEngine.Font, TextAnchor). Nothing is drawn: graphics hold what the
// scripts set. Text is measured as a monospaced font (see TextMeasure).
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object { }

    // The stand-in's text metrics, shared by Text and TextMeshPro: every character is
    // 0.5 * fontSize wide, every line 1.2 * fontSize high; lines break at '\n' and wrap by words at
    // `wrapWidth` (0 or less: no wrapping); rich-text tags take no room when `rich`.
    internal static class TextMeasure
    {
        static readonly Regex Tag = new Regex(@"<\/?[A-Za-z#][^<>]*>");

        public static Vector2 Measure(string text, float fontSize, float wrapWidth, bool rich)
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
            return new Vector2(widest * cw, lines * 1.2f * fontSize);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple }
        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        // Wrapped at the rect's width.
        public float preferredHeight => TextMeasure.Measure(value, fontSize, rectTransform != null ? rectTransform.rect.width : 0f, true).y;
    }
}
