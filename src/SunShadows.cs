/*
 * Each frame this component works out where a sun sits from the game clock and publishes that
 * direction, the tint and the daylight strength as global shader values. It also renders mask
 * textures of the caster layers with a hidden orthographic camera and positions sprite quads for
 * the shadow shaders to draw. OnEnable first records whether any painted-silhouette art exists,
 * swaps solid-layer renderers to a flat fill material, then runs Apply; LateUpdate runs Apply
 * again every frame. Mask removes the solid and art layers from the main camera and remembers
 * which ones, so OnDisable can restore them along with the solid materials before destroying
 * everything it created.
 */
using System.Collections.Generic;
using UnityEngine;

// One tilted shadow per sun, cast by the live world.
//
// A hidden camera renders the caster layers around the main camera into two
// masks (wall tier and above tier); three screen-sized quads then draw the
// shadow on the ground, on walls and above.
public class SunShadows : MonoBehaviour
{
    /// <summary>
    /// Objects on this layer form the wall-tier mask only while no renderer sits on either art
    /// layer.
    /// </summary>
    public const string LayerName = "ShadowCaster";
    public const string SolidLayerName = "ShadowSolid";
    public const string ArtLayerName = "ShadowArt";
    public const string ArtAboveLayerName = "ShadowArtAbove";

    [Header("Look")]
    public Color tint = new Color(0.16f, 0.14f, 0.26f, 0.5f);
    /// <summary>
    /// The sun's horizontal offset runs from -maxLean to +maxLean across the day; the largest of
    /// these three values also widens the mask area in Mask.
    /// </summary>
    public float maxLean = 1.4f;
    /// <summary>
    /// Vertical shadow offset is noonDrop at the top of the arc and duskDrop at either end, blended
    /// by the sine of the day fraction.
    /// </summary>
    public float noonDrop = 0.35f;
    public float duskDrop = 1.3f;
    public bool shadowsOnWalls;
    public bool shadowsOnAbove;

    [Header("Cost")]
    public int maskDivider = 2;
    public bool solidCasts = true;
    public bool shadowCharacters = true;
    /// <summary>
    /// Sorting orders are re-applied to the quads on every Apply, so changes in the inspector take
    /// effect live.
    /// </summary>
    public int groundOrder = 1;
    public int wallOrder = 2;
    public int aboveOrder = 8;

    [Header("Debug")]
    public bool showMask;
    public bool showAboveMask;

    Camera main;
    Camera masker;
    bool hasArt;
    RenderTexture maskWall;
    RenderTexture maskAbove;
    SpriteRenderer quad;
    SpriteRenderer wallQuad;
    SpriteRenderer aboveQuad;
    /// <summary>
    /// Snapped centre and half height of the last mask render; Mask compares against these to skip
    /// re-rendering a view that has not moved.
    /// </summary>
    Vector2 shot;
    float shotSize;
    bool shotTaken;

    /// <summary>
    /// Parallel arrays: solidWas[i] holds the material solids[i] had before the flat fill was put
    /// on it.
    /// </summary>
    Renderer[] solids = new Renderer[0];
    Material[] solidWas = new Material[0];
    /// <summary>
    /// Layer indices removed from the main camera's culling mask, or -1 when none; OnDisable adds
    /// them back.
    /// </summary>
    int hiddenFrom = -1;
    int hiddenArt = -1;
    int hiddenArtAbove = -1;

    /// <summary>
    /// Shared by every instance, created on first need and left alive by Free.
    /// </summary>
    static Material solidFill;
    static Material ground;
    static Material wall;
    static Material above;

    static readonly int SunId = Shader.PropertyToID("_SunShadow");
    static readonly int TintId = Shader.PropertyToID("_SunShadowTint");
    static readonly int MaskId = Shader.PropertyToID("_ShadowMask");
    static readonly int MaskAboveId = Shader.PropertyToID("_ShadowMaskAbove");
    static readonly int RectId = Shader.PropertyToID("_ShadowMaskRect");
    static readonly int StepId = Shader.PropertyToID("_SunShadowStep");
    static readonly int CastId = Shader.PropertyToID("_SunShadowSolidCast");

    void OnEnable()
    {
        // Art must run before Apply because Mask reads hasArt to choose which layers feed the wall
        // mask.
        Art();
        Solid();
        Apply();
    }

