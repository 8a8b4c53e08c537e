using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The charset sheets themselves: what is on them, where it is, and how each part is numbered.
/// The sheet's shape does not belong to any particular character, so it is kept here.
/// </summary>
public static class Charset
{
    // Each direction has three walk frames: the two steps and the stand between them.
    public const int Step1 = 0;
    public const int Stand = 1;
    public const int Step2 = 2;

    public const int AttackFrames = 9;
    public const float AttackFrameTime = 0.0324f;
    public const int AttackHitboxFrames = 2;

    // The attack frame from which the body shows the second walk frame instead of the first.
    public const int AttackPartSwitch = 7;

    // Where the weapon sits during an attack, per direction.
    public static Vector3 AttackWeaponOffset(string dir) { return attackWeaponOffset[Dir(dir)]; }

    // Where the attack's hitbox sits, per direction.
    public static Vector3 AttackHitboxOffset(string dir) { return attackHitboxOffset[Dir(dir)]; }

    public static int AttackPart(string dir, int attackFrame)
    {
        // Before frame 7 the body uses the direction's first frame, from then on its second.
        return Part(dir, attackFrame < AttackPartSwitch ? 0 : 1);
    }
    public static int Dir(string dir)
    {
        if (dir == "up") return 0;
        if (dir == "right") return 1;
        if (dir == "left") return 3;
        // Any unknown direction, null included, counts as down.
        return 2;
    }
    public static bool IsDir(string dir)
    {
        return dir == "up" || dir == "right" || dir == "down" || dir == "left";
    }

    // A direction's frame in a full character sheet: three frames per direction.
    public static int Part(string dir, int frame)
    {
        // Up is 0, right 1, down 2, left 3; left's stand frame is 3 * 3 + 1 = 10.
        return Dir(dir) * 3 + frame;
    }

    // Shows frame `part` of hat number `hat` on the child "Head", or hides it when
    // there is no hat or no such frame.
    public static void Hat(Transform root, int hat, int part)
    {
        if (root == null) return;
        var head = root.Find("Head");
        if (head == null) return;
        var r = head.GetComponent<SpriteRenderer>();
        if (r == null) return;

        var cells = hat > 0 ? Hats(hat) : null;
        // Hat 0 or below, a missing sheet or a frame out of range hides the head sprite instead of
        // showing a wrong one.
        if (cells == null || part < 0 || part >= cells.Length)
        {
            r.enabled = false;
            return;
        }
        r.enabled = true;
        r.sprite = cells[part];
    }

    // A hat is addressed by its number and loaded once.
    static Sprite[] Hats(int number)
    {
        Sprite[] cells;
        if (hats.TryGetValue(number, out cells)) return cells;
        cells = Resources.LoadAll<Sprite>("Charsets/hat/" + number);
        // An empty result is cached too, so a missing hat is not reloaded every call.
        hats[number] = cells;
        return cells;
    }

    // The weapon sheet has 15 cells per direction: the attack frames from cell 0,
    // the walk frames from cell 12.
    public static int WeaponWalk(string dir, int frame) { return Dir(dir) * 15 + 12 + frame; }
    /// <summary>
    /// Facing down, attack frame 4 is cell 2 * 15 + 4 = 34, and walk frame 1 is 2 * 15 + 12 + 1 =
    /// 43.
    /// </summary>
    public static int WeaponAttack(string dir, int frame) { return Dir(dir) * 15 + frame; }

    // Up, right, down, left.
    static readonly Vector3[] attackWeaponOffset = new Vector3[]
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(0.2f, 0f, 0f),
        new Vector3(0f, -0.25f, 0f),
        new Vector3(-0.2f, 0f, 0f)
    };

    static readonly Vector3[] attackHitboxOffset = new Vector3[]
    {
        new Vector3(0f, -0.18f, 0f),
        new Vector3(0.57f, -0.6f, 0f),
        new Vector3(0f, -1.33f, 0f),
        new Vector3(-0.57f, -0.6f, 0f)
    };

    static readonly Dictionary<int, Sprite[]> hats = new Dictionary<int, Sprite[]>();
}
