using UnityEngine;

/// <summary>
/// A fireplace drawn as two tiles, a child named Top and one named Bottom,
/// each cycling through its own frames of a sprite sheet under Resources/.
/// Both tiles are drawn at a fixed sorting order.
/// </summary>
public class Foyer : MonoBehaviour
{
    /// <summary>The sheet under Resources/ holding the flame tiles.</summary>
    [Tooltip("The sheet under Resources/ holding the flame tiles.")]
    public string sheet = "Chipsets/Interieure 1";

    /// <summary>Seconds each frame is held.</summary>
    [Tooltip("Seconds each frame is held.")]
    public float frameSeconds = 0.2f;

    /// <summary>Fixed sorting order for both tiles - always less than 3, the lowest value the player-anchored bucket scheme ever uses (see the class doc on RemotePlayerV2 - 3/4/5 is a FIRM, global convention, unlike Floor/Wall/Above's per-map numbers), so this can never accidentally draw over a character no matter which map it is dropped into.</summary>
    [Tooltip("Fixed sorting order for both tiles - always less than 3, the lowest value the player-anchored bucket scheme ever uses (see the class doc on RemotePlayerV2 - 3/4/5 is a FIRM, global convention, unlike Floor/Wall/Above's per-map numbers), so this can never accidentally draw over a character no matter which map it is dropped into.")]
    public int order = 2;
    /// <summary>
    /// Names of the sliced sprites within the sheet, one per frame in play order; top and bottom
    /// are paired by position.
    /// </summary>
    public string[] topFrames = { "Interieure 1_123", "Interieure 1_153", "Interieure 1_183", "Interieure 1_213" };
    public string[] bottomFrames = { "Interieure 1_124", "Interieure 1_154", "Interieure 1_184", "Interieure 1_214" };

    SpriteRenderer top, bottom;
    Sprite[] topSprites, bottomSprites;

    void Start()
    {
        Transform t = transform.Find("Top");
        Transform b = transform.Find("Bottom");
        // Both children are required before anything is loaded; without them there is nothing to
        // draw on.
        if (t == null || b == null)
        {
            Debug.LogWarning("[Foyer] needs a child named Top and one named Bottom.", this);
            enabled = false;
            return;
        }
        // A child without a SpriteRenderer gives null here and Start goes on regardless.
        top = t.GetComponent<SpriteRenderer>();
        bottom = b.GetComponent<SpriteRenderer>();

        // Loads every sprite sliced from the sheet, so the frames are picked by name rather than
        // by index.
        Sprite[] all = Resources.LoadAll<Sprite>(sheet);
        if (all == null || all.Length == 0)
        {
            Debug.LogWarning("[Foyer] nothing at Resources/" + sheet, this);
            enabled = false;
            return;
        }
        topSprites = Find(all, topFrames);
        bottomSprites = Find(all, bottomFrames);
        // Fixed, never derived from where this is dropped.
        top.sortingOrder = order;
        bottom.sortingOrder = order;

        StartCoroutine(Burn());
    }

    /// <summary>
    /// Matches names exactly against every sprite in the sheet; the result has one slot per name,
    /// in the same order, with null where no sprite matched.
    /// </summary>
    static Sprite[] Find(Sprite[] all, string[] names)
    {
        Sprite[] s = new Sprite[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            foreach (Sprite p in all)
                if (p.name == names[i]) { s[i] = p; break; }
            // A bad name is reported once here and leaves a null slot that Burn skips.
            if (s[i] == null) Debug.LogWarning("[Foyer] no sprite named " + names[i]);
        }
        return s;
    }

    System.Collections.IEnumerator Burn()
    {
        // One counter drives both tiles, so top and bottom always show the same frame step.
        int frame = 0;
        while (true)
        {
            // A missing frame name is a null array entry, not an exception.
            if (frame < topSprites.Length && topSprites[frame] != null)
                top.sprite = topSprites[frame];
            if (frame < bottomSprites.Length && bottomSprites[frame] != null)
                bottom.sprite = bottomSprites[frame];
            yield return new WaitForSeconds(frameSeconds);
            // Only the top array's length wraps the counter; the bottom array is index-checked
            // instead, so a shorter bottom list just holds its last shown frame.
            if (++frame >= topSprites.Length) frame = 0;
        }
    }
}