    // Is anything standing on one of the painted-silhouette layers?
    void Art()
    {
        hasArt = false;
        int art = LayerMask.NameToLayer(ArtLayerName);
        int artAbove = LayerMask.NameToLayer(ArtAboveLayerName);
        // NameToLayer gives -1 for a missing layer, and no object's layer equals -1, so one
        // missing layer simply never matches.
        if (art < 0 && artAbove < 0) return;

        foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
        {
            if (r.gameObject.layer == art || r.gameObject.layer == artAbove)
            {
                hasArt = true;
                return;
            }
        }
    }

    // Solids are drawn with a flat fill while the component is on; their own
    // materials are kept to be put back.
    void Solid()
    {
        int layer = LayerMask.NameToLayer(SolidLayerName);
        // With no solid layer or no fill shader nothing is swapped, and OnDisable has nothing to
        // restore.
        if (layer < 0) return;

        Shader shader = Shader.Find("OBVORIO/SunShadowSolid");
        if (shader == null) return;

        if (solidFill == null)
        {
            solidFill = new Material(shader);
            solidFill.name = "Sun shadow solid";
        }

        var found = new List<Renderer>();
        foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
        {
            if (r.gameObject.layer == layer)
                found.Add(r);
        }

        // A snapshot: renderers that join the solid layer later keep their own material until the
        // next OnEnable.
        solids = found.ToArray();
        solidWas = new Material[solids.Length];
        for (int i = 0; i < solids.Length; i++)
        {
            // The original is saved before it is replaced so OnDisable can put it back by index.
            solidWas[i] = solids[i].sharedMaterial;
            solids[i].sharedMaterial = solidFill;
        }
    }

    void OnDisable()
    {
        // A zero sun vector means zero daylight strength and no character shadows.
        Shader.SetGlobalVector(SunId, Vector4.zero);
        Shader.SetGlobalTexture(MaskId, Texture2D.blackTexture);
        Shader.SetGlobalTexture(MaskAboveId, Texture2D.blackTexture);

        for (int i = 0; i < solids.Length; i++)
        {
            // A renderer destroyed since OnEnable compares equal to null and is skipped.
            if (solids[i] != null)
                solids[i].sharedMaterial = solidWas[i];
        }
        solids = new Renderer[0];
        solidWas = new Material[0];

        if (main != null && hiddenFrom >= 0)
            main.cullingMask |= 1 << hiddenFrom;
        if (main != null && hiddenArt >= 0)
            main.cullingMask |= 1 << hiddenArt;
        if (main != null && hiddenArtAbove >= 0)
            main.cullingMask |= 1 << hiddenArtAbove;
        hiddenFrom = -1;
        hiddenArt = -1;
        hiddenArtAbove = -1;

        // Destroys the mask camera, the quads and their sprites, and the mask textures.
        Free();
    }

    void LateUpdate()
    {
        Apply();
    }

    void Apply()
    {
        // Camera.main is looked up only while no camera is cached.
        if (main == null) main = Camera.main;
        if (main == null)
        {
            Shader.SetGlobalVector(SunId, Vector4.zero);
            return;
        }

        // The sun crosses from one side to the other over the hour; the last
        // three minutes already belong to the next crossing.
        float seconds = GameClock.SecondsIntoHour;
        // Seconds at or past NightEndsAt are pulled back a whole hour, so they come out negative
        // and the day fraction clamps to 0 at the start of the crossing.
        if (seconds >= GameClock.NightEndsAt) seconds -= GameClock.HourSeconds;
        float day = Mathf.Clamp01(seconds / GameClock.SunsetEndsAt);
        // Worked example with the defaults at day 0.25: arc is sin(π/4) ≈ 0.707, lean is -1.4 +
        // 2.8 × 0.25 = -0.7 so sun.x is 0.7, and drop is 1.3 - 0.95 × 0.707 ≈ 0.63.
        float arc = Mathf.Sin(day * Mathf.PI);
        float lean = Mathf.Lerp(-maxLean, maxLean, day);
        float drop = Mathf.Lerp(duskDrop, noonDrop, arc);
        Vector2 sun = new Vector2(-lean, drop);
        float daylight = GameClock.Daylight;

        Shader.SetGlobalColor(TintId, tint);
        Shader.SetGlobalFloat(CastId, solidCasts ? 1f : 0f);

        // Mask runs even when Globals.alive is false, so layers are still hidden and the mask
        // rendered; only the published strength and the quads switch off.
        bool live = Mask();
        if (!Globals.alive) live = false;

        // Packed as x, y for the shadow offset, z for daylight strength, and w as a 0/1 flag for
        // character shadows.
        Shader.SetGlobalVector(SunId, new Vector4(sun.x, sun.y, live ? daylight : 0f, live && shadowCharacters ? 1f : 0f));

        Ground(live);
        WallShadow(live);
        AboveShadow(live);
    }

