using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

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

/// <summary>
/// Another player as the server sends it: their own last request, with hp, maxHp, dmg and dmgSeq
/// from the server's state.
/// </summary>
[Serializable] public class NetPlayer
{
    public string uid;
    public string name;
    public string race;
    public int head;
    public int hairstyle;
    public int body;
    public int weapon;
    public float x;
    public float y;
    public string dir;
    public int mx;
    public int my;
    public string state;
    public int seq;
    public int hp;
    public int maxHp;
    public int dmg;
    public int dmgSeq;
    public string chat;
    public int chatSeq;
    public string music;
    public int boxed;
    public string heldBy;
    public int pvp;
    public int team;
    public string talking;
}

/// <summary>
/// One hit the local player dealt since the last request: on a player (player = 1, target their
/// uid) or a monster (player = 0, target its id).
/// </summary>
[Serializable] public class SyncHit
{
    public string target;
    public int player;
    public int dmg;
    public int crit;
}

/// <summary>
/// One monster as the host walks it. The action is sent once per wish, since each one the server
/// receives starts a new beat.
/// </summary>
[Serializable] public class SyncEnemy
{
    public string id;
    public float x;
    public float y;
    public string dir;
    public string state;
    public int seq;
    public string target;
    public string touchUid;
    public string splashUid;
    public string action;
}

/// <summary>
/// What the client sends ten times a second: where and how it is, what it said and struck, and,
/// after PersistNow, the block to save (save = 1). Enemies and npcs are only filled by the host.
/// </summary>
[Serializable] public class SyncRequest
{
    public string uid;
    public string token;
    public int noCharacter;
    public string map;
    public string name;
    public string race;
    public int head;
    public int hairstyle;
    public int body;
    public int weapon;
    public float x;
    public float y;
    public string dir;
    public int mx;
    public int my;
    public string state;
    public int seq;
    public int maxHp;
    public string chat;
    public int chatSeq;
    public string music;
    public int boxed;
    public int team;
    public string talking;
    public List<SyncHit> hits = new List<SyncHit>();

    public int save;
    public int exp;
    public int level;
    public int kimas;
    public int skin_head;
    public int skin_hairstyle;
    public int skin_body;
    public int skin_weapon;
    public int hp;
    public int mp;

    public int host;
    public List<SyncEnemy> enemies = new List<SyncEnemy>();
    public List<NetNpcState> npcs = new List<NetNpcState>();
}

/// <summary>
/// The one link with the server while a character is in play: ten times a second, one request at a
/// time, it sends the local player's state to sync.php and spreads the roster it gets back over
/// the scene (the other players, the monsters, the townspeople and the player's own numbers).
/// </summary>
public class NetSync : MonoBehaviour
{
    public static NetSync instance;

    /// <summary>Seconds between two requests.</summary>
    const float Interval = 0.1f;

    /// <summary>A player missing from this many rosters in a row is taken away.</summary>
    const int MissLimit = 3;

    /// <summary>Whether the server has made this client the one that walks the map's monsters and people.</summary>
    public bool IsHost { get; private set; }

    private bool busy;
    private float nextAt;
    private bool saveWanted;
    private bool timeTaken;
    private int seenDmgSeq = -1;
    private bool warned;

    /// <summary>The character whose first roster has been taken; its numbers are the client's after that.</summary>
    private int tookFor;
    private string tookUid = "";

    private List<SyncHit> hits = new List<SyncHit>();
    private readonly Dictionary<string, RemotePlayerV2> players = new Dictionary<string, RemotePlayerV2>();
    private readonly Dictionary<string, NetPlayer> latest = new Dictionary<string, NetPlayer>();
    private readonly Dictionary<string, NetEnemy> enemies = new Dictionary<string, NetEnemy>();
    private readonly Dictionary<string, NetNpc> npcs = new Dictionary<string, NetNpc>();
    // The action last sent for each monster, so one wish starts one beat.
    private readonly Dictionary<string, string> sentAction = new Dictionary<string, string>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        GameObject go = new GameObject("NetSync");
        go.AddComponent<NetSync>();
        DontDestroyOnLoad(go);
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>The local player (for my uid) or another one on this map; null when not here.</summary>
    public Transform FindPlayer(string uid)
    {
        if (string.IsNullOrEmpty(uid)) return null;
        if (uid == Globals.uid)
        {
            GameObject me = GameObject.Find("/Player");
            return me == null ? null : me.transform;
        }
        RemotePlayerV2 p;
        return players.TryGetValue(uid, out p) && p != null ? p.transform : null;
    }

