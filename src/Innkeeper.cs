using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An innkeeper offering a paid night's rest. The player talks to them by
/// standing in their trigger zone and facing them; that opens the inn menu.
/// PlayerInZone holds for 0.15 s after the last physics overlap with the player.
/// </summary>
public class Innkeeper : MonoBehaviour
{
    [Header("Destination")]
    [Tooltip("Path under Scenes/World/, e.g. Vesparae/Western Noxiromel/Namia/INN")]
    public string teleportToScene;
    public float coordX;
    public float coordY;
    public string coordDir = "down";

    /// <summary>
    /// What a night costs, in Kimas.
    /// </summary>
    [Tooltip("What a night costs, in Kimas.")]
    public int price = 20;

    /// <summary>
    /// Which way the innkeeper is TURNED. Does not touch the sprite, which is
    /// whatever you dropped on the prefab - it only decides which way you
    /// have to be facing to talk. Somebody facing Down is spoken to from
    /// below, looking up.
    /// </summary>
    [Tooltip("Which way the innkeeper is TURNED. Does not touch the sprite, which is whatever you dropped on the prefab - it only decides which way you have to be facing to talk. Somebody facing Down is spoken to from below, looking up.")]
    public ShopKeeper.Way facing = ShopKeeper.Way.Down;

    /// <summary>Leave EN or QC empty and it falls back - QC to FR, FR to EN.</summary>
    [Header("Greeting")]
    [Tooltip("Asked when you talk to them. {price} is replaced by the price above, so the number never has to be typed twice. Leave EN or QC empty and it falls back - QC to FR, FR to EN.")]
    public string greetingEn = "Welcome to our inn. It is only {price} Kimas a night.";
    public string greetingFr = "Bienvenue dans notre auberge. C'est seulement {price} Kimas la nuit.";
    public string greetingQc = "";

    public string Greeting
    {
        // Replaced on every read, so a price changed at run time shows in the next greeting; the
        // number is written with the machine's culture.
        get { return Lang.Pick(greetingEn, greetingFr, greetingQc).Replace("{price}", price.ToString()); }
    }
    float inZoneAt = -1f;
    /// <summary>
    /// True for 0.15 s after the last stamp; the -1 start keeps it false until the player first
    /// overlaps.
    /// </summary>
    public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

    void Awake()
    {
        // Added at run time so every innkeeper hides while the player is dead without setting it
        // up on each prefab.
        if (GetComponent<HideWhenDead>() == null)
            gameObject.AddComponent<HideWhenDead>();
    }

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }
    /// <summary>
    /// Registry of enabled innkeepers; OnDisable removes them so TryUse never walks a disabled one.
    /// </summary>
    static readonly List<Innkeeper> all = new List<Innkeeper>();

    void OnTriggerStay2D(Collider2D other)
    {
        // Trigger colliders are ignored so only a solid body counts as the player standing here.
        if (other == null || other.isTrigger) return;
        if (other.GetComponentInParent<Movement>() == null) return;
        // Stamped every physics step of overlap; leaving the zone simply lets the stamp age out.
        inZoneAt = Time.time;
    }

    /// <summary>
    /// The direction the player must face to look at someone turned this way: an innkeeper facing
    /// Down is seen from below, so the player faces "up".
    /// </summary>
    static string Opposite(ShopKeeper.Way dir)
    {
        switch (dir)
        {
            case ShopKeeper.Way.Up: return "down";
            case ShopKeeper.Way.Down: return "up";
            case ShopKeeper.Way.Left: return "right";
        }
        // Right, and any value outside the enum, fall through to "left".
        return "left";
    }

    /// <summary>
    /// The first innkeeper you are standing at, facing them, with nothing
    /// else in the way. False when there is none - the caller falls through
    /// to whatever else E meant.
    /// </summary>
    public static bool TryUse()
    {
        // Nothing starts while a dialog, shop or inn menu is up, so one key press never opens two
        // menus.
        if (Dialog.Open || MenuShop.Open || MenuInn.Busy) return false;
        if (!Globals.alive) return false;

        string dir = Movement.player_anim_direction;
        // The first match in enable order wins when two zones overlap.
        foreach (Innkeeper ik in all)
        {
            if (ik == null) continue;
            if (!ik.PlayerInZone) continue;
            if (dir != Opposite(ik.facing)) continue;
            MenuInn.Greet(ik);
            return true;
        }
        return false;
    }
}