    bool Mask()
    {
        int casterLayer = LayerMask.NameToLayer(LayerName);
        if (casterLayer < 0 && !hasArt)
        {
            // Apply calls this every frame, so the warning repeats for as long as neither the
            // layer nor any art exists.
            Debug.LogWarning("[Shadows] no layer called ShadowCaster - make one in Project Settings > Tags and Layers, then put Wall and Above on it. Or paint a silhouette with Tools > Helper > Export Shadow Mask and put it on ShadowArt / ShadowArtAbove instead.", this);
            return false;
        }

        // Snap the mask to whole mask pixels so it does not shimmer as the camera moves.
        float unitsPerPixel = main.orthographicSize * 2f / main.pixelHeight * Mathf.Max(1, maskDivider);
        int pixelsPerUnit = Mathf.Max(1, Mathf.RoundToInt(1f / unitsPerPixel));
        float step = 1f / pixelsPerUnit;

        // The capture reaches past the view by the largest shadow offset plus two units; with the
        // defaults that is 1.4 + 2 = 3.4, so half height 5 becomes 8.4.
        float margin = Mathf.Max(Mathf.Abs(maxLean), Mathf.Max(Mathf.Abs(noonDrop), Mathf.Abs(duskDrop))) + 2f;
        float halfHeight = main.orthographicSize + margin;
        float halfWidth = halfHeight * main.aspect;
        Vector2 centre = new Vector2(
            Mathf.Round(main.transform.position.x / step) * step,
            Mathf.Round(main.transform.position.y / step) * step);
        // Half sizes are recomputed from the whole pixel counts so the texture covers an exact
        // number of steps: 8.4 × 2 × 54 = 907.2 rounds to 907, giving half height 907 / 108 ≈
        // 8.398.
        int width = Mathf.Max(1, Mathf.RoundToInt(halfWidth * 2f / step));
        int height = Mathf.Max(1, Mathf.RoundToInt(halfHeight * 2f / step));
        halfWidth = width * step * 0.5f;
        halfHeight = height * step * 0.5f;

        // A size change frees both masks; recreating them clears shotTaken, which forces a fresh
        // render.
        if (maskWall != null && (maskWall.width != width || maskWall.height != height))
            FreeMask();
        if (maskWall == null)
        {
            maskWall = MakeMask(width, height, "Shadow mask wall");
            maskAbove = MakeMask(width, height, "Shadow mask above");
            shotTaken = false;
        }

        if (masker == null)
        {
            GameObject go = new GameObject("Shadow mask camera");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.DontSave;
            masker = go.AddComponent<Camera>();
            masker.orthographic = true;
            masker.clearFlags = CameraClearFlags.SolidColor;
            masker.backgroundColor = new Color(0f, 0f, 0f, 0f);
            masker.allowHDR = false;
            masker.allowMSAA = false;
            // Kept disabled so it renders only on the explicit Render calls below, never on its
            // own each frame.
            masker.enabled = false;
            shotTaken = false;
        }

        int solidLayer = LayerMask.NameToLayer(SolidLayerName);
        int artLayer = LayerMask.NameToLayer(ArtLayerName);
        int artAboveLayer = LayerMask.NameToLayer(ArtAboveLayerName);
        // When art exists it replaces both the caster layer and the solid layer in the wall mask;
        // the early return above guarantees casterLayer is valid whenever it is shifted here.
        int wallMask = hasArt ? 0 : 1 << casterLayer;
        int aboveMask = 0;

        if (solidLayer >= 0)
        {
            if (!hasArt) wallMask |= 1 << solidLayer;
            // Solid and art layers are drawn only into the masks, never by the main camera; the
            // hidden index is stored for OnDisable.
            main.cullingMask &= ~(1 << solidLayer);
            hiddenFrom = solidLayer;
        }
        if (artLayer >= 0)
        {
            wallMask |= 1 << artLayer;
            main.cullingMask &= ~(1 << artLayer);
            hiddenArt = artLayer;
        }
        if (artAboveLayer >= 0)
        {
            aboveMask |= 1 << artAboveLayer;
            main.cullingMask &= ~(1 << artAboveLayer);
            hiddenArtAbove = artAboveLayer;
        }

        // The mask camera frames exactly the snapped rectangle at the main camera's depth and
        // rotation.
        masker.orthographicSize = halfHeight;
        masker.aspect = halfWidth / halfHeight;
        masker.nearClipPlane = main.nearClipPlane;
        masker.farClipPlane = main.farClipPlane;
        masker.transform.rotation = main.transform.rotation;
        masker.transform.position = new Vector3(centre.x, centre.y, main.transform.position.z);

        // Only re-render when the snapped view has moved or changed size.
        if (!shotTaken || shot != centre || !Mathf.Approximately(shotSize, halfHeight))
        {
            masker.cullingMask = wallMask;
            masker.targetTexture = maskWall;
            masker.Render();
            masker.cullingMask = aboveMask;
            masker.targetTexture = maskAbove;
            masker.Render();
            masker.targetTexture = null;
            shot = centre;
            shotSize = halfHeight;
            shotTaken = true;
        }

        Shader.SetGlobalTexture(MaskId, maskWall);
        Shader.SetGlobalTexture(MaskAboveId, maskAbove);
        // The mask rectangle is sent as its centre plus the reciprocal of its full width and
        // height.
        Shader.SetGlobalVector(RectId, new Vector4(centre.x, centre.y, 1f / (halfWidth * 2f), 1f / (halfHeight * 2f)));
        Shader.SetGlobalFloat(StepId, step);
        return true;
    }

