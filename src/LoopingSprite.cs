using UnityEngine;

/// <summary>
/// Scrolls a sprite around forever along its own length, so a strip of art
/// longer than its tile still looks like a continuous current.
///
/// The renderer is drawn tiled, lengthInTiles copies of the sprite wide. At
/// play time it gets a material of its own built from
/// Resources/Shaders/ScrollingSprite, whose _ScrollOffset is advanced every
/// frame, rather than editing a shared material.
/// </summary>
[ExecuteAlways, RequireComponent(typeof(SpriteRenderer))]
public class LoopingSprite : MonoBehaviour
{
    /// <summary>How wide the strip is drawn, counted in copies of the sprite.</summary>
    [Tooltip("How wide the strip is drawn, counted in copies of the sprite.")]
    public float lengthInTiles = 4f;

    /// <summary>Pixels of the source art per second.</summary>
    [Tooltip("Pixels of the source art per second.")]
    public float speed = 16f;
    public bool scrollRight = true;

    SpriteRenderer sr;
    Material mat;
    float offset;

    void Start() { Apply(); }
    void OnValidate() { Apply(); }
    // The material is this strip's own, made at play time, so it goes with it.
    void OnDestroy() { if (mat != null) Destroy(mat); }

    /// <summary>
    /// Sizes the tiled strip and, while playing, sets up the scrolling
    /// material with the sprite's rect inside its texture.
    /// </summary>
    void Apply()
    {
        sr = GetComponent<SpriteRenderer>();
        if (sr == null || sr.sprite == null) return;

        // Floors the width so the strip never collapses to zero or flips to negative width.
        if (lengthInTiles < 0.1f) lengthInTiles = 0.1f;

        sr.drawMode = SpriteDrawMode.Tiled;
        sr.tileMode = SpriteTileMode.Continuous;
        sr.size = new Vector2(sr.sprite.bounds.size.x * lengthInTiles,
                              sr.sprite.bounds.size.y);

        Rect t = sr.sprite.textureRect;
        Texture tex = sr.sprite.texture;
        // Sprite rect as 0 to 1 fractions of its texture, e.g. a 32x16 sprite at x 64 in a 256x128
        // texture gives (0.25, 0, 0.125, 0.125).
        Vector4 rect = new Vector4(t.x / tex.width, t.y / tex.height,
                                   t.width / tex.width, t.height / tex.height);

        // In edit mode only the tiling is applied; the material is created only in play mode,
        // once, and reused on every later call.
        if (Application.isPlaying)
        {
            if (mat == null)
            {
                Shader sh = Resources.Load<Shader>("Shaders/ScrollingSprite");
                mat = new Material(sh);
                sr.material = mat;
            }
            mat.SetVector("_SpriteRect", rect);
        }
    }

    void Update()
    {
        if (!Application.isPlaying || mat == null || sr == null || sr.sprite == null) return;

        // Converts pixels per second to sprite-widths per second: 16 px/s on a 32 px sprite is 0.5
        // per second.
        float u = speed / sr.sprite.textureRect.width;
        // Scrolling right moves the sampling offset backwards.
        offset += (scrollRight ? -u : u) * Time.deltaTime;
        // Keeps the offset in 0 to 1 so it neither grows without bound nor loses float precision.
        offset -= Mathf.Floor(offset);
        mat.SetFloat("_ScrollOffset", offset);
    }
}
