// Part of the stand-in for the Unity engine: renderers, sprite renderer, sorting layers/groups, camera,
// Gizmos and GUI. Nothing is drawn; the objects hold what the scripts set so a host or a test can read it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteSortPoint { Center = 0, Pivot = 1 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        public int id { get; private set; }
        public string name => IDToName(id);
        public int value => id;
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (names) { int i = names.IndexOf(name); if (i < 0) { names.Add(name); i = names.Count - 1; } return i; }
        }
        public static string IDToName(int id) { lock (names) return id >= 0 && id < names.Count ? names[id] : null; }
        public static int GetLayerValueFromID(int id) => id;
        public static int GetLayerValueFromName(string name) => NameToID(name);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
        public void SetFloat(string name, float v) => values[name] = v;
        public void SetColor(string name, Color v) => values[name] = v;
        public void SetVector(string name, Vector4 v) => values[name] = v;
        public void SetTexture(string name, Texture v) => values[name] = v;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public Vector4 GetVector(string name) => values.TryGetValue(name, out var v) && v is Vector4 c ? c : default;
        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
        internal void CopyFrom(MaterialPropertyBlock o) { values.Clear(); foreach (var kv in o.values) values[kv.Key] = kv.Value; }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        Material[] mats = new Material[1];
        bool[] instanced = new bool[1];
        MaterialPropertyBlock block;
        public Renderer() { Live<Renderer>.Add(this); }
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isVisible => _enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) { mats = new Material[1]; instanced = new bool[1]; } mats[0] = value; instanced[0] = false; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])(value ?? new Material[0]).Clone(); instanced = new bool[mats.Length]; } }
        // Like Unity, reading material makes (once) a copy of the shared material owned by this renderer.
        public Material material { get => Instance(0); set => sharedMaterial = value; }
        public Material[] materials
        {
            get { var r = new Material[mats.Length]; for (int i = 0; i < r.Length; i++) r[i] = Instance(i); return r; }
            set => sharedMaterials = value;
        }
        Material Instance(int i)
        {
            if (i >= mats.Length) return null;
            if (!instanced[i] && mats[i] != null) { mats[i] = new Material(mats[i]); instanced[i] = true; }
            return mats[i];
        }
        public bool HasPropertyBlock() => block != null && !block.isEmpty;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { if (block != null) dest.CopyFrom(block); else dest.Clear(); }
        public void SetPropertyBlock(MaterialPropertyBlock props)
        {
            if (props == null) { block = null; return; }
            block ??= new MaterialPropertyBlock(); block.CopyFrom(props);
        }
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
        // World bounds: local bounds moved by the position and scaled by the lossy scale (no rotation).
        public Bounds bounds
        {
            get
            {
                Bounds l = localBounds;
                Vector3 s = transform.lossyScale;
                Vector3 c = transform.position + Vector3.Scale(l.center, s);
                Vector3 size = Vector3.Scale(l.size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(c, size);
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Vector2? _size;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; } = 0.5f;
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        public Vector2 size
        {
            get => _size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero);
            set => _size = value;
        }
        public override Bounds localBounds
        {
            get
            {
                if (sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 c = b.center, sz = b.size;
                if (drawMode != SpriteDrawMode.Simple)
                {
                    Rect r = sprite.rect;
                    Vector2 np = r.width > 0 && r.height > 0 ? new Vector2(sprite.pivot.x / r.width, sprite.pivot.y / r.height) : new Vector2(0.5f, 0.5f);
                    Vector2 s = size;
                    sz = new Vector3(s.x, s.y, sz.z);
                    c = new Vector3((0.5f - np.x) * s.x, (0.5f - np.y) * s.y, c.z);
                }
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                return new Bounds(c, sz);
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        float? _aspect;
        public Camera() { Live<Camera>.Add(this); }
        // The enabled camera, on an active object, whose GameObject is tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var c in Live<Camera>.Items())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        public static Camera current => null;
        public static Camera[] allCameras => Live<Camera>.Items().FindAll(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => _aspect = value; }
        public void ResetAspect() => _aspect = null;
        public int renderCount { get; private set; }   // stand-in only: how many times Render() was called
        public void Render() => renderCount++;
        // Plain orthographic mapping: the camera's position is the screen's centre, orthographicSize half its height.
        float UnitsPerPixel => 2f * orthographicSize / Mathf.Max(1, pixelHeight);
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position; float u = UnitsPerPixel;
            return new Vector3(c.x + (p.x - pixelWidth * 0.5f) * u, c.y + (p.y - pixelHeight * 0.5f) * u, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position; float u = UnitsPerPixel;
            return new Vector3((w.x - c.x) / u + pixelWidth * 0.5f, (w.y - c.y) / u + pixelHeight * 0.5f, w.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z));
        public Vector3 WorldToViewportPoint(Vector3 w) { var s = WorldToScreenPoint(w); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
    }

    // Draw nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public bool sortAtRoot { get; set; }
    }
}

namespace UnityEngine.U2D
{
    // Part of the stand-in for Unity's 2D sprite package.
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> sprites = new List<Sprite>();
        public int spriteCount => sprites.Count;
        public Sprite GetSprite(string name) => sprites.Find(s => s != null && s.name == name);
        public int GetSprites(Sprite[] result) { int n = System.Math.Min(result.Length, sprites.Count); for (int i = 0; i < n; i++) result[i] = sprites[i]; return n; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    // Part of the stand-in for URP (Universal Render Pipeline) 2D lights; nothing is lit.
    public sealed class Light2D : MonoBehaviour
    {
        public enum LightType { Parametric = 0, Freeform = 1, Sprite = 2, Point = 3, Global = 4 }
        public LightType lightType { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float pointLightOuterRadius { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightInnerAngle { get; set; } = 360f;
        public float pointLightOuterAngle { get; set; } = 360f;
        public float falloffIntensity { get; set; } = 0.5f;
        public float shapeLightFalloffSize { get; set; } = 0.5f;
        public bool shadowsEnabled { get; set; }
        public float shadowIntensity { get; set; } = 0.75f;
        public float shadowVolumeIntensity { get; set; } = 0.75f;
        public bool volumetricEnabled { get; set; }
        public float volumeIntensity { get; set; }
        public int blendStyleIndex { get; set; }
        public int lightOrder { get; set; }
        public Sprite lightCookieSprite { get; set; }
    }

    public class ShadowCaster2D : MonoBehaviour
    {
        public bool useRendererSilhouette { get; set; } = true;
        public bool selfShadows { get; set; }
        public bool castsShadows { get; set; } = true;
    }

    public class PixelPerfectCamera : MonoBehaviour
    {
        public int assetsPPU { get; set; } = 100;
        public int refResolutionX { get; set; } = 320;
        public int refResolutionY { get; set; } = 180;
        public bool pixelSnapping { get; set; }
        public int pixelRatio => 1;
    }
}
