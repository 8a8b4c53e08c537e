/*
 * Holds the player's session and character state as static fields on one class: account details,
 * level and money, appearance, base stats, equipment bonuses, map position with a second saved
 * copy, and flags that gate what the player may do. Because every field is static, any script
 * reads and writes the same values without holding a reference, and the values keep across scene
 * loads.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Steamworks;
using UnityEngine.Events;
using TMPro;

public class Globals : MonoBehaviour
{
    // Account info
    [SerializeField] public static Language language = Language.FR;

    /// <summary>
    /// The language's name, lower-cased.
    /// </summary>
    public static string LanguageSuffix { get { return language.ToString().ToLower(); } }
    [SerializeField] public static string rebornVersion = "0.1.0";
    [SerializeField] public static bool characterFirstLoad = false;
    [SerializeField] public static bool debug = true;
    [SerializeField] public static int netVersion = 2;
    [SerializeField] public static string uid = "7dc4ad4508166f1bc8f2f75d826dbfaa"; // Default
    [SerializeField] public static string nickname = "?????";
    [SerializeField] public static string token = "";
    [SerializeField] public static int exp = 0;
    [SerializeField] public static int requiredExp = 0;

    [SerializeField] public static int level = 1;
    /// <summary>
    /// Kimas is the money that Innkeeper.price is counted in.
    /// </summary>
    [SerializeField] public static int kimas = 0;
    [SerializeField] public static int skin_sex = 1;
    [SerializeField] public static int skin_head = 1;
    [SerializeField] public static int skin_hairstyle = 1;
    [SerializeField] public static int skin_body = 1;
    [SerializeField] public static int skin_weapon = 1;
    [SerializeField] public static string race = "Humain-Femme";
    [SerializeField] public static string classe = "Guerrier"; // "Guerrier" = Warrior

    // Stats
    [SerializeField] public static int currentHP = 42;
    /// <summary>
    /// Current HP and MP start equal to their maximums, so a fresh session begins at full health
    /// and mana.
    /// </summary>
    [SerializeField] public static int maxHP = 42;
    [SerializeField] public static int currentMP = 38;
    [SerializeField] public static int maxMP = 38;
    /// <summary>
    /// Innkeeper.TryUse and ShopKeeper.TryUse refuse to open while this is false, and RevivalPoint
    /// draws its portal and revives on touch only while it is false.
    /// </summary>
    [SerializeField] public static bool alive = true;
    [SerializeField] public static int stat_atk = 25;
    [SerializeField] public static int stat_def = 25;
    [SerializeField] public static int stat_mag = 25;
    [SerializeField] public static int stat_esp = 25;
    [SerializeField] public static int stat_luck = 25;
    [SerializeField] public static int stat_vit = 25;
    [SerializeField] public static int stat_points = 0;
    // Equipment bonuses
    [SerializeField] public static int gear_atk = 0;
    /// <summary>
    /// Each gear_ field pairs with the stat_ field of the same suffix, kept apart from the base
    /// value; all start at 0.
    /// </summary>
    [SerializeField] public static int gear_def = 0;
    [SerializeField] public static int gear_mag = 0;
    [SerializeField] public static int gear_esp = 0;
    [SerializeField] public static int gear_luck = 0;
    [SerializeField] public static int gear_vit = 0;
    [SerializeField] public static string g_map = "";
    [SerializeField] public static float g_pos_x = 28f;
    [SerializeField] public static float g_pos_y = -25f;
    /// <summary>
    /// Uses the same lower-case direction words that ShopKeeper, Innkeeper and Sign compare against
    /// Movement.player_anim_direction.
    /// </summary>
    [SerializeField] public static string g_pos_dir = "down";

    /// <summary>
    /// A second copy of map, position and direction, starting empty and at the origin.
    /// </summary>
    [SerializeField] public static string g_map_save = "";
    [SerializeField] public static float g_pos_x_save = 0;
    [SerializeField] public static float g_pos_y_save = 0;
    [SerializeField] public static string g_pos_dir_save = "";
    [SerializeField] public static bool canOpenMenu = true;
    [SerializeField] public static bool canMove = true;
    [SerializeField] public static bool canAttack = true;
    [SerializeField] public static bool canUseItem = true;
    [SerializeField] public static bool canChat = false;

    [SerializeField] public static bool preventEverything = false;
}
