using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a character, drawn part by part from the charset sheets: race, outfit, hairstyle,
/// weapon and hat, with the name above. Whoever drives the character (Movement for the local one,
/// RemotePlayerV2 or the older CharacterData for the others) only sets the fields; the drawing is
/// done here every frame.
/// </summary>
public class OtherPlayerSetup : MonoBehaviour
{
    public string uid = "";
    public string nickname = "";
    public string race = "";
    public int skin_head;
    public int skin_body;
    public int skin_hairstyle;
    public int skin_weapon;

    public float g_pos_x;
    public float g_pos_y;
    public string g_pos_dir = "down";

    // Non-zero while walking that way; the walk frames only cycle while one of them is.
    public float horizontalInput;
    public float verticalInput;

    /// <summary>The attack frame to draw, 0 to Charset.AttackFrames - 1; -1 when not attacking.</summary>
    public int attackFrame = -1;

    /// <summary>Hidden in a crate (another player's; the local one goes through Crate.Draw).</summary>
    public bool boxed;

    /// <summary>The walk frame drawn last (Charset.Step1, Stand or Step2), for whatever draws over the body.</summary>
    public int Step { get; private set; } = Charset.Stand;

    // Seconds per walk frame; the walk goes step, stand, step, stand.
    const float WalkFrameTime = 0.15f;
    static readonly int[] WalkCycle = { Charset.Step1, Charset.Stand, Charset.Step2, Charset.Stand };

    SpriteRenderer skeleton, body, hairstyle, weapon;
    Vector3 weaponHome;
    TMP_Text nameTmp;
    Text nameText;
    string shownName;
    CrateBody crate;
    bool local;
    float walkStarted = -1f;

    // Each sheet is loaded once, its sprites placed by the number after their last underscore.
    static readonly Dictionary<string, Sprite[]> sheets = new Dictionary<string, Sprite[]>();

    void Awake()
    {
        skeleton = Part("Skeleton");
        body = Part("Body");
        hairstyle = Part("Hairstyle");
        weapon = Part("Weapon");
        if (weapon != null) weaponHome = weapon.transform.localPosition;

        Transform label = transform.Find("PlayerName/Text");
        if (label != null)
        {
            nameTmp = label.GetComponent<TMP_Text>();
            if (nameTmp == null) nameText = label.GetComponent<Text>();
        }
    }

    void Start()
    {
        // The local player's crate is drawn by Crate.Draw from Movement (added after this, maybe).
        local = GetComponent<Movement>() != null;
    }

    SpriteRenderer Part(string child)
    {
        Transform t = transform.Find(child);
        return t == null ? null : t.GetComponent<SpriteRenderer>();
    }

    void LateUpdate()
    {
        string dir = Charset.IsDir(g_pos_dir) ? g_pos_dir : "down";
        int walk = WalkFrame();
        Step = walk;

        DrawName();
        if (!local && (boxed || crate != null))
        {
            if (crate == null) crate = GetComponent<CrateBody>();
            if (crate == null) crate = gameObject.AddComponent<CrateBody>();
            crate.Set(boxed, dir, walk);
        }
        // In a crate the parts are hidden, so there is nothing to draw (and the hat is left off).
        if (boxed) return;

        bool attacking = attackFrame >= 0 && attackFrame < Charset.AttackFrames;
        int part = attacking ? Charset.AttackPart(dir, attackFrame) : Charset.Part(dir, walk);

        Draw(skeleton, "race/" + race, string.IsNullOrEmpty(race) ? -1 : part);
        Draw(body, "body/" + skin_body, skin_body > 0 ? part : -1);
        Draw(hairstyle, "hairstyle/" + skin_hairstyle, skin_hairstyle > 0 ? part : -1);
        if (weapon != null)
        {
            int cell = skin_weapon <= 0 ? -1
                : attacking ? Charset.WeaponAttack(dir, attackFrame) : Charset.WeaponWalk(dir, walk);
            Draw(weapon, "weapon/" + skin_weapon, cell);
            weapon.transform.localPosition = weaponHome + (attacking ? Charset.AttackWeaponOffset(dir) : Vector3.zero);
        }
        Charset.Hat(transform, skin_head, part);
    }

    /// <summary>The walk frame: cycling from the moment an input turned non-zero, standing otherwise.</summary>
    int WalkFrame()
    {
        if (horizontalInput == 0f && verticalInput == 0f)
        {
            walkStarted = -1f;
            return Charset.Stand;
        }
        if (walkStarted < 0f) walkStarted = Time.time;
        int i = (int)((Time.time - walkStarted) / WalkFrameTime);
        return WalkCycle[i % WalkCycle.Length];
    }

    void DrawName()
    {
        string want = nickname ?? "";
        if (want == shownName) return;
        shownName = want;
        if (nameTmp != null) { TextStyle.Apply(nameTmp, TextStyle.PlayerName); nameTmp.text = want; }
        else if (nameText != null) nameText.text = want;
    }

    /// <summary>Cell `cell` of the sheet Charsets/`path` on `r`; a bare part or a missing cell draws nothing.</summary>
    static void Draw(SpriteRenderer r, string path, int cell)
    {
        if (r == null) return;
        Sprite[] cells = cell >= 0 ? Sheet(path) : null;
        Sprite s = cells != null && cell < cells.Length ? cells[cell] : null;
        if (r.sprite != s) r.sprite = s;
    }

    static Sprite[] Sheet(string path)
    {
        Sprite[] cells;
        if (sheets.TryGetValue(path, out cells)) return cells;

        cells = MusicIcon.ByIndex(Resources.LoadAll<Sprite>("Charsets/" + path));
        // A missing sheet is cached empty too, and said once.
        if (cells.Length == 0) Debug.LogWarning("[OtherPlayerSetup] nothing at Resources/Charsets/" + path);
        sheets[path] = cells;
        return cells;
    }
}
