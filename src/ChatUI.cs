using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// Draws the chat window Chat.cs feeds.
///
/// The transcript is a scrollable box that stays at the newest line unless
/// the reader has scrolled up. The typing bar shows only while typing, and
/// its line slides to follow the caret rather than clipping.
///
/// The canvas is scaled by a whole multiple of the design height, so the
/// pixel art is never resampled.
///
public class ChatUI : MonoBehaviour
{
    [Header("The transcript")]
    [Tooltip("The whole box - switched off when the player presses F1.")]
    public GameObject logBox;
    public ScrollRect scroll;
    public TextMeshProUGUI logText;

    [Header("The typing bar")]
    [Tooltip("Only on screen while you are actually typing.")]
    public GameObject bar;
    [Tooltip("The clipping window the typed line slides inside.")]
    public RectTransform barClip;
    public TextMeshProUGUI barText;

    [Header("Scaling")]
    public CanvasScaler scaler;
    [Tooltip("The height the interface is designed against. The canvas is scaled by a WHOLE multiple of this, never a fraction - see PixelScale.")]
    public float referenceHeight = 480;

    [Header("Tuning")]
    [Tooltip("Nudge the typed line up off the bottom of the bar art, in reference pixels.")]
    public float barTextRaise = 0.5f;
    [Tooltip("How much of a screenful PageUp and PageDown move.")]
    [Range(0.1f, 1f)]
    public float pageFraction = 0.8f;

    /// No wrapping limit - the typed line is laid out to its full width.
    private const float NoLimit = 32767f;

    private static ChatUI instance;
    private int shownVersion = -1;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        // Instantiate runs the box's Awake at once, which sets instance, so a second call makes no
        // second box.
        if (instance != null) return;

        GameObject prefab = Resources.Load<GameObject>("Prefabs/ChatBox");
        if (prefab == null)
        {
            Debug.LogWarning("[ChatUI] no prefab at Resources/Prefabs/ChatBox - " +
                             "there will be no chat window. Tools > Helper > Build Chat Box makes one.");
            return;
        }

        GameObject box = Instantiate(prefab);
        box.name = "ChatBox";
        DontDestroyOnLoad(box);
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (logBox == null || bar == null) return;

        Pointer();
        // Set every frame, so resizing the window takes effect at once.
        if (scaler != null) scaler.scaleFactor = PixelScale();
        bar.SetActive(Chat.Typing);
        if (Chat.Typing) Draft();

        // LogSuppressed hides the box while the log is meant to be open.
        bool open = Chat.LogOpen && !Chat.LogSuppressed;
        logBox.SetActive(open);
        if (!open)
        {
            // Page requests made while the log is closed are dropped, so the log does not jump on
            // its next open.
            Chat.ScrollPages = 0;
            return;
        }
        // Lines added while the log was closed are picked up here on opening, since shownVersion
        // still lags.
        if (shownVersion != Chat.LogVersion) Rebuild();
        Page();
    }

    private void Rebuild()
    {
        shownVersion = Chat.LogVersion;

        // Keep the reader at the newest line, unless they scrolled up to read.
        bool atBottom = scroll == null || scroll.verticalNormalizedPosition <= 0.001f;

        logText.text = string.Join("\n", Chat.Log);

        if (scroll == null) return;

        // The content must be laid out at its new height before pinning to the bottom, or the pin
        // would use the old height.
        Canvas.ForceUpdateCanvases();
        if (scroll.content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(scroll.content);
        if (atBottom) scroll.verticalNormalizedPosition = 0f;
    }

    private void Page()
    {
        if (Chat.ScrollPages == 0 || scroll == null) return;

        int step = Chat.ScrollPages;
        // Cleared before the null checks below, so a box with no content or viewport never piles
        // up requests.
        Chat.ScrollPages = 0;

        if (scroll.content == null || scroll.viewport == null) return;

        float viewport = scroll.viewport.rect.height;
        float overflow = scroll.content.rect.height - viewport;
        if (overflow <= 1f) return;           // nothing past the top of the box

        // normalizedPosition spans the content's own travel, in the same
        // reference-pixel units as every size here, so a screenful is one
        // and no screen resolution ever enters this scale.
        //
        float screenful = viewport * pageFraction / overflow;
        // Viewport 200, pageFraction 0.8, overflow 400: each step moves 0.4. A positive step moves
        // toward zero, the newest line.
        scroll.verticalNormalizedPosition =
            Mathf.Clamp01(scroll.verticalNormalizedPosition - step * screenful);
    }

    /// The typed line - slid to follow the caret, so it never clips.
    private void Draft()
    {
        if (barText == null || barClip == null) return;

        barText.text = Chat.Draft;
        // Measured with no limit so the width is the unwrapped line's.
        float drafted = barText
            .GetPreferredValues(Chat.Draft, NoLimit, NoLimit).x;
        float clip = barClip.rect.width;

        // At least as wide as the clip, so a short line still fills the bar.
        barText.rectTransform.sizeDelta = new Vector2(
            Mathf.Max(drafted, clip), barText.rectTransform.sizeDelta.y);

        // It stays put until it would draw past the clip's right edge, and
        // then slides left only far enough to keep the end - the caret - there.
        barText.rectTransform.anchoredPosition =
            new Vector2(Mathf.Min(0f, clip - drafted), barTextRaise);
    }

    /// The largest whole multiple of the design height, and never less
    /// than one.
    private float PixelScale()
    {
        // 1080 high over 480 is 2.25, so 2. A 400-high window gives 0, raised to 1.
        return Mathf.Max(1f, Mathf.Floor(Screen.height / referenceHeight));
    }

    /// Makes sure there is an EventSystem, and that it reads the new Input
    /// System rather than any other input module.
    private void Pointer()
    {
        EventSystem current = EventSystem.current;
        if (current == null)
        {
            // The new EventSystem becomes EventSystem.current, so later frames take the checks
            // below.
            DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule)));
            return;
        }

        if (current.GetComponent<InputSystemUIInputModule>() != null) return;

        BaseInputModule old = current.GetComponent<BaseInputModule>();
        // The old module goes, so the Input System module is the only one left on the EventSystem.
        if (old != null) Destroy(old);
        current.gameObject.AddComponent<InputSystemUIInputModule>();
    }
}
