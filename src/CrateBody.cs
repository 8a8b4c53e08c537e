/*
 * Swaps a character's look between its own sprites and a single crate sprite. Set is called with
 * the current state: the first call builds a hidden child SpriteRenderer, and part and name-tag
 * visibility flips only when the state changes. While boxed, the crate's sprite is picked from a
 * shared sheet by direction row and frame column.
 */
using UnityEngine;

// A character wearing a crate instead of a body: the body's own sprites and
// the name tag are hidden while a crate sprite is shown in their place.
// The crate art lives in Resources, cut in the same grid as the character
// sprites: 12 columns, one row per direction.
public class CrateBody : MonoBehaviour
{
    // Rows: 0 up / 1 right / 2 down / 3 left.
    private const int Columns = 12;
    private const int Variant = 0;
    private const float Scale = 1f;

    public Vector2 HoldOffset;

    // The body's own five sprites.
    private static readonly string[] Parts =
    {
        "Skeleton", "Body", "Hairstyle", "Weapon", "Head"
    };

    public void Set(bool inCrate, string dir, int frame)
    {
        if (!built)
        {
            Build();
        }

        // boxed remembers the last applied state, so renderers are touched only on a change rather
        // than on every call.
        if (inCrate != boxed)
        {
            boxed = inCrate;

            foreach (string name in Parts)
            {
                Transform part = transform.Find(name);
                if (part == null)
                {
                    continue;
                }

                SpriteRenderer r = part.GetComponent<SpriteRenderer>();
                if (r != null)
                {
                    r.enabled = !inCrate;
                }
            }

            if (nameTag != null)
            {
                nameTag.gameObject.SetActive(!inCrate);
            }

            if (crate != null)
            {
                crate.enabled = inCrate;
            }
        }

        if (!inCrate || crate == null)
        {
            return;
        }

        // HoldOffset is reapplied on every call, so an offset changed at runtime shows
        // immediately.
        crate.transform.localPosition = HoldOffset;

        Sprite art = Frame(dir, frame);
        if (art != null)
        {
            // A missing frame keeps the previous sprite rather than blanking the crate.
            crate.sprite = art;
        }
    }

    // Created lazily on first use.
    private void Build()
    {
        built = true;
        nameTag = transform.Find("PlayerName");

        GameObject go = new GameObject("Crate");
        go.transform.SetParent(transform, false);
        go.transform.localScale = Vector3.one * Scale;
        crate = go.AddComponent<SpriteRenderer>();
        crate.enabled = false;

        // Above the body sprites.
        crate.sortingOrder = 2;

        // SpriteFlash.Refresh is called only after the crate renderer has been added as a child.
        SpriteFlash flash = GetComponent<SpriteFlash>();
        if (flash != null)
        {
            flash.Refresh();
        }
    }

    private static Sprite Frame(string dir, int frame)
    {
        if (art == null)
        {
            Load();
        }

        if (art.Length == 0)
        {
            return null;
        }

        // Only the first three columns of each 12-wide row are used. For example, "left" with
        // frame 5 clamps the frame to 2 and gives 3 * 12 + 2 = 38.
        int index = Direction(dir) * Columns + Mathf.Clamp(frame, 0, 2);
        return index >= 0 && index < art.Length ? art[index] : null;
    }

    private static int Direction(string dir)
    {
        if (dir == "right") return 1;
        if (dir == "down")  return 2;
        if (dir == "left")  return 3;
        return 0; // "up" or anything unknown
    }

    // Sub-sprites are placed by their own index rather than by load order.
    private static void Load()
    {
        Sprite[] all = Resources.LoadAll<Sprite>(
            "Charsets/caisse"
        );

        int highest = -1;
        foreach (Sprite s in all)
        {
            int number = MusicIcon.IndexOf(s);
            if (number > highest)
            {
                highest = number;
            }
        }

        // The array is sized to the highest index found, so any gaps stay null. With no sprites,
        // highest stays -1 and the array is empty, which makes Frame return null.
        art = new Sprite[highest + 1];
        foreach (Sprite s in all)
        {
            int number = MusicIcon.IndexOf(s);
            // Negative indices are skipped. art is static, so every CrateBody shares one loaded
            // sheet.
            if (number >= 0)
            {
                art[number] = s;
            }
        }

        // Warned once when the crate art is missing.
        if (art.Length == 0 && !warned)
        {
            warned = true;
            Debug.LogWarning("[CrateBody] nothing at Resources/"+ "Charsets/caisse" + " - hiding in a crate will make the character invisible rather than a crate.");
        }
    }

    private bool built;
    private bool boxed;

    private SpriteRenderer crate;
    private Transform nameTag;
    private static Sprite[] art;
    private static bool warned;
}
