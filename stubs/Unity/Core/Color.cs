// Part of the stand-in for the Unity engine: Color, Color32, ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(a, b, t); }
        public static Color LerpUnclamped(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        /// <summary>
        /// Exact per-component comparison, as in Unity's Equals; Unity's == and != operators, which
        /// compare within a small tolerance, are not defined on this struct.
        /// </summary>
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public override int GetHashCode() => r | (g << 8) | (b << 16) | (a << 24);
        public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }

    public static class ColorUtility
    {
        static readonly (string, Color32)[] named =
        {
            ("red", new Color32(255, 0, 0, 255)), ("cyan", new Color32(0, 255, 255, 255)), ("blue", new Color32(0, 0, 255, 255)),
            ("darkblue", new Color32(0, 0, 160, 255)), ("lightblue", new Color32(173, 216, 230, 255)), ("purple", new Color32(128, 0, 128, 255)),
            ("yellow", new Color32(255, 255, 0, 255)), ("lime", new Color32(0, 255, 0, 255)), ("fuchsia", new Color32(255, 0, 255, 255)),
            ("white", new Color32(255, 255, 255, 255)), ("silver", new Color32(192, 192, 192, 255)), ("grey", new Color32(128, 128, 128, 255)),
            ("gray", new Color32(128, 128, 128, 255)), ("black", new Color32(0, 0, 0, 255)), ("orange", new Color32(255, 165, 0, 255)),
            ("brown", new Color32(165, 42, 42, 255)), ("maroon", new Color32(128, 0, 0, 255)), ("green", new Color32(0, 128, 0, 255)),
            ("olive", new Color32(128, 128, 0, 255)), ("navy", new Color32(0, 0, 128, 255)), ("teal", new Color32(0, 128, 128, 255)),
            ("aqua", new Color32(0, 255, 255, 255)), ("magenta", new Color32(255, 0, 255, 255)),
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                foreach (var (n, c) in named) if (string.Equals(n, htmlString, StringComparison.OrdinalIgnoreCase)) { color = c; return true; }
                return false;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = "";
                foreach (char ch in hex) expanded += new string(ch, 2);
                hex = expanded;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
