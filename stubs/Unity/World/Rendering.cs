// Part of the stand-in for the Unity engine: renderers, sprite renderer, sorting groups, camera, Gizmos
// and GUI; also the URP package's 2D lights (UnityEngine.Rendering.Universal) and the 2D Sprite package's
// SpriteAtlas (UnityEngine.U2D). Nothing is drawn; the objects hold what the scripts set so a host can read it.
namespace UnityEngine
{
    /// <summary>
    /// Keeps the rendering state that scripts set, such as sprites, colours, sort orders, camera
    /// settings and 2D light values, so a host can read it. It also works out renderer bounds from
    /// the transform and the sprite, without drawing anything.
    /// </summary>
    public enum SpriteDrawMode { Simple, Tiled }
    public enum SpriteTileMode { Continuous }
    public enum CameraClearFlags { Skybox, SolidColor }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get; set; }
        public Material material { set => sharedMaterial = value; }
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
        // World bounds: local bounds moved by the position and scaled by the lossy scale (no rotation).
        public Bounds bounds
        {
            get
            {
                Bounds l = localBounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(l.center, s), Vector3.Scale(l.size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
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
                    // Sliced/tiled: size around the sprite's pivot.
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
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public float aspect { get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => _aspect = value; }
        /// <summary>
        /// Renders nothing in this stub; in Unity this call draws the camera's view, into
        /// targetTexture when one is set.
        /// </summary>
        public void Render() { }
    }

    // Draw nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>
    /// These calls draw nothing in this stub, unlike Unity, where they draw while OnGUI runs.
    /// </summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void Label(Rect position, string text) { }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object { }
}

namespace UnityEngine.Rendering.Universal
{
    // Nothing is lit.
    public sealed class Light2D : MonoBehaviour
    {
        public enum LightType { Point, Global }
        public LightType lightType { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