    static RenderTexture MakeMask(int width, int height, string name)
    {
        RenderTexture rt = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
        // Point filtering keeps mask pixels hard-edged, and clamping stops edge pixels from
        // repeating across the opposite side.
        rt.filterMode = FilterMode.Point;
        rt.wrapMode = TextureWrapMode.Clamp;
        rt.name = name;
        rt.Create();
        return rt;
    }

    void Ground(bool live)
    {
        if (!live)
        {
            // The quad is only disabled, not destroyed, so it is reused when shadows come back.
            if (quad != null) quad.enabled = false;
            return;
        }

        if (quad == null)
        {
            GameObject go = new GameObject("Shadow ground");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.DontSave;
            quad = go.AddComponent<SpriteRenderer>();
            Texture2D white = Texture2D.whiteTexture;
            // Pixels-per-unit equal to the texture width makes the sprite one world unit square,
            // so localScale below is its size in world units.
            quad.sprite = Sprite.Create(white, new Rect(0f, 0f, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
            quad.sharedMaterial = GroundMaterial();
        }

        quad.sortingOrder = groundOrder;
        quad.enabled = true;
        // Covers the view plus one unit on each side, centred on the camera at z 0; unlike the
        // mask it is not snapped to steps.
        float halfHeight = main.orthographicSize + 1f;
        float halfWidth = halfHeight * main.aspect;
        quad.transform.position = new Vector3(main.transform.position.x, main.transform.position.y, 0f);
        quad.transform.localScale = new Vector3(halfWidth * 2f, halfHeight * 2f, 1f);
    }

    static Material GroundMaterial()
    {
        if (ground != null) return ground;

        Shader shader = Shader.Find("OBVORIO/SunShadowGround");
        if (shader == null)
        {
            Debug.LogWarning("[Shadows] OBVORIO/SunShadowGround not found. It lives in Assets/Resources/Shaders - if it is there, it failed to compile.");
            return null;
        }
        ground = new Material(shader);
        ground.name = "Sun shadow ground";
        return ground;
    }

    void WallShadow(bool live)
    {
        // The wall tier also needs shadowsOnWalls switched on.
        if (!live || !shadowsOnWalls)
        {
            if (wallQuad != null) wallQuad.enabled = false;
            return;
        }

        if (wallQuad == null)
        {
            GameObject go = new GameObject("Shadow wall");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.DontSave;
            wallQuad = go.AddComponent<SpriteRenderer>();
            Texture2D white = Texture2D.whiteTexture;
            wallQuad.sprite = Sprite.Create(white, new Rect(0f, 0f, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
            wallQuad.sharedMaterial = WallMaterial();
        }

        wallQuad.sortingOrder = wallOrder;
        wallQuad.enabled = true;
        float halfHeight = main.orthographicSize + 1f;
        float halfWidth = halfHeight * main.aspect;
        wallQuad.transform.position = new Vector3(main.transform.position.x, main.transform.position.y, 0f);
        wallQuad.transform.localScale = new Vector3(halfWidth * 2f, halfHeight * 2f, 1f);
    }

    static Material WallMaterial()
    {
        if (wall != null) return wall;

        Shader shader = Shader.Find("OBVORIO/SunShadowWall");
        if (shader == null)
        {
            Debug.LogWarning("[Shadows] OBVORIO/SunShadowWall not found. It lives in Assets/Resources/Shaders - if it is there, it failed to compile.");
            return null;
        }
        wall = new Material(shader);
        wall.name = "Sun shadow wall";
        return wall;
    }

    void AboveShadow(bool live)
    {
        // The above tier also needs shadowsOnAbove switched on.
        if (!live || !shadowsOnAbove)
        {
            if (aboveQuad != null) aboveQuad.enabled = false;
            return;
        }

        if (aboveQuad == null)
        {
            GameObject go = new GameObject("Shadow above");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.DontSave;
            aboveQuad = go.AddComponent<SpriteRenderer>();
            Texture2D white = Texture2D.whiteTexture;
            aboveQuad.sprite = Sprite.Create(white, new Rect(0f, 0f, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
            aboveQuad.sharedMaterial = AboveMaterial();
        }

        aboveQuad.sortingOrder = aboveOrder;
        aboveQuad.enabled = true;
        float halfHeight = main.orthographicSize + 1f;
        float halfWidth = halfHeight * main.aspect;
        aboveQuad.transform.position = new Vector3(main.transform.position.x, main.transform.position.y, 0f);
        aboveQuad.transform.localScale = new Vector3(halfWidth * 2f, halfHeight * 2f, 1f);
    }

    static Material AboveMaterial()
    {
        if (above != null) return above;

        Shader shader = Shader.Find("OBVORIO/SunShadowAbove");
        if (shader == null)
        {
            Debug.LogWarning("[Shadows] OBVORIO/SunShadowAbove not found. It lives in Assets/Resources/Shaders - if it is there, it failed to compile.");
            return null;
        }
        above = new Material(shader);
        above.name = "Sun shadow above";
        return above;
    }

    void OnGUI()
    {
        // The overlay is drawn only when showMask is set and a mask exists; showAboveMask picks
        // the tier.
        if (!showMask || maskWall == null) return;

        RenderTexture mask = showAboveMask ? maskAbove : maskWall;
        string tier = showAboveMask ? "above tier" : "wall tier";
        if (mask == null) return;

        Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
        Color was = GUI.color;
        GUI.color = Color.red;
        // A red backdrop is drawn first and the mask is alpha-blended over it, so transparent mask
        // pixels show red.
        GUI.DrawTexture(screen, Texture2D.whiteTexture);
        GUI.color = was;
        GUI.DrawTexture(screen, mask, ScaleMode.StretchToFill, true);
        GUI.color = Color.white;
        GUI.Label(new Rect(10f, 10f, 600f, 40f), "SHADOW MASK (" + tier + ")  " + mask.width + "x" + mask.height + "   red = nothing standing   solid = casts   pale = blocks only");
        GUI.color = was;
    }

    void Free()
    {
        if (masker != null)
        {
            masker.targetTexture = null;
            // Kill uses Destroy while playing and DestroyImmediate in the editor.
            Kill(masker.gameObject);
            masker = null;
        }
        if (quad != null)
        {
            // Sprites from Sprite.Create are separate objects and are destroyed alongside their
            // GameObject.
            Kill(quad.sprite);
            Kill(quad.gameObject);
            quad = null;
        }
        if (wallQuad != null)
        {
            Kill(wallQuad.sprite);
            Kill(wallQuad.gameObject);
            wallQuad = null;
        }
        if (aboveQuad != null)
        {
            Kill(aboveQuad.sprite);
            Kill(aboveQuad.gameObject);
            aboveQuad = null;
        }
        FreeMask();
    }

    static void Kill(Object obj)
    {
        if (Application.isPlaying)
            Destroy(obj);
        else
            DestroyImmediate(obj);
    }

    void FreeMask()
    {
        if (maskWall == null) return;

        // Globals are pointed at black before the textures are released so shaders stop
        // referencing them.
        Shader.SetGlobalTexture(MaskId, Texture2D.blackTexture);
        Shader.SetGlobalTexture(MaskAboveId, Texture2D.blackTexture);
        maskWall.Release();
        Kill(maskWall);
        maskWall = null;
        maskAbove.Release();
        Kill(maskAbove);
        maskAbove = null;
        // Clearing this forces a render into the next masks that Mask creates.
        shotTaken = false;
    }
}
