using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The character creation scene, reached from the character select screen's button. Builds its UI
// itself like the select screen: a name, a race among the sheets under Charsets/race, CREER and
// RETOUR.
public class RebornCharacterCreation : MonoBehaviour
{
    [Tooltip("Scene gone back to after a character is made, or on RETOUR.")]
    public string characterSelectScene = "Scenes/Reborn/CharacterSelect";

    private readonly List<string> races = new List<string>();
    private readonly List<Button> raceButtons = new List<Button>();
    private int selected = -1;

    private InputField nameField;
    private Text status;
    private Button createButton;
    private Image preview;

    private void Start()
    {
        // Already playing since the title; Play does not restart it.
        RebornMusic.Play();
        FindRaces();
        Build();
        if (races.Count == 0) status.text = "Aucune race disponible.";
        else Select(0);
        nameField.Select();
    }

    /// <summary>
    /// One race per sheet under Charsets/race: LoadAll gives every sprite of every sheet, so they are
    /// grouped by the texture they were cut from, which is named after the race.
    /// </summary>
    private void FindRaces()
    {
        foreach (var s in Resources.LoadAll<Sprite>("Charsets/race"))
        {
            var race = s.texture != null ? s.texture.name : s.name;
            if (!races.Contains(race)) races.Add(race);
        }
        races.Sort(System.StringComparer.Ordinal);
    }

    private void Build()
    {
        var root = RebornUI.Screen(gameObject, "CharacterCreation").transform;

        // Same full-screen background as the select screen.
        var bg = RebornUI.Panel(root, "Background", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Color(0.05f, 0.06f, 0.09f));
        bg.rectTransform.anchorMin = Vector2.zero;
        bg.rectTransform.anchorMax = Vector2.one;
        bg.rectTransform.sizeDelta = Vector2.zero;

        RebornUI.Label(root, "NOUVEAU PERSONNAGE", new Vector2(0.5f, 1f), new Vector2(600f, 40f), new Vector2(0f, -40f), 28, TextAnchor.MiddleCenter);

        nameField = RebornUI.Field(root, "Nom du personnage", false, new Vector2(0.5f, 1f), new Vector2(320f, 44f), new Vector2(0f, -100f));

        // The races, two columns on the right; the preview of the chosen one on the left.
        RebornUI.Label(root, "RACE", new Vector2(1f, 1f), new Vector2(300f, 26f), new Vector2(-170f, -150f), 18, TextAnchor.MiddleCenter);
        for (var i = 0; i < races.Count; i++)
        {
            var index = i;
            var x = -245f + (i % 2) * 150f;
            var y = -186f - (i / 2) * 40f;
            raceButtons.Add(RebornUI.Btn(root, races[i], new Vector2(1f, 1f), new Vector2(144f, 34f), new Vector2(x, y), () => Select(index)));
        }

        preview = RebornUI.Box(root, "Preview", new Vector2(0.3f, 0.5f), new Vector2(192f, 256f), new Vector2(0f, 10f)).gameObject.AddComponent<Image>();
        preview.raycastTarget = false;
        preview.preserveAspect = true;
        preview.enabled = false;

        createButton = RebornUI.Btn(root, "CREER", new Vector2(0.5f, 0f), new Vector2(200f, 46f), new Vector2(-110f, 80f), Create);
        RebornUI.Btn(root, "RETOUR", new Vector2(0.5f, 0f), new Vector2(200f, 46f), new Vector2(110f, 80f), Back);

        status = RebornUI.Label(root, "", new Vector2(0.5f, 0f), new Vector2(600f, 30f), new Vector2(0f, 30f), 18, TextAnchor.MiddleCenter);
        status.color = new Color(1f, 0.5f, 0.45f);
    }

    private void Update()
    {
        if (Keys.Pressed(Key.Enter) || Keys.Pressed(Key.NumpadEnter)) Create();
    }

    // Marks the chosen race's button and shows the race standing facing down.
    private void Select(int index)
    {
        if (index < 0 || index >= races.Count) return;
        selected = index;
        for (var i = 0; i < raceButtons.Count; i++)
            raceButtons[i].GetComponentInChildren<Text>().text = i == index ? "> " + races[i] + " <" : races[i];

        var sprites = Resources.LoadAll<Sprite>("Charsets/race/" + races[index]);
        var frame = Charset.Part("down", Charset.Stand);
        preview.enabled = sprites != null && frame >= 0 && frame < sprites.Length;
        if (preview.enabled) preview.sprite = sprites[frame];
    }

    private void Create()
    {
        if (!createButton.interactable) return; // a request's already in flight
        var name = nameField.text.Trim();
        if (name == "")
        {
            status.text = "Entre un nom pour ton personnage.";
            return;
        }
        if (selected < 0)
        {
            status.text = "Choisis une race.";
            return;
        }
        StartCoroutine(Send(name, races[selected]));
    }

    private IEnumerator Send(string name, string race)
    {
        createButton.interactable = false;
        status.color = Color.white;
        status.text = "Creation...";

        using var www = UnityWebRequest.Get(RebornSession.Base + "create.php?uid=" + UnityWebRequest.EscapeURL(RebornSession.uid)
            + "&name=" + UnityWebRequest.EscapeURL(name)
            + "&race=" + UnityWebRequest.EscapeURL(race)
            + NetConfig.Token);
        yield return www.SendWebRequest();

        createButton.interactable = true;
        status.color = new Color(1f, 0.5f, 0.45f);
        if (www.result != UnityWebRequest.Result.Success)
        {
            status.text = "Connexion impossible";
            yield break;
        }

        var body = www.downloadHandler.text.Trim();
        if (body == "ok") SceneManager.LoadScene(characterSelectScene);
        else status.text = body; // the server's own sentence, shown verbatim
    }

    private void Back()
    {
        SceneManager.LoadScene(characterSelectScene);
    }
}