    public bool IsPlayerAlive(string uid)
    {
        if (uid == Globals.uid) return Globals.alive;
        RemotePlayerV2 p;
        return uid != null && players.TryGetValue(uid, out p) && p != null && p.IsAlive;
    }

    /// <summary>Sends the save block (progress, look, hp and mp) with the next request.</summary>
    public void PersistNow()
    {
        saveWanted = true;
    }

    /// <summary>A hit of the local player's swing on a player (by uid) or a monster (by id), queued for the next request.</summary>
    public void ReportHit(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        RemotePlayerV2 p;
        NetEnemy e;
        bool crit;
        if (players.TryGetValue(id, out p) && p != null)
            hits.Add(new SyncHit { target = id, player = 1, dmg = Combat.MyDamageTo(p.Defense(), out crit), crit = crit ? 1 : 0 });
        else if (enemies.TryGetValue(id, out e) && e != null)
            hits.Add(new SyncHit { target = id, player = 0, dmg = Combat.MyDamageTo(e.def, out crit), crit = crit ? 1 : 0 });
    }

    /// <summary>Whether another player is talking to this townsperson.</summary>
    public bool BusyNpc(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        foreach (NetPlayer p in latest.Values)
            if (p.talking == id) return true;
        return false;
    }

    /// <summary>The names of the other players on this map.</summary>
    public List<string> RemoteNames
    {
        get
        {
            List<string> ret = new List<string>();
            foreach (NetPlayer p in latest.Values)
                if (!string.IsNullOrEmpty(p.name)) ret.Add(p.name);
            return ret;
        }
    }

    /// <summary>The names of the other players standing for that side (None: for no side).</summary>
    public List<string> NamesOnTeam(TeamZone.Side side)
    {
        List<string> ret = new List<string>();
        foreach (NetPlayer p in latest.Values)
            if (!string.IsNullOrEmpty(p.name) && p.team == (int)side) ret.Add(p.name);
        return ret;
    }

    /// <summary>A character is in play on a map of the second sync.</summary>
    static bool InPlay()
    {
        return RebornSession.charId > 0 && Globals.netVersion == 2 && MapConfig.Current != null
            && GameObject.Find("/Player") != null;
    }

    /// <summary>The map's name as MapConfig saves it: the scene's path under Scenes/World.</summary>
    static string MapName()
    {
        string path = SceneManager.GetActiveScene().path;
        if (path != null && path.StartsWith("Assets/Scenes/World/"))
            return path.Replace("Assets/Scenes/World/", "").Replace(".unity", "");
        return string.IsNullOrEmpty(Globals.g_map) ? SceneManager.GetActiveScene().name : Globals.g_map;
    }

    void Update()
    {
        if (!InPlay())
        {
            IsHost = false;
            return;
        }
        if (busy || Time.unscaledTime < nextAt) return;
        nextAt = Time.unscaledTime + Interval;
        StartCoroutine(Exchange());
    }

    IEnumerator Exchange()
    {
        busy = true;
        string map = MapName();
        bool saving = saveWanted;
        saveWanted = false;
        string body = JsonUtility.ToJson(Request(map, saving));

        using (UnityWebRequest www = UnityWebRequest.Post(RebornSession.Base + "sync.php", body, "application/json"))
        {
            yield return www.SendWebRequest();
            busy = false;

            if (www.result != UnityWebRequest.Result.Success)
            {
                // Tried again with the next request.
                if (saving) saveWanted = true;
                if (!warned) { warned = true; Debug.LogWarning("[NetSync] sync.php: " + www.error); }
                yield break;
            }
            warned = false;

            NetRoster r = null;
            try { r = JsonUtility.FromJson<NetRoster>(www.downloadHandler.text); }
            catch (ArgumentException) { }
            if (r == null || r.ok != 1)
            {
                Debug.LogWarning("[NetSync] sync refused: " + (r == null ? www.downloadHandler.text : r.reason));
                yield break;
            }
            // An answer for the map just left is not spread over the new one.
            if (!InPlay() || MapName() != map) yield break;
            Take(r);
        }
    }

