using System.Collections;
using UnityEngine;

/// <summary>
/// The smoke left where an enemy died: three frames from the proj1 sheet, played once, after which
/// the object removes itself.
///
/// Plain sprites loaded from Resources/UI/proj1 are used rather than an Animator.
/// </summary>
public class DeathPuff : MonoBehaviour
{
    /// <summary>
    /// Pixels per unit for turning the pixel offsets into world units: 16 pixels is half a unit.
    /// </summary>
    const float Ppu = 32f;
    const int Order = 5;
    const string Sheet = "UI/proj1";

    /// <summary>How long each frame is shown, in seconds.</summary>
    public static float FrameSeconds = 0.08f;

    static readonly string[] Frames = { "proj1_0", "proj1_1", "proj1_2" };

    /// <summary>
    /// Filled once and shared by all puffs; a failed load is cached too, so Load never retries.
    /// </summary>
    static Sprite[] sprites;

    /// <summary>
    /// Drops a puff at a point, moved by <paramref name="pixelsX"/> and <paramref name="pixelsY"/>
    /// pixels at Ppu pixels per unit. It is a fresh root object, not a child of the thing that died,
    /// so it does not carry that thing's scale, flip or position.
    /// </summary>
    public static void Play(Vector2 where, float pixelsX, float pixelsY)
    {
        // Nothing is made when the first frame is missing.
        if (!Load()) return;

        where.x += pixelsX / Ppu;
        where.y += pixelsY / Ppu;

        var go = new GameObject("DeathPuff") { transform = { position = new Vector3(where.x, where.y, 0f) } };

        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprites[0];
        sr.sortingOrder = Order;

        var puff = go.AddComponent<DeathPuff>();
        // Run on the new object itself, so it ends and destroys with the puff.
        puff.StartCoroutine(puff.Run(sr));
    }

    static bool Load()
    {
        // Only the first frame decides whether a puff can be shown; later missing frames are
        // skipped in Run.
        if (sprites != null) return sprites[0] != null;

        sprites = new Sprite[Frames.Length];

        Sprite[] all = Resources.LoadAll<Sprite>(Sheet);
        if (all == null || all.Length == 0)
        {
            Debug.LogWarning("[DeathPuff] nothing at Resources/" + Sheet);
            return false;
        }

        for (int i = 0; i < Frames.Length; i++)
        {
            for (int j = 0; j < all.Length; j++)
            {
                // Matched by sprite name, so order in the sheet does not matter.
                if (all[j].name == Frames[i]) { sprites[i] = all[j]; break; }
            }

            if (sprites[i] == null)
                Debug.LogWarning("[DeathPuff] no sprite named " + Frames[i] + " in " + Sheet);
        }

        return sprites[0] != null;
    }

    IEnumerator Run(SpriteRenderer sr)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            // A missing frame keeps the previous sprite shown for its time, so the puff always
            // lasts three frames.
            if (sprites[i] != null) sr.sprite = sprites[i];
            yield return new WaitForSeconds(FrameSeconds);
        }

        // Three frames at 0.08 s each: the object is gone after about 0.24 s.
        Destroy(gameObject);
    }
}
