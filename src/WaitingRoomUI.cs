/*
 * Shows who is in the current waiting room on side panels of an overlay canvas. The panels are
 * rebuilt every frame from the local nickname and the names NetSync reports. Without teams, one
 * left column lists everyone. With teams, blue goes on the left and red on the right. Fit then
 * sizes each panel's height to its text.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Who is in the waiting room, and - on one with teams - which side.
///
/// The panels are shown while a waiting room is current and hidden otherwise.
public class WaitingRoomUI : MonoBehaviour {
    private const float RefW = 640f, RefH = 480f;
    /// <summary>
    /// PanelW less the 8 + 8 text insets gives the 134 wrap width that Fit measures with.
    /// </summary>
    private const float PanelW = 150f, Margin = 10f;
    private const int   FontSize = 14;
    private const int   SortingOrder = 300;

    private RectTransform left, right;
    private TextMeshProUGUI leftText, rightText;

    private static WaitingRoomUI instance;

    public static void Open() {
        if (instance != null) return;
        instance = new GameObject("WaitingRoomUI").AddComponent<WaitingRoomUI>();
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

        left  = Panel("Left",  true,  out leftText);
        right = Panel("Right", false, out rightText);
        left.gameObject.SetActive(false);
        right.gameObject.SetActive(false);
    }

    private RectTransform Panel(string name, bool onLeft, out TextMeshProUGUI label) {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);

        RectTransform rt = go.GetComponent<RectTransform>();
        // Anchored at the middle of the left or right edge with a matching pivot, so Fit's height
        // changes grow the panel evenly up and down. The 200 height only holds until the first
        // Fit.
        rt.anchorMin = new Vector2(onLeft ? 0f : 1f, 0.5f);
        rt.anchorMax = new Vector2(onLeft ? 0f : 1f, 0.5f);
        rt.pivot     = new Vector2(onLeft ? 0f : 1f, 0.5f);
        rt.anchoredPosition = new Vector2(onLeft ? Margin : -Margin, 0f);
        rt.sizeDelta = new Vector2(PanelW, 200f);

        Image bg = go.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.55f);
        bg.raycastTarget = false;

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(rt, false);

        label = textGo.AddComponent<TextMeshProUGUI>();
        label.fontSize      = FontSize;
        label.color         = Color.white;
        label.alignment     = onLeft ? TextAlignmentOptions.TopLeft : TextAlignmentOptions.TopRight;
        label.raycastTarget = false;
        label.richText      = false;

        RectTransform tr = label.rectTransform;
        tr.anchorMin = Vector2.zero;
        tr.anchorMax = Vector2.one;
        tr.offsetMin = new Vector2(8f, 8f);
        tr.offsetMax = new Vector2(-8f, -6f);

        return rt;
    }

    private void Update() {
        WaitingRoom wr = WaitingRoom.Current;
        // The active flags are checked first so that SetActive is not called every frame.
        if (wr == null) {
            if (left.gameObject.activeSelf)  left.gameObject.SetActive(false);
            if (right.gameObject.activeSelf) right.gameObject.SetActive(false);
            return;
        }

        // Without teams, everyone is listed under the game name and the right panel is hidden.
        if (!wr.teams) {
            leftText.text = Column(wr.gameName, Names());
            Fit(left, leftText);
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(false);
            return;
        }

        // Anybody who has not picked a side yet is listed apart, under the left column.
        List<string> unsigned = Names(TeamZone.Side.None);
        leftText.text = Column(wr.leftLabel, Names(TeamZone.Side.Blue));
        if (unsigned.Count > 0)
            leftText.text += "\n" + Column("Sans équipe", unsigned);

        rightText.text = Column(wr.rightLabel, Names(TeamZone.Side.Red));

        Fit(left,  leftText);
        Fit(right, rightText);
        left.gameObject.SetActive(true);
        right.gameObject.SetActive(true);
    }

    /// Everybody in the waiting room, including me.
    private static List<string> Names() {
        List<string> ret = new List<string>();
        if (!string.IsNullOrEmpty(Globals.nickname)) ret.Add(Globals.nickname);
        if (NetSync.instance != null)
            foreach (string n in NetSync.instance.RemoteNames) ret.Add(n);
        ret.Sort();
        return ret;
    }

    /// The people on one side, sorted. Side None gives those who have not
    /// picked a side yet.
    private static List<string> Names(TeamZone.Side side) {
        List<string> ret = new List<string>();
        if (!string.IsNullOrEmpty(Globals.nickname) && TeamZone.Mine == side)
            ret.Add(Globals.nickname);
        if (NetSync.instance != null)
            foreach (string n in NetSync.instance.NamesOnTeam(side)) ret.Add(n);
        ret.Sort();
        return ret;
    }

    private static string Column(string title, List<string> names) {
        StringBuilder sb = new StringBuilder();
        sb.Append(title).Append('\n');
        // The singular is used only for exactly one, so an empty list reads "0 joueurs". For names
        // A and B the text is the title, "2 joueurs", a blank line, then A and B on their own
        // lines.
        sb.Append(names.Count).Append(names.Count == 1 ? " joueur" : " joueurs").Append("\n\n");
        foreach (string n in names) sb.Append(n).Append('\n');
        return sb.ToString();
    }

    private static void Fit(RectTransform panel, TextMeshProUGUI label) {
        // The 32767 height leaves the text unbounded, so this is the full wrapped height. Adding
        // 14 restores the 8 bottom and 6 top insets, so a 100-high text gives a 114-high panel.
        float h = label.GetPreferredValues(label.text, PanelW - 16f, 32767f).y;
        panel.sizeDelta = new Vector2(PanelW, h + 14f);
    }
}
