using UnityEngine;

/// <summary>
/// The little burst over a player who uses an item: the frames of Events/item played once, with
/// its sound, then gone.
/// </summary>
public class ItemEffect : MonoBehaviour
{
    const string Sheet = "Events/item";
    const string Sound = "item";
    const float FrameTime = 0.06f;

    static Sprite[] frames;

    SpriteRenderer view;
    float startedAt;

    public static void PlayOn(Transform t)
    {
        if (t == null) return;
        var go = new GameObject("ItemEffect");
        // Parented, so the burst follows a player who walks on.
        go.transform.SetParent(t, false);
        go.transform.localPosition = Vector3.up * 0.3f;
        var fx = go.AddComponent<ItemEffect>();
        fx.view = go.AddComponent<SpriteRenderer>();
        fx.view.sortingOrder = 500;
        fx.startedAt = Time.time;
        Sfx.PlayAt(go, Sound, t.position, 1f);
    }

    void Update()
    {
        Sprite[] all = Frames();
        int frame = Mathf.FloorToInt((Time.time - startedAt) / FrameTime);
        // Past the last frame (or with no art, at once after the sound) it goes.
        if (frame >= all.Length)
        {
            view.enabled = false;
            Destroy(gameObject, 1f); // the sound plays out on this object first
            enabled = false;
            return;
        }
        view.sprite = all[frame];
    }

    // The frames in the order their names number them, gaps left out.
    static Sprite[] Frames()
    {
        if (frames != null) return frames;
        Sprite[] all = Resources.LoadAll<Sprite>(Sheet);
        var sorted = new System.Collections.Generic.List<Sprite>();
        foreach (Sprite s in all) if (MusicIcon.IndexOf(s) >= 0) sorted.Add(s);
        sorted.Sort((a, b) => MusicIcon.IndexOf(a).CompareTo(MusicIcon.IndexOf(b)));
        frames = sorted.ToArray();
        return frames;
    }
}
