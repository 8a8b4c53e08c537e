/*
 * Shows a row for each party member other than the player's own character, with a head portrait,
 * name and level, and HP and MP bars. Each frame while a session is active, it compares a string
 * of member ids against the one it last built for. When the string differs it destroys and
 * rebuilds every row, then refreshes the text and bar widths from the current member data. The
 * four lists run in parallel by row index. Bootstrap makes one persistent instance before the
 * first scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyHUD : MonoBehaviour
{
    private const float Zoom = 2f;
    private const float CellW = 48f;
    private const float CellH = 64f;
    private const float HeadPixels = 26f;
    private const float RowHeight = 64f;

    private static PartyHUD instance;
    private Canvas canvas;
    private Transform root;
    /// <summary>
    /// Starts empty, which is also the signature of a party with no other members, so in that case
    /// Build never runs.
    /// </summary>
    private string builtFor = "";

    private readonly System.Collections.Generic.List<Text> nameLabels = new System.Collections.Generic.List<Text>();
    private readonly System.Collections.Generic.List<RectTransform> hpFills = new System.Collections.Generic.List<RectTransform>();
    private readonly System.Collections.Generic.List<RectTransform> mpFills = new System.Collections.Generic.List<RectTransform>();
    private readonly System.Collections.Generic.List<PartyMember> shown = new System.Collections.Generic.List<PartyMember>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        if (instance != null) return;
        var go = new GameObject("PartyHUD");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<PartyHUD>();
    }

    private void Awake()
    {
        canvas = RebornUI.Screen(gameObject, "PartyHUD");
        // Rows are parented straight to this transform, so the child sweep in Build removes every
        // old row.
        root = transform;
    }

    private void Update()
    {
        if (!RebornSession.Active)
        {
            // Hiding keeps the built rows and builtFor, so the rows come back as they were when
            // the session resumes.
            canvas.enabled = false;
            return;
        }
        canvas.enabled = true;

        var signature = Signature();
        // For example, members 12 and 7 with charId 7 give "12,". A reorder or a member change
        // alters the string and forces a rebuild.
        if (signature != builtFor)
        {
            Build();
            builtFor = signature;
        }
        UpdateBars();
    }

    private string Signature()
    {
        var s = "";
        foreach (var m in RebornParty.Members)
            if (m.noCharacter != RebornSession.charId) s += m.noCharacter + ",";
        return s;
    }

    private void Build()
    {
        // Destroy takes effect at the end of the frame, but the lists are cleared now, so
        // UpdateBars only touches the new rows.
        foreach (Transform child in root) Destroy(child.gameObject);
        nameLabels.Clear(); hpFills.Clear(); mpFills.Clear(); shown.Clear();

        var row = 0;
        foreach (var m in RebornParty.Members)
        {
            if (m.noCharacter == RebornSession.charId) continue;
            // Row 0 sits at -60, row 1 at -124 and row 2 at -188, one RowHeight apart.
            var y = -60f - row * RowHeight;
            shown.Add(m);

            RebornUI.Panel(root, "Row", new Vector2(0f, 1f), new Vector2(220f, RowHeight - 4f),
                new Vector2(115f, y), new Color(0f, 0f, 0f, 0.35f));

            Portrait(m, new Vector2(38f, y));

            nameLabels.Add(RebornUI.Label(root, "", new Vector2(0f, 1f), new Vector2(140f, 20f),
                new Vector2(140f, y + 16f), 15, TextAnchor.MiddleLeft));

            hpFills.Add(Bar(new Vector2(140f, y - 4f), new Color(0.85f, 0.25f, 0.25f)));
            mpFills.Add(Bar(new Vector2(140f, y - 20f), new Color(0.35f, 0.5f, 0.9f)));

            row++;
        }
    }

    private void Portrait(PartyMember m, Vector2 at)
    {
        // The box is 57.6 by 52, while each layer is 96 by 128, so the mask clips every layer to
        // the head area.
        var box = RebornUI.Box(root, "Portrait", new Vector2(0f, 1f), new Vector2(CellW * Zoom * 0.6f, HeadPixels * Zoom), at);
        box.gameObject.AddComponent<RectMask2D>();

        // Later siblings draw on top, so the hairstyle covers the body, which covers the race.
        Layer(box, "Charsets/race/" + m.race);
        Layer(box, "Charsets/body/" + m.skin_body);
        Layer(box, "Charsets/hairstyle/" + m.skin_hairstyle);
    }

    private void Layer(RectTransform box, string path)
    {
        var sprites = Resources.LoadAll<Sprite>(path);
        var index = Charset.Part("down", Charset.Stand);
        // A missing sheet gives an empty array, so the layer is skipped instead of throwing.
        if (sprites == null || index < 0 || index >= sprites.Length) return;

        var go = new GameObject("Layer", typeof(RectTransform));
        go.transform.SetParent(box, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        // With a top pivot on a top-centre anchor, the cell's top edge sits on the box's top edge
        // and only the upper 52 pixels show.
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(CellW * Zoom, CellH * Zoom);
        rt.anchoredPosition = Vector2.zero;

        var image = go.AddComponent<Image>();
        image.sprite = sprites[index];
        image.raycastTarget = false;
    }

    private RectTransform Bar(Vector2 at, Color colour)
    {
        RebornUI.Panel(root, "BarBed", new Vector2(0f, 1f), new Vector2(120f, 8f), at, new Color(0f, 0f, 0f, 0.6f));
        var fill = RebornUI.Panel(root, "BarFill", new Vector2(0f, 1f), new Vector2(120f, 8f), at, colour);
        fill.rectTransform.pivot = new Vector2(0f, 0.5f);
        // The fill pivot is on its left edge, shifted 60 left to the bed's left edge, so narrowing
        // sizeDelta shrinks it toward the left. For at.x 140, both span 80 to 200.
        fill.rectTransform.anchoredPosition = new Vector2(at.x - 60f, at.y);
        return fill.rectTransform;
    }

    private void UpdateBars()
    {
        for (var i = 0; i < shown.Count && i < nameLabels.Count; i++)
        {
            // The list is replaced wholesale and the same character can end up at a
            // different index, so following the instance we hold would drain someone
            // else's bar. Look it up again each frame.
            var m = Latest(shown[i].noCharacter);
            if (m == null) continue;

            nameLabels[i].text = m.name + "   Niv " + m.level;
            // For example, 30 of 120 HP gives 0.25, and 120 × 0.25 = 30 pixels.
            hpFills[i].sizeDelta = new Vector2(120f * Ratio(m.currentHP, m.maxHP), 8f);
            mpFills[i].sizeDelta = new Vector2(120f * Ratio(m.currentMP, m.maxMP), 8f);
        }
    }

    private PartyMember Latest(int charId)
    {
        foreach (var m in RebornParty.Members) if (m.noCharacter == charId) return m;
        return null;
    }

    private static float Ratio(int current, int max)
    {
        // A max of zero or less gives an empty bar instead of a division by zero. Clamp01 keeps an
        // overfull or negative current inside the bed.
        if (max <= 0) return 0f;
        return Mathf.Clamp01((float)current / max);
    }
}
