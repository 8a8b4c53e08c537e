// Part of the stand-in for the Unity engine: the asset types (Texture, Texture2D, RenderTexture,
// Sprite, AudioClip, Shader, Material). No pixels and no samples: they hold sizes,
// names and the values the scripts set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum ScaleMode { StretchToFill = 0 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        static Texture2D white, black;
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture => black ??= new Texture2D(4, 4) { name = "UnityBlack" };
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Only the size is kept; depth and format are ignored, whereas Unity uses both to choose
        /// the buffers it allocates.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; }
        /// <summary>
        /// Always returns true and allocates nothing, unlike Unity, where Create makes the GPU
        /// texture and can return false.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;   // in pixels from the rect's bottom-left, as Unity
        float m_PixelsPerUnit;

        Sprite() { }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        /// <summary>
        /// Always equals rect here, whereas Unity gives the sprite's area within its packed atlas
        /// texture.
        /// </summary>
        public Rect textureRect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Bounds bounds => new Bounds(
            new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            };
        }
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
        internal static AudioClip Make(string name, float length) => new AudioClip { name = name, length = length };
        public float length { get; private set; }
    }

    public sealed class Shader : Object
    {
        Shader() { }
        internal static Shader Make(string name) => new Shader { name = name };
        /// <summary>
        /// Always true here, whereas Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static Shader Find(string name) => Resources.FindShader(name);

        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = idNames.Count; ids[name] = id; idNames.Add(name); }
                return id;
            }
        }
        static string IdToName(int id) { lock (ids) return id >= 0 && id < idNames.Count ? idNames[id] : "#" + id; }

        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        public static void SetGlobalFloat(int nameID, float value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalColor(int nameID, Color value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => globals[IdToName(nameID)] = value;
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out object v) && v is Vector4 x ? x : Vector4.zero;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        /// <summary>
        /// Reads back -1 until a script sets it, whereas Unity's getter then gives the shader's own
        /// queue.
        /// </summary>
        public int renderQueue { get; set; } = -1;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var kv in mat.values) values[kv.Key] = kv.Value;
            renderQueue = mat.renderQueue;
        }
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
    }
}
