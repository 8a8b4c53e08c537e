/*
 * Shows one centred yes/no question on an overlay canvas and waits for a key. Ask builds the
 * object on first use and keeps the callback and the open flag in static fields. Update polls the
 * keys each frame, and either answer destroys the object through Close, so the next Ask builds it
 * again.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// One question, answered yes or no from the keyboard.
///
/// A prompt, not a menu: it does nothing about opening or closing the GameMenu,
/// and it does not pause.
public class MatchPrompt : MonoBehaviour {
    private const float RefW = 640f, RefH = 480f;
    private const int   FontSize = 16;
    private const int   SortingOrder = 450;

    private static Action onYes;
    private static MatchPrompt instance;

    public static bool Open { get; private set; }

    /// Asks. [yes] runs when they say yes; saying no says nothing.
    public static void Ask(string question, Action yes) {
        // Awake sets instance while AddComponent is still running, so the second check only fails
        // if that did not happen.
        if (instance == null) new GameObject("MatchPrompt").AddComponent<MatchPrompt>();
        if (instance == null) return;

        // A second Ask before an answer reuses the same box and replaces both the question and the
        // callback.
        onYes = yes;
        Open  = true;
        instance.label.text = question + "\n\n[Z] Oui      [Echap] Non";
        instance.box.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the static state even when no object exists. Because the whole object is destroyed,
    /// the next Ask rebuilds it. Close leaves Globals.canMove alone, which is why each answer path
    /// restores it first.
    /// </summary>
    public static void Close() {
        Open  = false;
        onYes = null;
        if (instance == null) return;
        Destroy(instance.gameObject);
        instance = null;
    }

    private RectTransform box;
    private TextMeshProUGUI label;

    private void Awake() {
        instance = this;

        Canvas c = gameObject.AddComponent<Canvas>();
        c.renderMode   = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = SortingOrder;

        CanvasScaler s = gameObject.AddComponent<CanvasScaler>();
        s.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(RefW, RefH);
        s.matchWidthOrHeight  = 1f;

        GameObject boxGo = new GameObject("Box", typeof(RectTransform));
        boxGo.transform.SetParent(transform, false);
        box = boxGo.GetComponent<RectTransform>();
        box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
        box.pivot     = new Vector2(0.5f, 0.5f);
        box.sizeDelta = new Vector2(300f, 90f);

        Image bg = boxGo.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.85f);
        bg.raycastTarget = false;

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(box, false);

        label = textGo.AddComponent<TextMeshProUGUI>();
        label.fontSize      = FontSize;
        label.color         = Color.white;
        label.alignment     = TextAlignmentOptions.Center;
        label.raycastTarget = false;
        // With rich text off, a question containing tags is shown exactly as written.
        label.richText      = false;

        RectTransform tr = label.rectTransform;
        tr.anchorMin = Vector2.zero;
        tr.anchorMax = Vector2.one;
        tr.offsetMin = new Vector2(10f, 10f);
        tr.offsetMax = new Vector2(-10f, -10f);

        box.gameObject.SetActive(false);
    }

    private void Update() {
        if (!Open) return;

        // Nobody walks while the question is up.
        Globals.canMove = false;

        if (Keys.Cancel || Keys.Pressed(UnityEngine.InputSystem.Key.N)) {
            Escape.Eat();
            Sfx.Play(gameObject, "cancel", 1f);
            Globals.canMove = true;
            Close();
        } else if (Keys.Confirm || Keys.Pressed(UnityEngine.InputSystem.Key.NumpadEnter)) {
            // The callback is copied out first because Close clears onYes. It runs last so it can
            // call Ask again: instance is already null by then, so a fresh prompt is built.
            Action a = onYes;
            Sfx.Play(gameObject, "select", 1f);
            Globals.canMove = true;
            Close();
            if (a != null) a();
        }
    }
}
