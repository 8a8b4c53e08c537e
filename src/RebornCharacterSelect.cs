/*
 * Builds the character select screen in code and asks RebornSession to load the account's
 * characters. When they arrive, it adds one list button per character and selects the first.
 * Selecting fills a four-layer preview and enables the log in button, and clicking the same row
 * twice quickly logs in directly. Logging in enters the session and loads the character's map
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// The character select scene. Builds its UI itself, so no scene has to be wired up.
public class RebornCharacterSelect : MonoBehaviour
{
    [Tooltip("Scene for making a new character.")]
    public string characterCreationScene = "Scenes/Reborn/CharacterCreation";

    private const float DoubleClickSeconds = 0.35f;

    /// <summary>
    /// -1 means nothing is selected yet, and LogIn refuses to run until Select sets a valid index.
    /// </summary>
    private int selected = -1;
    private int lastClicked = -1;
    /// <summary>
    /// Starting at -10 keeps the very first click from counting as a double click, even at time
    /// zero.
    /// </summary>
    private float lastClickAt = -10f;

    private Transform root;
    private Transform listBox;
    private UnityEngine.UI.Text status;
    private UnityEngine.UI.Button loginButton;
    private UnityEngine.UI.Image previewRace, previewBody, previewHair, previewWeapon;

    private void Start()
    {
        RebornMusic.Play();
        Build();
        // This text stays until OnLoaded clears it or OnFailed replaces it with the error.
        status.text = "Chargement...";
        StartCoroutine(RebornSession.LoadCharacters(OnLoaded, OnFailed));
    }

    private void Build()
    {
        var canvas = RebornUI.Screen(gameObject, "CharacterSelect");
        root = canvas.transform;

        var bg = RebornUI.Panel(root, "Background", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Color(0.05f, 0.06f, 0.09f));
        bg.rectTransform.anchorMin = Vector2.zero;
        bg.rectTransform.anchorMax = Vector2.one;
        // Stretch anchors with a zero sizeDelta make the background fill the canvas at any
        // resolution.
        bg.rectTransform.sizeDelta = Vector2.zero;

        // The list of characters, pinned to the right.
        RebornUI.Panel(root, "ListPanel", new Vector2(1f, 1f), new Vector2(300f, 440f), new Vector2(-170f, -250f), new Color(0f, 0f, 0f, 0.35f));
        RebornUI.Label(root, "PERSONNAGES", new Vector2(1f, 1f), new Vector2(300f, 30f), new Vector2(-170f, -46f), 20, TextAnchor.MiddleCenter);

        listBox = RebornUI.Box(root, "List", new Vector2(1f, 1f), new Vector2(300f, 400f), new Vector2(-170f, -262f));
        RebornUI.Btn(root, "CREER UN PERSONNAGE", new Vector2(1f, 1f), new Vector2(280f, 44f), new Vector2(-170f, -500f), CreateNew);

        // The layers are created in this order so the weapon draws over the hair, the hair over
        // the body, and the body over the race. All four share one centre.
        previewRace = PreviewLayer("Race");
        previewBody = PreviewLayer("Body");
        previewHair = PreviewLayer("Hairstyle");
        previewWeapon = PreviewLayer("Weapon");

        loginButton = RebornUI.Btn(root, "LOG IN", new Vector2(0.4f, 0.5f), new Vector2(240f, 50f), new Vector2(0f, -190f), LogIn);
        // The button stays off until Select accepts an index, so an empty account can never log
        // in.
        loginButton.interactable = false;

        status = RebornUI.Label(root, "", new Vector2(0.4f, 0.5f), new Vector2(500f, 30f), new Vector2(0f, -250f), 18, TextAnchor.MiddleCenter);
    }

    // One layer of the preview, hidden until a character is shown.
    private UnityEngine.UI.Image PreviewLayer(string name)
    {
        var img = RebornUI.Box(root, name, new Vector2(0.4f, 0.5f), new Vector2(192f, 256f), Vector2.zero).gameObject.AddComponent<UnityEngine.UI.Image>();
        img.raycastTarget = false;
        img.preserveAspect = true;
        img.enabled = false;
        return img;
    }

    private void OnLoaded()
    {
        status.text = "";

        // Clearing first means a second load replaces the rows instead of stacking duplicates.
        foreach (Transform child in listBox) Destroy(child.gameObject);

        if (RebornSession.characters.Length == 0)
        {
            status.text = "Aucun personnage sur ce compte.";
            return;
        }

        for (var i = 0; i < RebornSession.characters.Length; i++)
        {
            var c = RebornSession.characters[i];
            // The lambda captures this per-iteration copy. Capturing the shared loop variable i
            // would give every button the final count.
            var index = i;

            // Rows are 62 apart: row 0 sits at -34 and row 2 at -158.
            var row = RebornUI.Btn(listBox, "", new Vector2(0.5f, 1f), new Vector2(280f, 56f), new Vector2(0f, -34f - i * 62f), () => Clicked(index));
            RebornUI.Label(row.transform, c.name, new Vector2(0.5f, 0.5f), new Vector2(260f, 24f), new Vector2(0f, 9f), 20, TextAnchor.MiddleLeft);
            RebornUI.Label(row.transform, "Niveau " + c.level + "   " + c.classe, new Vector2(0.5f, 0.5f), new Vector2(260f, 20f), new Vector2(0f, -11f), 15, TextAnchor.MiddleLeft).color = new Color(1f, 1f, 1f, 0.6f);
        }

        Select(0);
    }

    private void OnFailed(string error)
    {
        status.text = error;
    }

    private void Clicked(int index)
    {
        // For example, clicking row 1 at 5.0 and again at 5.2 counts as a double click. Unscaled
        // time keeps this working when the time scale changes.
        var second = index == lastClicked && Time.unscaledTime - lastClickAt < DoubleClickSeconds;
        lastClicked = index;
        lastClickAt = Time.unscaledTime;

        // Selecting first means LogIn acts on the row that was just clicked.
        Select(index);
        if (second) LogIn();
    }

    private void Select(int index)
    {
        if (index < 0 || index >= RebornSession.characters.Length) return;

        selected = index;
        loginButton.interactable = true;
        var c = RebornSession.characters[index];

        // Facing down, standing. Weapon uses the walking frames instead.
        var frame = Charset.Part("down", Charset.Stand);
        Show(previewRace, "Charsets/race/" + c.race, frame);
        Show(previewBody, "Charsets/body/" + c.skin_body, frame);
        Show(previewHair, "Charsets/hairstyle/" + c.skin_hairstyle, frame);
        Show(previewWeapon, "Charsets/weapon/" + c.skin_weapon, Charset.WeaponWalk("down", Charset.Stand));
    }

    private void Show(UnityEngine.UI.Image img, string path, int index)
    {
        var sprites = Resources.LoadAll<Sprite>(path);
        // A missing sheet or an out-of-range frame hides the layer, so no sprite from the previous
        // character is left showing.
        if (sprites == null || index < 0 || index >= sprites.Length) { img.enabled = false; return; }
        img.sprite = sprites[index];
        img.enabled = true;
    }

    private void LogIn()
    {
        if (selected < 0 || selected >= RebornSession.characters.Length) return;

        var c = RebornSession.characters[selected];
        // An empty map name could not form a scene path, so the player stays on this screen with a
        // message.
        if (c.g_map == "") { status.text = "Ce personnage n'a pas de position de depart."; return; }

        RebornSession.Enter(c);
        RebornMusic.Stop();
        SceneManager.LoadScene("Scenes/World/" + c.g_map);
    }

    private void CreateNew()
    {
        SceneManager.LoadScene(characterCreationScene);
    }
}
