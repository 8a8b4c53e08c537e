using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Draws the line above a character's head: black text on a panel put together
/// from the sliced pieces of the bubble sheet, on one screen-space canvas that
/// all bubbles share.
/// </summary>
[DefaultExecutionOrder(1000)]
public class ChatBubble : MonoBehaviour
{
    // The corners keep their size; the bands between them stretch.
    const int CornerW = 6;
    const int TopH = 6;
    const int BottomH = 15;    // with its TAIL
    const int DotW = 10;
    const int DotH = 15;

    const int PadSide = 6;
    const int PadTop = 2;
    const int PadBottom = 7;
    const int MiddleExtra = 1;

    const float FontSize = 7f;

    // Extra room above the text once it runs to more than one line.
    const int MultiLineTopPad = 4;

    // The text sits this much above the bottom padding.
    const int TextRaise = 5;

    const int DotRaise = 15;

    const float NoLimit = 32767f;
    const float MinTextW = 14f;
    const float MaxTextW = 100f;

    // One canvas for every bubble, drawn over the world.
    static Canvas canvas;
    static CanvasScaler scaler;
    const int SortingOrder = 90;

    public static float HeadHeight = 0.55f;   // in world units above the character
    public static bool Snap = false;          // round the bubble to whole screen pixels
    const float ArtPPU = 16f;

    RectTransform root;
    TextMeshProUGUI label;
    float shownAt = -999f;
    Vector3 head;

    public void Show(string text)
    {
        if (string.IsNullOrEmpty(text)) { Hide(); return; }
        if (root == null && !Build()) return;
        label.text = text;

        Vector2 want = label.GetPreferredValues(text, MaxTextW, NoLimit);
        // The width stays between 14 and 100, so a single character still gets a panel and longer
        // lines wrap at 100.
        float w = Mathf.Clamp(want.x, MinTextW, MaxTextW);
        float h = Mathf.Max(want.y, FontSize);
        label.rectTransform.sizeDelta = new Vector2(w, h);         // no autosize

        // A height over 1.2 font sizes, 8.4 here, is taken to mean a wrapped line, which earns 4
        // extra pixels on top.
        float multiLinePad = h > FontSize * 1.2f ? MultiLineTopPad : 0f;  // more than one line
        root.sizeDelta = new Vector2(
            w + 2 * PadSide,
            Mathf.Max(h + PadTop + PadBottom + multiLinePad, BottomH + 6) + MiddleExtra);
        Debug.Log("[ChatBubble] \"" + text + "\" want=" + want.x.ToString("0.#") + "x" + want.y.ToString("0.#") + " root=" + root.sizeDelta.x.ToString("0.#") + "x" + root.sizeDelta.y.ToString("0.#") + " canvasScale=" + (scaler == null ? -1f : scaler.scaleFactor).ToString() + " orthoSize=" + (Camera.main == null ? -1f : Camera.main.orthographicSize).ToString() + " screenH=" + Screen.height.ToString() + " pieces=" + (root.childCount - 1).ToString());
        shownAt = Time.time;
        root.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (root != null) root.gameObject.SetActive(false);
        shownAt = -999f;
    }

    void Update()
    {
        // The head is read in Update, and the bubble placed in LateUpdate with execution order
        // 1000, so it is placed after the frame's other scripts have run.
        head = transform.position + Vector3.up * HeadHeight;
    }

