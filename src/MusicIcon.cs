using UnityEngine;

/// <summary>
/// The instrument's icon over the head of someone playing music. The icons are the cells of
/// UI/instruments, seated by the number their names end with.
/// </summary>
public class MusicIcon : MonoBehaviour
{
    const string Sheet = "UI/instruments";
    /// <summary>Above the head, over where a chat bubble starts.</summary>
    const float Above = 0.35f;

    static Sprite[] icons;

    SpriteRenderer icon;

    public void Show(bool on, int which)
    {
        if (icon == null)
        {
            if (!on) return;
            var go = new GameObject("MusicIcon");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.up * (ChatBubble.HeadHeight + Above);
            icon = go.AddComponent<SpriteRenderer>();
            icon.sortingOrder = 500;
        }
        Sprite s = Icon(which);
        icon.sprite = s;
        icon.enabled = on && s != null;
    }

    static Sprite Icon(int which)
    {
        if (icons == null)
        {
            icons = ByIndex(Resources.LoadAll<Sprite>(Sheet));
            if (icons.Length == 0) Debug.LogWarning("[MusicIcon] nothing at Resources/" + Sheet + " - no icon over players' heads.");
        }
        return which >= 0 && which < icons.Length ? icons[which] : null;
    }

    /// <summary>Each sprite at its IndexOf; slots no sprite names stay null, unnumbered sprites are left out.</summary>
    public static Sprite[] ByIndex(Sprite[] all)
    {
        int last = -1;
        foreach (Sprite s in all) last = Mathf.Max(last, IndexOf(s));
        Sprite[] seated = new Sprite[last + 1];
        foreach (Sprite s in all)
        {
            int i = IndexOf(s);
            if (i >= 0) seated[i] = s;
        }
        return seated;
    }

    /// <summary>The number after the last '_' of a sprite's name (sheet_12 gives 12); -1 without one.</summary>
    public static int IndexOf(Sprite s)
    {
        if (s == null) return -1;
        string n = s.name;
        int cut = n.LastIndexOf('_');
        int i;
        if (cut < 0 || !int.TryParse(n.Substring(cut + 1), out i) || i < 0) return -1;
        return i;
    }
}
