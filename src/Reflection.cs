using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

/// <summary>
/// A mirrored, faint copy of a character standing in water.
///
/// Every body part is copied each frame and flipped about the character's feet.
/// The copy wobbles and squashes a little.  When the character has a GroupAlpha,
/// its parts are taken in the order GroupAlpha.layersTopFirst names them.
/// </summary>
public class Reflection : MonoBehaviour
{
    const float Alpha = 0.15f;
    public static int Solo;                // debug: show only copy N (0 = all), see Reflection.Describe()
    const int Order = 2;
    const float WobblePixels = 0.8f;
    const float WobbleSpeed = 3.4f;
    const float SquashAmount = 0.06f;
    const float SquashSpeed = 2.2f;
    const float Ppu = 32f;

    SpriteRenderer[] parts;                                        // the original part, seen, copied and tinted
    Transform root;
    Transform flip;
    SpriteRenderer[] copies;
    Collider2D[] bodies;                                           // the real hitboxes - where the feet actually are
    Material skin;                                                 // made for this reflection alone, destroyed with it

    float phase;                                                   // this copy's wobble, so a group does not move as one

    void Start()
    {
        parts = Layers();
        bodies = GetComponents<Collider2D>();
        // A random phase per character keeps several reflections from wobbling in step.
        phase = Random.Range(0f, 10f);
        Build();
    }

    void OnDestroy()
    {
        // The reflection's root is not parented to the character, so it has to be destroyed with
        // it.
        if (root != null) Destroy(root.gameObject);
        if (skin != null) Destroy(skin);
    }

    // The body parts in the order GroupAlpha names them.  Without a GroupAlpha,
    // or when none of its names is found, every sprite on the character.
    SpriteRenderer[] Layers()
    {
        var group = GetComponent<GroupAlpha>();
        if (group == null)
            return SpriteFlash.BodyParts(gameObject);

        var found = new List<SpriteRenderer>();
        foreach (var name in group.layersTopFirst)
        {
            var part = transform.Find(name);
            if (part == null) continue;
            var r = part.GetComponent<SpriteRenderer>();
            if (r != null) found.Add(r);
        }
        // A GroupAlpha whose names match nothing falls back to every sprite, so the reflection is
        // never empty while sprites exist.
        return found.Count > 0 ? found.ToArray() : SpriteFlash.BodyParts(gameObject);
    }

    // The reflection's own object, drawn in a sorting group, with one copy per part.
    void Build()
    {
        var rootGo = new GameObject(name + " reflection");
        root = rootGo.transform;
        var group = rootGo.AddComponent<SortingGroup>();
        group.sortingOrder = Order;

        var flipGo = new GameObject("flip");
        flipGo.transform.SetParent(root, false);
        flip = flipGo.transform;

        copies = new SpriteRenderer[parts.Length];
        skin = Skin();
        for (int i = 0; i < parts.Length; i++)
        {
            var go = new GameObject(parts[i].name);
            go.transform.SetParent(flip, false);
            copies[i] = go.AddComponent<SpriteRenderer>();
            if (skin != null) copies[i].sharedMaterial = skin;
            copies[i].sortingOrder = parts[i].sortingOrder;
        }
    }

    // The material the copies are drawn with, with a stencil reference of its own.
    Material Skin()
    {
        var shader = Resources.Load<Shader>("Shaders/CharacterReflection");
        if (shader == null || !shader.isSupported)
        {
            Debug.LogWarning("[Reflection] Shaders/CharacterReflection missing or would not compile - reflections will look wrong.", this);
            return null;
        }
        var material = new Material(shader);
        // Each reflection takes its own stencil reference from GroupAlpha, so the copies of one
        // character are kept apart from those of another.
        material.SetFloat("_StencilRef", GroupAlpha.NextRef());
        return material;
    }

    void LateUpdate()
    {
        if (root == null || parts == null) return;
        float t = Time.time;

        // WobblePixels over Ppu turns the pixel amplitude into world units: 0.8 / 32 = 0.025 units
        // either side.
        float wobble = Mathf.Sin(t * WobbleSpeed + phase) * (WobblePixels / Ppu);
        float squash = 1f + Mathf.Sin(t * SquashSpeed + phase) * SquashAmount;
        float feet = Feet();

        // The copy's origin is the character's origin reflected about the feet line: with the
        // character at y 3 and its feet at 2.5, the root goes to y 2, so the copy's own feet land
        // back on 2.5 once flipped.
        root.position = new Vector3(
            transform.position.x + wobble,
            2f * feet - transform.position.y,       // mirror about the FEET
            transform.position.z
        );
        // A negative y scale turns the copy upside down; squash ranges from 0.94 to 1.06, so the
        // reflection stretches and shrinks by up to 6% while staying mirrored.
        flip.localScale = new Vector3(1f, -squash, 1f);            // the mirror

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null || copies[i] == null) continue;
            copies[i].sprite = parts[i].sprite;
            // A copy follows both its renderer's switch and its object's activity, since either
            // one hides the part.
            copies[i].enabled = parts[i].enabled && parts[i].gameObject.activeInHierarchy;
            if (Solo > 0 && Solo != i + 1) copies[i].enabled = false;   // debug: one copy at a time
            copies[i].flipX = parts[i].flipX;
            copies[i].flipY = parts[i].flipY;
            copies[i].sortingOrder = parts[i].sortingOrder;
            // Each part's offset is taken in the character's local space and placed under the
            // flip, so the flip mirrors it about the root.
            copies[i].transform.localPosition = transform.InverseTransformPoint(parts[i].transform.position);
            copies[i].transform.localScale = parts[i].transform.localScale;
            var c = parts[i].color;
            // Multiplying keeps any alpha the part already has, so a blinking part at 0 also hides
            // its copy; a full part gives 0.15.
            c.a *= Alpha;
            copies[i].color = c;
        }
    }

    /// <summary>
    /// For debugging: each source part with its number, its sprite, the sorting
    /// order of its copy and whether its renderer is off.
    /// </summary>
    public string Describe()
    {
        string text = name + ":";
        for (int i = 0; i < parts.Length; i++)
            text += "\n  " + (i + 1) + " " + (parts[i] == null ? "(gone)" : parts[i].name)
                + "  sprite " + (parts[i] == null || parts[i].sprite == null ? "none" : parts[i].sprite.name)
                + "  order " + (copies[i] == null ? -1 : copies[i].sortingOrder)
                + (parts[i] != null && parts[i].enabled ? "" : "  (renderer off)");
        return text;
    }

    // The lowest point of the character's enabled colliders.  Without any, the
    // bottom of its drawn parts, and without those its own position.
    float Feet()
    {
        bool any = false;
        float feet = 0f;

        if (bodies != null)
            for (int c = 0; c < bodies.Length; c++)
            {
                if (bodies[c] == null || !bodies[c].enabled) continue;
                float low = bodies[c].bounds.min.y;
                // The first enabled collider sets the value; after that, only lower ones replace
                // it.
                if (!any || low < feet) { feet = low; any = true; }
            }
        if (any) return feet;

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null || !parts[i].enabled || parts[i].sprite == null) continue;
            float low = parts[i].bounds.min.y;
            if (!any || low < feet) { feet = low; any = true; }
        }
        return any ? feet : transform.position.y;
    }
}
