// Stands in for the person at Unity's player: plays one typed command (keys, clicks, waiting) and
// prints what would be seen (screen texts, the world's state, what each object shows).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Execute splits a line into a lowercase verb and the rest of the line. Input verbs drive the
/// keyboard and the engine's frames, while screen, state and look print reports to the writer. It
/// returns false on quit or exit, or when Engine.QuitRequested is set once the command has run.
/// KeyOf resolves a key name first as the Key enum as given, then with an Arrow suffix, then as
/// Digit plus a single digit, and throws if none match. Click and Screen only consider objects that
/// Shown accepts: active in the hierarchy, with every parent Canvas enabled. Click invokes the
/// first interactable button whose joined label text contains the words; failing that, it selects
/// the first input field whose placeholder contains them. Screen masks password fields with
/// asterisks and skips texts inside fields and buttons, since their entries already show them.
/// </summary>
public static class Host
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Plays one command line; false when it asks to end.</summary>
    public static bool Execute(string line, TextWriter o)
    {
        string[] w = line.Trim().Split(' ', 2);
        string verb = w[0].ToLowerInvariant(), rest = w.Length > 1 ? w[1].Trim() : "";
        switch (verb)
        {
            case "wait": Engine.Run(Seconds(rest)); break;
            case "press":
                var keys = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(KeyOf).ToArray();
                foreach (var k in keys) Keyboard.current.Press(k);
                Engine.Frame();
                foreach (var k in keys) Keyboard.current.Release(k);
                break;
            case "hold":
                string[] h = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var key = KeyOf(h[0]);
                Keyboard.current.Press(key);
                Engine.Run(h.Length > 1 ? Seconds(h[1]) : 1f);
                Keyboard.current.Release(key);
                break;
            case "type": Keyboard.current.TypeText(rest); Engine.Frame(); break;
            case "click": Click(rest, o); Engine.Frame(); break;
            case "screen": Screen(o); break;
            case "state": State(o); break;
            case "look": Look(rest, o); break;
            case "quit": case "exit": return false;
            default: o.WriteLine("? commands: wait S | press K... | hold K S | type TEXT | click LABEL | screen | state | look [PART] | quit"); break;
        }
        return !Engine.QuitRequested;
    }

    static float Seconds(string s) => float.Parse(s == "" ? "1" : s, Inv);

    static Key KeyOf(string name)
    {
        if (Enum.TryParse(name, true, out Key k)) return k;
        if (Enum.TryParse(name + "Arrow", true, out k)) return k;
        if (name.Length == 1 && char.IsDigit(name[0]) && Enum.TryParse("Digit" + name, out k)) return k;
        throw new ArgumentException("unknown key " + name);
    }

    static bool Shown(GameObject go) => go != null && go.activeInHierarchy
        && go.GetComponentsInParent<Canvas>(true).All(c => c.enabled);

    /// <summary>Path from the root, like "UI/Canvas/MainBox".</summary>
    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static string LabelOf(GameObject go)
    {
        var t = go.GetComponentsInChildren<Text>().Select(x => x.text)
            .Concat(go.GetComponentsInChildren<TMP_Text>().Select(x => x.text));
        return string.Join(" ", t.Where(s => !string.IsNullOrEmpty(s)));
    }

    static void Click(string label, TextWriter o)
    {
        foreach (var b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            if (Shown(b.gameObject) && b.interactable && b.enabled && LabelOf(b.gameObject).Contains(label))
            { b.onClick.Invoke(); return; }
        foreach (var f in UnityEngine.Object.FindObjectsByType<InputField>(FindObjectsSortMode.None))
            if (Shown(f.gameObject) && f.placeholder is Text p && p.text.Contains(label))
            {
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(f.gameObject);
                f.Select();
                return;
            }
        o.WriteLine("no active button or field labelled \"" + label + "\"");
    }

    static void Screen(TextWriter o)
    {
        o.WriteLine("scene " + SceneManager.GetActiveScene().name);
        foreach (var go in Engine.AllObjects())
        {
            if (!Shown(go)) continue;
            string path = PathOf(go.transform);
            var field = go.GetComponent<InputField>();
            var button = go.GetComponent<Button>();
            if (field != null)
            {
                string shown = field.text == "" ? "(" + (field.placeholder is Text p ? p.text : "") + ")"
                    : field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text;
                o.WriteLine(path + ": [field " + shown + "]");
            }
            else if (button != null)
                o.WriteLine(path + ": [" + LabelOf(go) + "] " + (button.interactable ? "[on]" : "[off]"));
            if (go.GetComponentInParent<InputField>() != null || go.GetComponentInParent<Button>() != null) continue;
            foreach (var t in go.GetComponents<Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) o.WriteLine(path + ": " + Lines(t.text));
            foreach (var t in go.GetComponents<TMP_Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) o.WriteLine(path + ": " + Lines(t.text));
        }
    }

    static string Lines(string s) => s.Replace("\n", "\n    ");

    static string P(Vector3 v) => "(" + v.x.ToString("0.##", Inv) + ", " + v.y.ToString("0.##", Inv) + ")";

    static void State(TextWriter o)
    {
        var player = GameObject.Find("/Player");
        o.WriteLine("map " + SceneManager.GetActiveScene().name + (player == null ? " (no player)" :
            " at " + P(player.transform.position) + " facing " + Movement.player_anim_direction)
            + " hp " + Globals.currentHP + "/" + Globals.maxHP + (Globals.alive ? " alive" : " dead")
            + " level " + Globals.level + " exp " + Globals.exp + " kimas " + Globals.kimas
            + " skins " + Globals.race + " head " + Globals.skin_head + " hair " + Globals.skin_hairstyle
            + " body " + Globals.skin_body + " weapon " + Globals.skin_weapon
            + (NetSync.instance != null && NetSync.instance.IsHost ? " host" : " not host"));
        o.WriteLine("clock " + GameClock.Describe());
        foreach (var r in UnityEngine.Object.FindObjectsByType<RemotePlayerV2>(FindObjectsSortMode.None))
        {
            var look = r.GetComponent<OtherPlayerSetup>();
            o.WriteLine("player " + (string.IsNullOrEmpty(r.uid) ? r.name : r.uid) + " " + (look != null ? look.nickname : "") + " at " + P(r.transform.position) + " hp " + r.hp + "/" + r.maxHp);
        }
        foreach (var e in UnityEngine.Object.FindObjectsByType<NetEnemy>(FindObjectsSortMode.None))
            o.WriteLine("enemy " + e.enemyId + " at " + P(e.transform.position) + " " + e.state + " hp " + e.currentHp + "/" + e.maxHp);
        foreach (var n in UnityEngine.Object.FindObjectsByType<NetNpc>(FindObjectsSortMode.None))
            o.WriteLine("npc " + n.id + " " + n.npcName + " at " + P(n.transform.position) + " facing " + n.Report().dir);
    }

    static string Mat(Renderer r) => r.sharedMaterial != null ? " material " + r.sharedMaterial.name : "";

    static void Look(string part, TextWriter o)
    {
        foreach (var go in Engine.AllObjects())
        {
            if (!go.activeInHierarchy) continue;
            string path = PathOf(go.transform);
            if (part != "" && !path.Contains(part)) continue;
            string s = path + " " + P(go.transform.position);
            foreach (var r in go.GetComponents<SpriteRenderer>())
                s += " | sprite " + (r.sprite != null ? r.sprite.name : "none") + (r.enabled ? "" : " off")
                   + " alpha " + r.color.a.ToString("0.##", Inv) + " order " + r.sortingOrder + Mat(r);
            foreach (var r in go.GetComponents<UnityEngine.Tilemaps.TilemapRenderer>()) s += " | tilemap" + Mat(r);
            foreach (var i in go.GetComponents<Image>())
                s += " | image " + (i.sprite != null ? i.sprite.name : "none") + (i.enabled ? "" : " off")
                   + " width " + i.rectTransform.sizeDelta.x.ToString("0.##", Inv) + " alpha " + i.color.a.ToString("0.##", Inv);
            foreach (var g in go.GetComponents<UnityEngine.Rendering.SortingGroup>()) s += " | group order " + g.sortingOrder;
            foreach (var l in go.GetComponents<Light2D>())
                s += " | light " + (l.enabled ? "on" : "off") + " " + l.intensity.ToString("0.##", Inv) + " #" + ColorUtility.ToHtmlStringRGB(l.color);
            foreach (var a in go.GetComponents<AudioSource>())
                s += " | sound " + (a.clip != null ? a.clip.name : "none") + (a.isPlaying ? " playing" : " stopped") + " volume " + a.volume.ToString("0.##", Inv);
            foreach (var t in go.GetComponents<Text>()) if (t.text != "") s += " | text " + Lines(t.text);
            foreach (var t in go.GetComponents<TMP_Text>()) if (t.text != "") s += " | text " + Lines(t.text);
            if (go.GetComponent<LoopingSprite>() != null && go.GetComponent<SpriteRenderer>().sharedMaterial != null)
                s += " | scroll " + go.GetComponent<SpriteRenderer>().sharedMaterial.GetFloat("_ScrollOffset").ToString("0.##", Inv);
            if (go.GetComponent<SunShadows>() != null) s += " | sun " + Shader.GetGlobalVector("_SunShadow");
            if (go.GetComponent<RebornCursor>() != null) s += " | cursor " + (Cursor.current != null ? Cursor.current.name : "system");
            o.WriteLine(s);
        }
    }
}
