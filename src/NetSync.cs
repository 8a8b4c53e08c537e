using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One monster as the server sends it. The seq fields only ever matter by changing: a new dmgSeq
/// means a new hit, a new actionSeq a new beat, so the same dmg twice still counts twice.
/// </summary>
[Serializable] public class NetEnemyState
{
    public string id;
    public string type;
    public float homeX;
    public float homeY;
    public float x;
    public float y;
    public string dir;
    public string state;
    public int seq;
    public string target;
    public string touch;
    public string splash;
    public string attackers;
    public int respawnIn;
    public int respawnSeconds;
    public int hp;
    public int maxHp;
    public int dmg;
    public int dmgSeq;
    /// <summary>
    /// 1 means the hit was a critical; any other value is read as not.
    /// </summary>
    public int dmgCrit;
    public int atk;
    public int def;
    public string behavior;
    public string action;
    public int actionSeq;
}

// An object the map put in the world: a chest, a block, a lever. The id is
// where it is on this map, the type is which charset to wear.
[Serializable] public class NetPropState
{
    public string id;
    public string type;
    public float homeX;
    public float homeY;
    public float x;
    public float y;
    public string heldBy;
    public int homeIn;
    public int open;
}

// A trap the map hangs, or lays on the ground: kind says which, and x,y where
// it sits.
[Serializable] public class NetHazardState
{
    public string id;
    public string kind;
    public float x;
    public float y;
    public float left;
}

/// <summary>
/// The local player's own numbers, as the server keeps them.
/// </summary>
[Serializable] public class NetSelf
{
    public int level;
    public int hp;
    public int dmg;
    public int dmgSeq;
    public int dmgCrit;
    public int exp;
    public int kimas;
    public int stat_atk;
    public int stat_def;
    public int stat_mag;
    public int stat_luck;
    public int stat_esp;
    public int stat_vit;
    public int stat_points;
    public int gear_atk;
    public int gear_def;
    public int gear_mag;
    public int gear_esp;
    public int gear_luck;
    public int gear_vit;
    public int pvp;
}

/// <summary>
/// One townsperson. Name and dialogue are only taken when full is 1, so a record without them
/// leaves the lines already held in place.
/// </summary>
[Serializable] public class NetNpcState
{
    public string id;
    public int sprite;
    public float x;
    public float y;
    public string dir;
    public float homeX;
    public float homeY;
    /// <summary>
    /// Zero or less means the person never wanders and keeps facing homeDir.
    /// </summary>
    public float leash;
    public string homeDir;
    public int full;
    public string name;
    public string dialogEn;
    public string dialogFr;
    public string dialogQc;
}

[Serializable] public class NetEnemyList
{
    public List<NetEnemyState> enemies = new List<NetEnemyState>();
}

[Serializable] public class NetNpcList
{
    public List<NetNpcState> npcs = new List<NetNpcState>();
}

/// <summary>
/// Everything one exchange with the server returns; lists left null are not guaranteed to be empty
/// lists.
/// </summary>
[Serializable] public class NetRoster
{
    public int ok;
    public string host;
    public string heldBy;
    public string heldMap;
    public float heldX;
    public float heldY;
    public double now;

    public NetSelf me;
    public int pendingExp;
    public string pendingDrops;

    public List<NetPlayer> players;
    public List<NetEnemyState> enemies;
    public List<NetPropState> props;
    public List<NetNpcState> npcs;
    public List<NetHazardState> hazards;

    public int wasAway;

    public int released;

    public int safe;
    public string reason;

    public List<string> verdicts;

    public int fix;
    public float fixX;
    public float fixY;
}

public class NetAppearance
{
    public int head;
    public int hairstyle;
    public int body;
    public int weapon;
    public string name = "";
    public string race = "";
}
