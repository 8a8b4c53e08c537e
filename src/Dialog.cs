using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// The box behind every NPC's dialogue and behind every sign, drawn with
/// UI/barredialogue and UI/barredialoguebois.
///
/// Confirm or Cancel turns the page; past the last page the box closes.
/// While it is open the player can neither move nor open the menu.
///
public class Dialog : MonoBehaviour {

	const float RefW = 640f;
	const float RefH = 480f;
	const float BoxW = 640f;
	const float BoxH = 118f;
	const float FromBottom = 0f;
	const float SignW = 612f;
	const float SignH = 104f;
	const float SignFromBottom = 40f;
	const int SortingOrder = 460;

	static Dialog instance;
	static string[] pages;
	static int page;
	/// <summary>
	/// -1 matches no frame, so neither JustClosed nor the opening guard fires before the first open
	/// or close.
	/// </summary>
	static int closedFrame = -1;
	static int openedFrame = -1;

	RectTransform box;
	Image frame;
	TextMeshProUGUI label;

	public static bool Open { get; private set; }

	/// True on the frame the box closed, so the key that closed it does not
	/// act a second time.
	public static bool JustClosed { get { return Time.frameCount == closedFrame; } }

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Bootstrap() {
		GameObject go = new GameObject("Dialog");
		go.AddComponent<Dialog>();
		DontDestroyOnLoad(go);
	}

	public static void Show(params string[] sentences) { OpenBox(false, sentences); }

	public static void ShowSign(params string[] sentences) { OpenBox(true, sentences); }

	static void OpenBox(bool sign, string[] sentences) {
		// Null or empty sentences open nothing. Before Awake has run, instance is null and the
		// call is ignored.
		if (instance == null || sentences == null || sentences.Length == 0) return;

		// Dressed before Draw, so size, art and alignment are set before the box shows.
		instance.Dress(sign);
		pages = sentences;
		page = 0;
		Open = true;
		openedFrame = Time.frameCount;
		instance.Draw();
	}

	public static void Close() {
		Open = false;
		closedFrame = Time.frameCount;
		pages = null;
		// Movement and the menu are freed even with no box, so Close always releases the player.
		if (instance != null) instance.box.gameObject.SetActive(false);
		Globals.canMove = true;
		Globals.canOpenMenu = true;
	}

	void Awake() {
		instance = this;

		Canvas canvas = gameObject.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder = SortingOrder;

		CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.referenceResolution = new Vector2(RefW, RefH);
		// Height only: a 480-high reference scales by screen height alone, and width follows.
		scaler.matchWidthOrHeight = 1f;

		GameObject boxObject = new GameObject("Box", typeof(RectTransform));
		boxObject.transform.SetParent(transform, false);
		box = boxObject.GetComponent<RectTransform>();
		box.anchorMin = box.anchorMax = new Vector2(0.5f, 0f);
		box.pivot = new Vector2(0.5f, 0f);
		box.anchoredPosition = new Vector2(0f, FromBottom);
		box.sizeDelta = new Vector2(BoxW, BoxH);

		frame = boxObject.AddComponent<Image>();
		frame.raycastTarget = false;
		frame.color = Color.white;

		GameObject textObject = new GameObject("Text", typeof(RectTransform));
		textObject.transform.SetParent(box, false);
		label = textObject.AddComponent<TextMeshProUGUI>();
		UiText.Apply(label);
		label.color = Color.white;
		label.alignment = TextAlignmentOptions.TopLeft;
		label.raycastTarget = false;
		// Rich text is off, so brackets in dialogue show as written.
		label.richText = false;

		RectTransform rt = label.rectTransform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.offsetMin = new Vector2(14f, 10f);
		rt.offsetMax = new Vector2(-14f, -12f);

		box.gameObject.SetActive(false);
	}

	/// The dialogue bar, or the wooden sign a little higher and narrower.
	void Dress(bool sign) {
		Sprite art = Resources.Load<Sprite>(sign ? "UI/barredialoguebois" : "UI/barredialogue");
		if (art != null) {
			// Point filtering keeps the pixel art sharp; it is set on the shared texture.
			art.texture.filterMode = FilterMode.Point;
			frame.sprite = art;
		}
		box.sizeDelta = sign ? new Vector2(SignW, SignH) : new Vector2(BoxW, BoxH);
		box.anchoredPosition = new Vector2(0f, sign ? SignFromBottom : FromBottom);
		label.alignment = sign ? TextAlignmentOptions.Center : TextAlignmentOptions.TopLeft;
	}

	void Draw() {
		label.text = pages[page];
		box.gameObject.SetActive(true);
	}

	void Update() {
		if (!Open) return;

		// Re-asserted every frame, so nothing else can free the player while the box is open.
		Globals.canMove = false;
		Globals.canOpenMenu = false;

		// The key that opened the box must not also turn its first page.
		if (Time.frameCount == openedFrame) return;
		if (!(Keys.Confirm || Keys.Cancel)) return;
		// The ESC is eaten so other listeners do not also act on it this frame.
		if (Keys.Cancel) Escape.Eat();

		page++;
		if (page < pages.Length) {
			Sfx.Play(gameObject, "Textnext", 1f);
			Draw();
			return;
		}

		Sfx.Play(gameObject, "Textend", 1f);
		// The key that closes the last page also sets JustClosed, so others can ignore it this
		// frame.
		Close();
	}
}