    SyncRequest Request(string map, bool saving)
    {
        GameObject me = GameObject.Find("/Player");
        Movement mv = me.GetComponent<Movement>();
        SyncRequest q = new SyncRequest
        {
            uid = Globals.uid,
            token = Globals.token,
            noCharacter = RebornSession.charId,
            map = map,
            name = Globals.nickname,
            race = Globals.race,
            head = Globals.skin_head,
            hairstyle = Globals.skin_hairstyle,
            body = Globals.skin_body,
            weapon = Globals.skin_weapon,
            x = me.transform.position.x,
            y = me.transform.position.y,
            dir = Movement.player_anim_direction,
            mx = mv != null ? mv.mx : 0,
            my = mv != null ? mv.my : 0,
            state = mv != null ? mv.State : "idle",
            seq = mv != null ? mv.Seq : 0,
            maxHp = Combat.MyMaxHp(),
            chat = Chat.MyLine,
            chatSeq = Chat.Seq,
            // The local instrument mode is not part of this game yet, so no music goes out.
            music = "",
            boxed = Crate.Active ? 1 : 0,
            team = (int)TeamZone.Mine,
            talking = NetNpc.TalkingId,
            hits = hits,
            host = IsHost ? 1 : 0,
        };
        hits = new List<SyncHit>();

        if (saving)
        {
            q.save = 1;
            q.exp = Globals.exp;
            q.level = Globals.level;
            q.kimas = Globals.kimas;
            q.skin_head = Globals.skin_head;
            q.skin_hairstyle = Globals.skin_hairstyle;
            q.skin_body = Globals.skin_body;
            q.skin_weapon = Globals.skin_weapon;
            q.hp = Globals.currentHP;
            q.mp = Globals.currentMP;
        }

        if (!IsHost) return q;
        foreach (NetEnemy e in enemies.Values)
        {
            if (e == null) continue;
            // A wish goes out once; once it is cleared, the same wish may go out again.
            string sent;
            sentAction.TryGetValue(e.enemyId, out sent);
            string action = e.wantAction != "" && e.wantAction != sent ? e.wantAction : "";
            sentAction[e.enemyId] = e.wantAction;
            q.enemies.Add(new SyncEnemy
            {
                id = e.enemyId,
                x = e.transform.position.x,
                y = e.transform.position.y,
                dir = e.dir,
                state = e.state,
                seq = e.stateSeq,
                target = e.aggroUid,
                touchUid = e.touchUid,
                splashUid = e.splashUid,
                action = action,
            });
            // A droplet's hit goes out once; the server hurts that player for it.
            e.splashUid = "";
        }
        foreach (NetNpc n in npcs.Values)
            if (n != null) q.npcs.Add(n.Report());
        return q;
    }

    /// <summary>Spreads one roster over the scene.</summary>
    void Take(NetRoster r)
    {
        if (!timeTaken) { timeTaken = true; GameClock.SetServerTime(r.now); }
        IsHost = !string.IsNullOrEmpty(r.host) && r.host == Globals.uid;

        TakeMe(r);
        TakePlayers(r.players);
        TakeEnemies(r.enemies);
        TakeNpcs(r.npcs);
    }

    void TakeMe(NetRoster r)
    {
        CarriedBody.Carried = !string.IsNullOrEmpty(r.heldBy);
        NetSelf me = r.me;
        if (me == null) return;
        Pvp.Mine = me.pvp == 1;

        bool first = tookFor != RebornSession.charId || tookUid != Globals.uid;
        if (first)
        {
            tookFor = RebornSession.charId;
            tookUid = Globals.uid;
            seenDmgSeq = me.dmgSeq;
            Globals.level = me.level;
            Globals.exp = me.exp;
            Globals.kimas = me.kimas;
            Globals.stat_atk = me.stat_atk;
            Globals.stat_def = me.stat_def;
            Globals.stat_mag = me.stat_mag;
            Globals.stat_luck = me.stat_luck;
            Globals.stat_esp = me.stat_esp;
            Globals.stat_vit = me.stat_vit;
            Globals.stat_points = me.stat_points;
            Globals.gear_atk = me.gear_atk;
            Globals.gear_def = me.gear_def;
            Globals.gear_mag = me.gear_mag;
            Globals.gear_esp = me.gear_esp;
            Globals.gear_luck = me.gear_luck;
            Globals.gear_vit = me.gear_vit;
            Globals.alive = me.hp > 0;
        }
        Globals.maxHP = Combat.MyMaxHp();

        // While a save waits to go out (a revive, an inn night), this roster's hp is older than it.
        if (!saveWanted)
        {
            Globals.currentHP = me.hp;
            // Dying comes from here; living again only through a revive.
            if (me.hp <= 0) Globals.alive = false;
        }

        if (me.dmgSeq != seenDmgSeq)
        {
            seenDmgSeq = me.dmgSeq;
            Hurt(me.dmg, me.dmgCrit == 1);
        }

        if (r.pendingExp > 0)
        {
            Functions.AddXp += r.pendingExp;
            PersistNow();
        }
    }

