using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Builds the legacy-UI pieces of the Reborn screens (title, character select, creation, party).
/// Every piece is anchored at one point of its parent, pivoted on its own centre, sized by
/// `size` and moved by `pos` from that point.
/// </summary>
public static class RebornUI
{
    const float RefW = 640f;
    const float RefH = 480f;

    static Font font;

    /// <summary>The built-in font every label uses, loaded once.</summary>
    static Font Font
    {
        get
        {
            if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            return font;
        }
    }

    /// <summary>
    /// A 640x480 overlay canvas on `go` itself, scaled with the screen's height like the other
    /// screens of the game, so what the caller builds under `go` stands under it and a rebuild
    /// that clears `go`'s children keeps it. `name` is the screen's name in its caller's terms.
    /// </summary>
    public static Canvas Screen(GameObject go, string name)
    {
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(RefW, RefH);
        scaler.matchWidthOrHeight = 1f;

        go.AddComponent<GraphicRaycaster>();

        // Buttons and fields need an EventSystem reading the Input System, as ChatUI makes sure of.
        if (EventSystem.current == null)
            Object.DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule)));
        return canvas;
    }

    /// <summary>A plain coloured rectangle.</summary>
    public static Image Panel(Transform parent, string name, Vector2 anchor, Vector2 size, Vector2 pos, Color colour)
    {
        var img = Box(parent, name, anchor, size, pos).gameObject.AddComponent<Image>();
        img.color = colour;
        img.raycastTarget = false;
        return img;
    }

    /// <summary>A line of white text in the built-in font.</summary>
    public static Text Label(Transform parent, string text, Vector2 anchor, Vector2 size, Vector2 pos, int fontSize, TextAnchor align)
    {
        var label = Box(parent, "Label", anchor, size, pos).gameObject.AddComponent<Text>();
        Dress(label, text, fontSize, align, Color.white);
        return label;
    }

    /// <summary>
    /// A text field on a dark background, with the placeholder shown while it is empty; a password
    /// field hides what is typed.
    /// </summary>
    public static InputField Field(Transform parent, string placeholder, bool password, Vector2 anchor, Vector2 size, Vector2 pos)
    {
        var rt = Box(parent, "Field", anchor, size, pos);
        var bg = rt.gameObject.AddComponent<Image>();
        bg.color = new Color(1f, 1f, 1f, 0.12f);

        var text = Fill(rt, "Text", 10f).gameObject.AddComponent<Text>();
        Dress(text, "", 18, TextAnchor.MiddleLeft, Color.white);

        var hint = Fill(rt, "Placeholder", 10f).gameObject.AddComponent<Text>();
        Dress(hint, placeholder, 18, TextAnchor.MiddleLeft, new Color(1f, 1f, 1f, 0.4f));

        var field = rt.gameObject.AddComponent<InputField>();
        field.targetGraphic = bg;
        field.textComponent = text;
        field.placeholder = hint;
        if (password) field.contentType = InputField.ContentType.Password;
        return field;
    }

    /// <summary>A button with its label as a child Text filling it.</summary>
    public static Button Btn(Transform parent, string label, Vector2 anchor, Vector2 size, Vector2 pos, UnityAction onClick)
    {
        var rt = Box(parent, "Button", anchor, size, pos);
        var bg = rt.gameObject.AddComponent<Image>();
        bg.color = new Color(0.22f, 0.26f, 0.36f, 1f);

        var button = rt.gameObject.AddComponent<Button>();
        button.targetGraphic = bg;
        if (onClick != null) button.onClick.AddListener(onClick);

        var text = Fill(rt, "Text", 6f).gameObject.AddComponent<Text>();
        Dress(text, label, 18, TextAnchor.MiddleCenter, Color.white);
        return button;
    }

    /// <summary>An empty rectangle to hold other pieces.</summary>
    public static RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 size, Vector2 pos)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        // Centred pivot: `pos` is where the middle of the piece sits.
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        return rt;
    }

    // A child stretched over its parent, `margin` in from the left and right edges.
    static RectTransform Fill(RectTransform parent, string name, float margin)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(margin, 0f);
        rt.offsetMax = new Vector2(-margin, 0f);
        return rt;
    }

    static void Dress(Text label, string text, int fontSize, TextAnchor align, Color colour)
    {
        label.font = Font;
        label.text = text;
        label.fontSize = fontSize;
        label.alignment = align;
        label.color = colour;
        label.raycastTarget = false;
    }
}
