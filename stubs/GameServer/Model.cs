// Stand-in for the game's web server: the seed data (world.json), the JSON shapes the game's
// scripts send and read (same field names as theirs), and the combat formulae copied from Combat.cs.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
#pragma warning disable CS0649 // the seed and request fields are filled by the JSON reader

namespace GameServerStandIn
{
    // ---- seed (world.json) ----
    internal sealed class WorldSeed
    {
        public Place start = new Place();
        public List<Account> accounts = new List<Account>();
        public Dictionary<string, MapSeed> maps = new Dictionary<string, MapSeed>();
    }
    internal sealed class Place { public string map = "Town"; public float x, y; public string dir = "down"; }
    internal sealed class Account
    {
        public string nickname = "", password = "", uid = "";
        public List<Character> characters = new List<Character>();
        [JsonIgnore] public HashSet<string> tokens = new HashSet<string>();
        [JsonIgnore] public int current; // the character last in play (the older sync names no character)
    }
    internal sealed class MapSeed { public List<NpcSeed> npcs = new List<NpcSeed>(); public List<MonsterSeed> monsters = new List<MonsterSeed>(); }
    internal sealed class NpcSeed { public string id = "", name = "", dir = "down", dialogEn = "", dialogFr = "", dialogQc = ""; public int sprite; public float x, y, leash; }
    internal sealed class MonsterSeed { public string id = "", type = "", behavior = ""; public float x, y; public int hp, atk, def, respawn, exp; }

    /// A character: RebornCharacter's fields plus the stats, gear and pvp the server keeps.
    internal sealed class Character
    {
        public int noCharacter; public string name = ""; public int level = 1, exp, kimas;
        public string race = "", classe = "Guerrier", g_map = ""; public float g_pos_x, g_pos_y; public string g_pos_dir = "down";
        public int skin_sex = 1, skin_head = 1, skin_hairstyle = 1, skin_body = 1, skin_weapon = 1;
        public int currentHP, maxHP, currentMP, maxMP;
        public int stat_atk = 25, stat_def = 25, stat_mag = 25, stat_esp = 25, stat_luck = 25, stat_vit = 25, stat_points;
        public int gear_atk, gear_def, gear_mag, gear_esp, gear_luck, gear_vit;
        public int pvp;
        [JsonIgnore] public Account account;
    }

    // ---- sync request (SyncRequest in src/NetSync.cs) ----
    internal sealed class SyncRequest
    {
        public string uid = "", token = "", map = "", name = "", race = "", dir = "down", state = "idle", chat = "", music = "", talking = "";
        public int noCharacter, head, hairstyle, body, weapon, mx, my, seq, maxHp, chatSeq, boxed, team;
        public float x, y;
        public List<SyncHit> hits;
        public int save, exp, level, kimas, skin_head, skin_hairstyle, skin_body, skin_weapon, hp, mp, host;
        public List<SyncEnemy> enemies;
        public List<NetNpcState> npcs;
    }
    internal sealed class SyncHit { public string target = ""; public int player, dmg, crit; }
    internal sealed class SyncEnemy { public string id = "", dir = "", state = "", target = "", touchUid = "", splashUid = "", action = ""; public float x, y; public int seq; }

    // ---- sync answer (NetRoster and its parts) ----
    internal sealed class NetRoster
    {
        public int ok; public string host = "", heldBy = "", reason = ""; public double now;
        public NetSelf me; public int pendingExp;
        public List<NetPlayer> players = new List<NetPlayer>();
        public List<NetEnemyState> enemies = new List<NetEnemyState>();
        public List<NetNpcState> npcs = new List<NetNpcState>();
    }
    internal sealed class NetSelf
    {
        public int level, hp, dmg, dmgSeq, dmgCrit, exp, kimas;
        public int stat_atk, stat_def, stat_mag, stat_luck, stat_esp, stat_vit, stat_points;
        public int gear_atk, gear_def, gear_mag, gear_esp, gear_luck, gear_vit, pvp;
    }
    internal sealed class NetPlayer
    {
        public string uid = "", name = "", race = "", dir = "down", state = "idle", chat = "", music = "", heldBy = "", talking = "";
        public int head, hairstyle, body, weapon, mx, my, seq, hp, maxHp, dmg, dmgSeq, chatSeq, boxed, pvp, team;
        public float x, y;
    }
    internal sealed class NetEnemyState
    {
        public string id = "", type = "", dir = "down", state = "idle", target = "", touch = "", splash = "", attackers = "", behavior = "", action = "";
        public float homeX, homeY, x, y;
        public int seq, respawnIn, respawnSeconds, hp, maxHp, dmg, dmgSeq, dmgCrit, atk, def, actionSeq;
    }
    internal sealed class NetNpcState
    {
        public string id = "", dir = "down", homeDir = "down", name = "", dialogEn = "", dialogFr = "", dialogQc = "";
        public int sprite, full; public float x, y, homeX, homeY, leash;
    }

    // ---- party, guild, ctf, older sync ----
    internal sealed class PartyMember
    {
        public int noCharacter; public string name = "", race = "", classe = "", g_map = "";
        public int level, skin_head, skin_hairstyle, skin_body, currentHP, maxHP, currentMP, maxMP;
    }
    internal sealed class PartyState { public int ok, party_id; public string invitedBy = "", message = ""; public List<PartyMember> members = new List<PartyMember>(); }
    internal sealed class GuildMember { public string name = "", classe = ""; public int level; }
    internal sealed class GuildState
    {
        public int ok, guild_id, isLeader; public string name = "", leader = "", appliedTo = "", message = "";
        public List<GuildMember> members = new List<GuildMember>(), applicants = new List<GuildMember>();
    }
    internal sealed class CTFState { public string state = "waiting"; public int blueReady, redReady; }
    internal sealed class PlayerData
    {
        public string uid = "", name = "", g_pos_dir = "down", race = ""; public float g_pos_x, g_pos_y;
        public int skin_head, skin_body, skin_hairstyle, skin_weapon;
    }
    internal sealed class PlayerDataList { public List<PlayerData> players = new List<PlayerData>(); }
    internal sealed class CharacterList { public List<Character> characters = new List<Character>(); }

    /// The formulae of the game's Combat.cs, copied (Mathf.RoundToInt is Math.Round, Random.Range's
    /// int upper bound is exclusive).
    internal static class Combat
    {
        public const int DefensePerLevel = 2, StatBase = 25;
        public const int BaseHp = 41, HpPerLevel = 7, BaseMp = 35, MpPerLevel = 3;
        public const float VitHpPerPoint = 2f, MagMpPerPoint = 2f, DefPointValue = 0.4f;
        static readonly Random rng = new Random();
        static int Round(float f) { return (int)Math.Round(f); }

        public static int MaxHp(int level, int vit = StatBase) { return Math.Max(1, BaseHp + level * HpPerLevel + Round((vit - StatBase) * VitHpPerPoint)); }
        public static int MaxMp(int level, int mag = StatBase) { return BaseMp + level * MpPerLevel + Round((mag - StatBase) * MagMpPerPoint); }
        public static int PlayerDefense(int level, int statDef, int gearDef) { return level * DefensePerLevel + Round((statDef + gearDef) * DefPointValue); }

        public static int Damage(int attack, int defense)
        {
            if (attack < 1) attack = 1;
            if (defense < 0) defense = 0;
            int core = Round((attack * attack) / (float)(attack + defense));
            int swing = Math.Max(1, Round(core * 0.12f));
            return Math.Max(1, core + rng.Next(-swing, swing + 1));
        }
    }
}