    /// <summary>A hit the local player took: the number, the blink, the sound.</summary>
    static void Hurt(int dmg, bool crit)
    {
        GameObject me = GameObject.Find("/Player");
        if (me == null) return;
        DamageNumber.Show(me.transform, dmg);
        if (dmg <= 0) return;
        SpriteFlash flash = me.GetComponent<SpriteFlash>();
        if (flash != null) flash.Play(1f, 4);
        Sfx.Play(me, crit ? "critical" : "Hurt", 1f);
        Movement mv = me.GetComponent<Movement>();
        if (mv != null) mv.Hurt();
    }

    void TakePlayers(List<NetPlayer> list)
    {
        HashSet<string> seen = new HashSet<string>();
        if (list != null)
        {
            foreach (NetPlayer p in list)
            {
                if (p == null || string.IsNullOrEmpty(p.uid) || p.uid == Globals.uid) continue;
                seen.Add(p.uid);
                latest[p.uid] = p;
                RemotePlayerV2 rp;
                if (!players.TryGetValue(p.uid, out rp) || rp == null)
                {
                    rp = Spawn<RemotePlayerV2>("Prefabs/OtherPlayer", p.uid, p.x, p.y);
                    if (rp == null) continue;
                    players[p.uid] = rp;
                }
                rp.Receive(p, new NetAppearance
                {
                    head = p.head,
                    hairstyle = p.hairstyle,
                    body = p.body,
                    weapon = p.weapon,
                    name = p.name ?? "",
                    race = p.race ?? "",
                });
            }
        }

        List<string> gone = new List<string>();
        foreach (KeyValuePair<string, RemotePlayerV2> kv in players)
        {
            if (seen.Contains(kv.Key)) continue;
            if (kv.Value == null || ++kv.Value.misses >= MissLimit) gone.Add(kv.Key);
        }
        foreach (string uid in gone)
        {
            if (players[uid] != null) Destroy(players[uid].gameObject);
            players.Remove(uid);
            latest.Remove(uid);
        }
    }

    void TakeEnemies(List<NetEnemyState> list)
    {
        HashSet<string> seen = new HashSet<string>();
        if (list != null)
        {
            foreach (NetEnemyState s in list)
            {
                if (s == null || string.IsNullOrEmpty(s.id)) continue;
                seen.Add(s.id);
                NetEnemy e;
                if (!enemies.TryGetValue(s.id, out e) || e == null)
                {
                    e = Spawn<NetEnemy>("Prefabs/Enemy", "Enemy " + s.id, s.x, s.y);
                    if (e == null) continue;
                    e.Init(s);
                    enemies[s.id] = e;
                }
                if (IsHost) e.ApplyServerState(s);
                else e.ApplyRemote(s);
            }
        }
        Drop(enemies, seen);
    }

    void TakeNpcs(List<NetNpcState> list)
    {
        HashSet<string> seen = new HashSet<string>();
        if (list != null)
        {
            foreach (NetNpcState s in list)
            {
                if (s == null || string.IsNullOrEmpty(s.id)) continue;
                seen.Add(s.id);
                NetNpc n;
                if (!npcs.TryGetValue(s.id, out n) || n == null)
                {
                    n = Spawn<NetNpc>("Prefabs/Npc", "Npc " + s.id, s.x, s.y);
                    if (n == null) continue;
                    npcs[s.id] = n;
                }
                n.Apply(s, IsHost);
            }
        }
        Drop(npcs, seen);
    }

    /// <summary>Takes away what the roster no longer holds, and what a scene change already did.</summary>
    void Drop<T>(Dictionary<string, T> held, HashSet<string> seen) where T : MonoBehaviour
    {
        List<string> gone = new List<string>();
        foreach (KeyValuePair<string, T> kv in held)
            if (kv.Value == null || !seen.Contains(kv.Key)) gone.Add(kv.Key);
        foreach (string id in gone)
        {
            if (held[id] != null) Destroy(held[id].gameObject);
            held.Remove(id);
            sentAction.Remove(id);
        }
    }

    /// <summary>A copy of the prefab at Resources/path, named and placed; its T added if the prefab lacks it.</summary>
    static T Spawn<T>(string path, string name, float x, float y) where T : MonoBehaviour
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogError("[NetSync] no prefab at Resources/" + path);
            return null;
        }
        GameObject go = Instantiate(prefab, new Vector3(x, y, 0f), Quaternion.identity);
        go.name = name;
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
}
