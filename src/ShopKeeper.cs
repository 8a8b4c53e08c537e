using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A merchant. The player talks to them by standing in their trigger zone
/// and facing them; the greeting is shown, then the shop opens.
/// </summary>
public class ShopKeeper : MonoBehaviour
{
    /// <summary>
    /// Explicit values keep serialized facings stable if members are reordered.
    /// </summary>
    public enum Way
    {
        Up = 0,
        Right = 1,
        Down = 2,
        Left = 3
    }

    [Tooltip("obvorio_items.item_id for everything on sale, in the order you want it listed.")]
    public int[] items;
    [Tooltip("obvorio_equipments.equip_id. Always listed AFTER the items, so a sword never ends up between two potions.")]
    public int[] equipment;

    /// <summary>
    /// Which way the shopkeeper is TURNED. It only decides which way you have
    /// to be facing to talk.
    /// </summary>
    [Tooltip("Which way the shopkeeper is TURNED. Does not touch the sprite, which is whatever you dropped on the prefab - it only decides which way you have to be facing to talk. A merchant facing Down is spoken to from below, looking up.")]
    public Way facing = Way.Down;

    /// <summary>Leave EN or QC empty and it falls back - QC to FR, FR to EN.</summary>
    [TextArea]
    [Header("Greeting")]
    [Tooltip("Said before the shop opens. Use | to split it into pages, like a sign. Leave EN or QC empty and it falls back - QC to FR, FR to EN.")]
    public string greetingEn = "We have everything you could wish for!";
    /// <summary>
    /// Keeps values saved under the old single-field name, now read as the French text.
    /// </summary>
    [FormerlySerializedAs("greeting")]
    public string greetingFr = "Nous avons tout ce que vous désirez !";
    public string greetingQc = "";

    float inZoneAt = -1f;
    /// <summary>
    /// Same 0.15 s grace as the other talkable zones: a player standing still may not trigger every
    /// step.
    /// </summary>
    public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

    /// <summary>
    /// Enabled shopkeepers, in enable order; the first one that matches is used.
    /// </summary>
    static readonly List<ShopKeeper> all = new List<ShopKeeper>();

    void Awake()
    {
        if (GetComponent<HideWhenDead>() == null)
            gameObject.AddComponent<HideWhenDead>();
    }

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }

    /// <summary>
    /// Maps the keeper's facing to the player direction string that looks at them, e.g. Left to
    /// "right".
    /// </summary>
    static string Opposite(Way dir)
    {
        switch (dir)
        {
            case Way.Up: return "down";
            case Way.Down: return "up";
            case Way.Left: return "right";
        }
        return "left";
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other == null || other.isTrigger) return;
        if (other.GetComponentInParent<Movement>() == null) return;
        inZoneAt = Time.time;
    }

    /// <summary>
    /// The first shopkeeper you are standing at, facing them. False when
    /// there is none.
    /// </summary>
    public static bool TryUse()
    {
        // Unlike the innkeeper this does not check MenuInn.
        if (Dialog.Open || MenuShop.Open) return false;
        if (!Globals.alive) return false;

        string dir = Movement.player_anim_direction;
        foreach (ShopKeeper sk in all)
        {
            if (sk == null) continue;
            if (!sk.PlayerInZone) continue;
            if (dir != Opposite(sk.facing)) continue;
            sk.Open();
            return true;
        }
        return false;
    }

    void Open()
    {
        string greeting = Lang.Pick(greetingEn, greetingFr, greetingQc);
        // An empty greeting skips the dialog and the shop is still queued to open.
        if (!string.IsNullOrEmpty(greeting))
            Dialog.Show(greeting.Split('|'));
        // Called even with no dialog shown; the shop opens once the dialog, if any, is done.
        MenuShop.OpenAfterDialog(this);
    }
}
