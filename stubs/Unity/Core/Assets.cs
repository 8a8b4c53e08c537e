// Part of the stand-in for the Unity engine: the asset types (Texture, Texture2D, RenderTexture,
// Sprite, AudioClip, Shader, Material, TextAsset). No pixels and no samples: they hold sizes,
// names and the values the scripts set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, R8 = 16, RFloat = 14, RHalf = 15 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; }
        public bool alphaIsTransparency { get; set; }
        public bool isReadable => true;
        public int mipmapCount => 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        static Texture2D white, black, gray;
        public static Texture2D whiteTexture => white ??= Filled("UnityWhite", Color.white);
        public static Texture2D blackTexture => black ??= Filled("UnityBlack", Color.black);
        public static Texture2D grayTexture => gray ??= Filled("UnityGrey", Color.gray);
        static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4) { name = name };
            t.SetPixels(new[] { c });
            return t;
        }

        Color[] Pixels() => pixels ??= new Color[Math.Max(0, m_Width * m_Height)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels()[y * m_Width + x] = color; }
        public Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < m_Width && y < m_Height ? Pixels()[y * m_Width + x] : Color.clear;
        public void SetPixels(Color[] colors)
        {
            var p = Pixels();
            if (colors.Length == 1) { for (int i = 0; i < p.Length; i++) p[i] = colors[0]; return; }
            Array.Copy(colors, p, Math.Min(colors.Length, p.Length));
        }
        public Color[] GetPixels() => (Color[])Pixels().Clone();
        public void SetPixels32(Color32[] colors) { var c = new Color[colors.Length]; for (int i = 0; i < c.Length; i++) c[i] = colors[i]; SetPixels(c); }
        public Color32[] GetPixels32() { var p = Pixels(); var c = new Color32[p.Length]; for (int i = 0; i < c.Length; i++) c[i] = p[i]; return c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int width, int height) { m_Width = width; m_Height = height; pixels = null; return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
    }

    public class RenderTexture : Texture
    {
        bool created;
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() => created;
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;   // in pixels from the rect's bottom-left, as Unity
        float m_PixelsPerUnit;
        Vector4 m_Border;

        Sprite() { }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        public bool packed => false;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                var center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_Border = border,
            };
        }
    }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        float m_Length;
        int m_Frequency = 44100, m_Channels = 1;
        AudioClip() { }
        internal static AudioClip Make(string name, float length) => new AudioClip { name = name, m_Length = length };
        public float length => m_Length;
        public int samples => (int)(m_Length * m_Frequency);
        public int frequency => m_Frequency;
        public int channels => m_Channels;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public bool GetData(float[] data, int offsetSamples) => true;
        public bool SetData(float[] data, int offsetSamples) => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Frequency = frequency, m_Channels = channels, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class Shader : Object
    {
        Shader() { }
        internal static Shader Make(string name) => new Shader { name = name };
        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;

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
        internal static string IdToName(int id) { lock (ids) return id >= 0 && id < idNames.Count ? idNames[id] : "#" + id; }

        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        internal static void ClearGlobals() => globals.Clear();
        static T Get<T>(string name, T fallback) => globals.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalInt(string name, int value) => globals[name] = (float)value;
        public static void SetGlobalInt(int nameID, int value) => globals[IdToName(nameID)] = (float)value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static void SetGlobalColor(int nameID, Color value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => globals[IdToName(nameID)] = value;
        public static void SetGlobalMatrix(string name, object value) { }
        public static float GetGlobalFloat(string name) => Get(name, 0f);
        public static float GetGlobalFloat(int nameID) => GetGlobalFloat(IdToName(nameID));
        public static int GetGlobalInt(string name) => (int)Get(name, 0f);
        public static int GetGlobalInt(int nameID) => GetGlobalInt(IdToName(nameID));
        public static Color GetGlobalColor(string name) => globals.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : default;
        public static Color GetGlobalColor(int nameID) => GetGlobalColor(IdToName(nameID));
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public static Vector4 GetGlobalVector(int nameID) => GetGlobalVector(IdToName(nameID));
        public static Texture GetGlobalTexture(string name) => Get<Texture>(name, null);
        public static Texture GetGlobalTexture(int nameID) => GetGlobalTexture(IdToName(nameID));
        static readonly HashSet<string> keywords = new HashSet<string>();
        public static void EnableKeyword(string keyword) => keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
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
            foreach (var k in mat.keywords) keywords.Add(k);
            renderQueue = mat.renderQueue;
        }
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };

        static string N(int id) => Shader.IdToName(id);
        T Get<T>(string name, T fallback) => values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public string[] shaderKeywords { get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; } set { keywords.Clear(); foreach (var k in value ?? new string[0]) keywords.Add(k); } }
        public int passCount => 1;

        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public bool HasFloat(string name) => values.ContainsKey(name);
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(N(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(N(nameID));
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(N(nameID), value);
        public int GetInt(string name) => (int)Get(name, 0f);
        public int GetInt(int nameID) => GetInt(N(nameID));
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public int GetInteger(string name) => GetInt(name);
        public int GetInteger(int nameID) => GetInt(nameID);
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(N(nameID), value);
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : Color.white : Color.white;
        public Color GetColor(int nameID) => GetColor(N(nameID));
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(N(nameID), value);
        public Vector4 GetVector(string name) => values.TryGetValue(name, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public Vector4 GetVector(int nameID) => GetVector(N(nameID));
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(N(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(N(nameID));
        public void SetTextureOffset(string name, Vector2 value) => values[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => values[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public bool SetPass(int pass) => true;
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }
        public string text => m_Text;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);
        public long dataSize => bytes.LongLength;
        public override string ToString() => m_Text;
    }
}
