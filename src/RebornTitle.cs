/*
 * Runs the login screen. Start marks the session active, starts the persistent title music and
 * builds the UI in code. Submit, reached by the button or Enter, checks the fields, disables the
 * button and starts RebornSession.Login. Its callbacks either load the character-select scene, or
 * show the error and re-enable the button. The button's interactable flag doubles as the guard
 * against a second request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class RebornTitle : MonoBehaviour
{
    // Scene loaded once the account checks out.
    [Tooltip("Scene loaded once the account checks out.")]
    public string characterSelectScene = "Scenes/Reborn/CharacterSelect";

    private InputField nickname;
    private InputField password;
    private Text       status;
    private Button     loginButton;

    private void Start() {
        RebornSession.Active = true;
        RebornMusic.Play();
        Build();
    }

    private void Build() {
        var canvas = RebornUI.Screen(gameObject, "TitleScreen").transform;

        // opaque full-screen background
        var bg = RebornUI.Panel(canvas, "Background", new Vector2(0.5f, 0.5f),
            Vector2.zero, Vector2.zero, new Color(0.05f, 0.06f, 0.09f, 1f));
        // Stretched anchors with a zero sizeDelta make the background fill the canvas at any
        // resolution, overriding the size given to Panel.
        bg.rectTransform.anchorMin = Vector2.zero; bg.rectTransform.anchorMax = Vector2.one;
        bg.rectTransform.sizeDelta = Vector2.zero;

        RebornUI.Label(canvas, "SHIN SEKAI ONLINE", new Vector2(0.5f, 0.5f), new Vector2(600f, 60f), new Vector2(0f, 160f), 44, TextAnchor.MiddleCenter);
        RebornUI.Label(canvas, "REBORN",            new Vector2(0.5f, 0.5f), new Vector2(600f, 30f), new Vector2(0f, 118f), 22, TextAnchor.MiddleCenter);

        nickname    = RebornUI.Field(canvas, "Nom de compte", false, new Vector2(0.5f, 0.5f), new Vector2(320f, 44f), new Vector2(0f,  30f));
        password    = RebornUI.Field(canvas, "Mot de passe",  true,  new Vector2(0.5f, 0.5f), new Vector2(320f, 44f), new Vector2(0f, -25f));

        loginButton = RebornUI.Btn(canvas, "SE CONNECTER", new Vector2(0.5f, 0.5f), new Vector2(320f, 46f), new Vector2(0f, -90f), Submit);

        status      = RebornUI.Label(canvas, "", new Vector2(0.5f, 0.5f), new Vector2(600f, 30f), new Vector2(0f, -140f), 18, TextAnchor.MiddleCenter);
        status.color = new Color(1f, 0.5f, 0.45f);

        nickname.Select();
    }

    private void Update() {
        // Checked every frame, so Enter submits from either field. Submit's own guard stops
        // repeats while a login is pending.
        if (Keys.Pressed(Key.Enter) || Keys.Pressed(Key.NumpadEnter)) Submit();
    }

    private void Submit() {
        if (!loginButton.interactable) return; // a request's already in flight
        // The nickname is trimmed both for this check and for sending. The password is sent
        // exactly as typed.
        if (nickname.text.Trim() == "" || password.text == "") {
            status.text = "Entre un nom de compte et un mot de passe.";
            return;
        }

        loginButton.interactable = false;
        status.color = Color.white;
        status.text  = "Connexion...";

        StartCoroutine(RebornSession.Login(nickname.text.Trim(), password.text, OnOk, OnFail));
    }

    private void OnOk(string uid) {
        // The music is not stopped here, so it carries into the character-select scene on its
        // persistent holder.
        SceneManager.LoadScene(characterSelectScene);
    }

    private void OnFail(string error) {
        loginButton.interactable = true;
        // Restores the error colour, since Submit switched it to white for the progress text.
        status.color = new Color(1f, 0.5f, 0.45f);
        status.text  = error;
    }
}
