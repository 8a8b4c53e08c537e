/*
 * Keeps two small panels in the bottom corners of an overlay canvas and rewrites them every frame
 * with each team's ready state. Open creates the object only when no instance is held, and Shut
 * destroys it. Awake runs inside AddComponent, so both corners exist before Update first reads
 * them. Update takes the labels from WaitingRoom.Current and the counts from CTFMatch.State, and
 * Line turns each pair into two lines of text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Whether the two side rooms are ready.
///
/// It sits along the bottom corners rather than up the sides, because the
/// sides already hold the waiting rooms' rosters. Both corners are shown or
/// hidden together.
public class CTFReadyHUD : MonoBehaviour {
    /// <summary>
    /// With matchWidthOrHeight at 1 the canvas scales by screen height only: at 960 pixels high the
    /// scale is 960 / 480 = 2, so a 130-wide corner is drawn 260 pixels wide.
    /// </summary>
    private const float RefW = 640f, RefH = 480f;
    private const float PanelW = 130f, Margin = 8f;
    private const int   FontSize = 15;
    private const int   SortingOrder = 310;

    private TextMeshProUGUI leftText, rightText;

    private static CTFReadyHUD instance;

    public static void Open() {
        if (instance != null) return;
        instance = new GameObject("CTFReadyHUD").AddComponent<CTFReadyHUD>();
    }

    public static void Shut() {
        if (instance == null) return;
        Destroy(instance.gameObject);
        instance = null;
    }

    private void Awake() {
        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode   = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = SortingOrder;

        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        s.matchWidthOrHeight  = 1f;

        leftText  = Corner("Left",  true);
        rightText = Corner("Right", false);
    }

    /// <summary>
    /// Anchors and pivots the background at the bottom-left or bottom-right and pushes it Margin in
    /// from both edges. The text child is stretched over it and inset by Margin sideways and 6
    /// vertically. Update reaches the background through the returned label's parent.
    /// </summary>
    private TextMeshProUGUI Corner(string name, bool onLeft) {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(onLeft ? 0f : 1f, 0f);
        rt.anchorMax = new Vector2(onLeft ? 0f : 1f, 0f);
        rt.pivot     = new Vector2(onLeft ? 0f : 1f, 0f);
        rt.anchoredPosition = new Vector2(onLeft ? Margin : -Margin, Margin);
        rt.sizeDelta = new Vector2(PanelW, 44f);

        Image bg = go.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.55f);
        bg.raycastTarget = false;

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(rt, false);

        TextMeshProUGUI label = textGo.AddComponent<TextMeshProUGUI>();
        label.fontSize      = FontSize;
        label.color         = Color.white;
        label.alignment     = onLeft ? TextAlignmentOptions.Left : TextAlignmentOptions.Right;
        label.raycastTarget = false;
        label.richText      = true;   // the team names carry their colour

        RectTransform tr = label.rectTransform;
        tr.anchorMin = Vector2.zero;
        tr.anchorMax = Vector2.one;
        tr.offsetMin = new Vector2(Margin, 6f);
        tr.offsetMax = new Vector2(-Margin, -6f);
        return label;
    }

    private void Update() {
        WaitingRoom wr = WaitingRoom.Current;
        CTFState state = CTFMatch.State;

        // Only shown in a team waiting room, before the match has started.
        bool show = wr != null && wr.teams && (state == null || state.state == "waiting");
        // The left corner's flag stands for both, since they are only switched together. The check
        // keeps SetActive from running every frame.
        if (leftText.transform.parent.gameObject.activeSelf != show) {
            leftText.transform.parent.gameObject.SetActive(show);
            rightText.transform.parent.gameObject.SetActive(show);
        }
        if (!show) return;

        // With no match state both counts read 0, so both corners show the cross. Blue sits on the
        // left and red on the right, as in the roster panels.
        leftText.text  = Line(wr.leftLabel,  state == null ? 0 : state.blueReady, TeamZone.Side.Blue);
        rightText.text = Line(wr.rightLabel, state == null ? 0 : state.redReady,  TeamZone.Side.Red);
    }

    /// One line of the corner: the coloured label, then either the seconds left
    /// or a cross.
    private static string Line(string label, int secondsLeft, TeamZone.Side side) {
        // For example, a count of 3 gives the coloured label, then the V line ending in (3). A
        // count of 0 or less gives the X line.
        string head = "<color=#" + ColorUtility.ToHtmlStringRGB(TeamZone.Colour(side)) + ">"
                    + label + "</color>";
        if (secondsLeft > 0) return head + "\n<color=#5FD35F>V</color> Pret (" + secondsLeft + ")";
        return head + "\n<color=#D35F5F>X</color> Pas pret";
    }
}