    void LateUpdate()
    {
        if (root == null || !root.gameObject.activeSelf) return;
        // A bubble older than BubbleSeconds hides itself.
        if (Time.time - shownAt > Chat.BubbleSeconds) { Hide(); return; }

        var cam = Camera.main;
        if (cam == null) return;
        MatchWorldScale(cam);
        // The head in screen pixels, from the camera's position and orthographic size.
        float s = Screen.height / (2f * cam.orthographicSize);
        Vector3 p = new Vector3(
            Screen.width * 0.5f + (head.x - MainCamera.Pos.x) * s,
            Screen.height * 0.5f + (head.y - MainCamera.Pos.y) * s,
            0f);
        root.position = Snap ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), 0f) : p;
    }

    /// <summary>
    /// Scales the canvas in whole steps, so the bubble's art pixels grow with
    /// the world's.
    /// </summary>
    static void MatchWorldScale(Camera cam)
    {
        if (scaler == null || !cam.orthographic) return;

        float s = Screen.height / (2f * cam.orthographicSize);
        // The canvas scale is the world scale over the art's 16 pixels per unit, rounded to a
        // whole step: 72 / 16 = 4.5 gives 4 or 5, never below 1.
        float step = Mathf.Max(1f, Mathf.Round(s / ArtPPU));
        // Set only on a change, so the canvas is not rebuilt every frame.
        if (!Mathf.Approximately(scaler.scaleFactor, step)) scaler.scaleFactor = step;
    }

    // ------------------------------------------------------------------ build

    void OnDestroy() { if (root != null) Destroy(root.gameObject); }

    bool Build()
    {
        if (!MakeCanvas()) return false;
        var art = Resources.LoadAll<Sprite>("UI/bulle");
        if (art == null || art.Length == 0)
        {
            Debug.LogError("[ChatBubble] no sprites in Resources/UI/bulle - the sheet must be imported as Multiple and sliced.", this);
            return false;
        }

        root = Rect("ChatBubble", canvas.transform);
        root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
        // The pivot sits at the bottom centre, so the screen point is where the tail ends and the
        // bubble grows upward.
        root.pivot = new Vector2(0.5f, 0f);            // the tail END is the anchor

        // Pieces are found by NAME, so a re-slice of the sheet cannot shift one.
        Piece(art, "bulle_topleft", 0, 1, 0, 1, 0, -TopH, CornerW, 0);
        Piece(art, "bulle_topright", 1, 1, 1, 1, -CornerW, -TopH, 0, 0);
        Piece(art, "bulle_topcenter", 0, 1, 1, 1, CornerW, -TopH, -CornerW, 0);
        Piece(art, "bulle_bottomleft", 0, 0, 0, 0, 0, 0, CornerW, BottomH);
        Piece(art, "bulle_bottomright", 1, 0, 1, 0, -CornerW, 0, 0, BottomH);
        Piece(art, "bulle_bottomcenter", 0, 0, 1, 0, CornerW, 0, -CornerW, BottomH);
        Piece(art, "bulle_middleleft", 0, 0, 0, 1, 0, BottomH, CornerW, -TopH);
        Piece(art, "bulle_middleright", 1, 0, 1, 1, -CornerW, BottomH, 0, -TopH);
        Piece(art, "bulle_middlecenter", 0, 0, 1, 1, CornerW, BottomH, -CornerW, -TopH);
        // The dot is centred on the bottom edge, 10 wide and 15 high.
        Piece(art, "bulle_dot", 0.5f, 0, 0.5f, 0, -DotW / 2, 0, DotW / 2, DotH);

        label = Text();
        // Hidden until the first Show.
        root.gameObject.SetActive(false);
        return true;
    }

    bool MakeCanvas()
    {
        // All bubbles share one canvas; it survives scene loads, so it is made only once.
        if (canvas != null) return true;
        var go = new GameObject("ChatBubbles");
        DontDestroyOnLoad(go);
        canvas = go.AddComponent<Canvas>();
        // ScreenSpaceOverlay: anchors ARE screen positions.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = SortingOrder;
        scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        scaler.scaleFactor = 1f;
        return true;
    }

    RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<RectTransform>();
    }

    /// <summary>
    /// One piece of the panel, placed by anchors and offsets and drawn as a
    /// simple image - no Tiled or Sliced border needed.
    /// </summary>
    RectTransform Piece(Sprite[] art, string spriteName,
                        float aMinX, float aMinY, float aMaxX, float aMaxY,
                        float offMinX, float offMinY, float offMaxX, float offMaxY)
    {
        var r = Rect(spriteName, root);
        r.anchorMin = new Vector2(aMinX, aMinY);
        r.anchorMax = new Vector2(aMaxX, aMaxY);
        r.offsetMin = new Vector2(offMinX, offMinY);
        r.offsetMax = new Vector2(offMaxX, offMaxY);

        var img = r.gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        img.sprite = Find(art, spriteName);
        img.type = Image.Type.Simple;
        if (img.sprite == null)
            Debug.LogWarning("[ChatBubble] no sprite named " + spriteName + " in Resources/UI/bulle - pieces are found by NAME, so re-slicing the sheet is safe but renaming a slice is not.", this);
        return r;
    }

    static Sprite Find(Sprite[] art, string spriteName)
    {
        foreach (var s in art) if (s.name == spriteName) return s;
        return null;
    }

    /// <summary>
    /// No Outline and no Shadow - the outlined panel IS the outline.
    /// </summary>
    TextMeshProUGUI Text()
    {
        var r = Rect("Text", root);
        r.anchorMin = r.anchorMax = new Vector2(0.5f, 0f);
        r.pivot = new Vector2(0.5f, 0f);
        // The text's bottom sits 7 + 5 = 12 pixels above the panel's bottom, clear of the tail.
        r.anchoredPosition = new Vector2(0f, PadBottom + TextRaise);   // bottom pad plus the raise

        var t = r.gameObject.AddComponent<TextMeshProUGUI>();
        TextStyle.Apply(t, "Fonts & Materials/BubbleText");
        t.fontSize = FontSize;
        t.color = Color.black;
        t.alignment = TextAlignmentOptions.Center;
        t.raycastTarget = false;
        // With rich text on, a typed "<" could start a tag and hide part of the line.
        t.richText = false;                     // "<" in a line must not eat it
        t.enableAutoSizing = false;
        return t;
    }
}
