// Stand-in for the game's web server: the whole game state in memory (accounts, characters, players
// per map, monsters, NPCs, parties, guilds, capture-the-flag rooms) and the answer of every path.
// One lock guards everything; each answer is built from this state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServerStandIn
{
    internal sealed partial class World
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true, PropertyNameCaseInsensitive = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
        };
        const double SeenSeconds = 5, HostSeconds = 2;

        readonly object gate = new object();
        readonly Stopwatch clock = Stopwatch.StartNew();
        double offset;
        WorldSeed seed;
        readonly Dictionary<string, MapRt> maps = new Dictionary<string, MapRt>();
        readonly Dictionary<string, PlayerRt> players = new Dictionary<string, PlayerRt>();   // by uid
        readonly Dictionary<string, int> pendingExp = new Dictionary<string, int>();          // by uid

        double T => clock.Elapsed.TotalSeconds;
        double Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0 + offset;

        sealed class PlayerRt
        {
            public string uid; public Character c; public string map = ""; public double joinedAt, seenAt;
            public SyncRequest last; public bool ghost; public int dmg, dmgSeq, dmgCrit;
        }
        sealed class MapRt { public string name, host = ""; public List<Monster> monsters = new List<Monster>(); public List<NetNpcState> npcs = new List<NetNpcState>(); }
        sealed class Monster
        {
            public NetEnemyState s; public int exp, lastReportSeq = int.MinValue; public double deadUntil, touchAt = -9, splashAt = -9;
            public List<string> attackers = new List<string>();
        }

        public static World Load(string path, double offset)
        {
            var w = new World { offset = offset };
            w.seed = JsonSerializer.Deserialize<WorldSeed>(File.ReadAllText(path), Json);
            foreach (var a in w.seed.accounts)
                foreach (var c in a.characters) { c.account = a; w.Fill(c); }
            foreach (var kv in w.seed.maps)
            {
                var m = new MapRt { name = kv.Key };
                foreach (var n in kv.Value.npcs)
                    m.npcs.Add(new NetNpcState { id = n.id, sprite = n.sprite, x = n.x, y = n.y, dir = n.dir, homeX = n.x, homeY = n.y, leash = n.leash,
                        homeDir = n.dir, full = 1, name = n.name, dialogEn = n.dialogEn ?? "", dialogFr = n.dialogFr ?? "", dialogQc = n.dialogQc ?? "" });
                foreach (var e in kv.Value.monsters)
                    m.monsters.Add(new Monster { exp = e.exp, s = new NetEnemyState { id = e.id, type = e.type, behavior = e.behavior ?? "", homeX = e.x, homeY = e.y,
                        x = e.x, y = e.y, hp = e.hp, maxHp = e.hp, atk = e.atk, def = e.def, respawnSeconds = e.respawn } });
                w.maps[kv.Key] = m;
            }
            return w;
        }

        /// Health and mana left at 0 in the seed start full.
        void Fill(Character c)
        {
            if (c.maxHP <= 0) c.maxHP = Combat.MaxHp(c.level, c.stat_vit + c.gear_vit);
            if (c.maxMP <= 0) c.maxMP = Combat.MaxMp(c.level, c.stat_mag + c.gear_mag);
            if (c.currentHP == 0) c.currentHP = c.maxHP;
            if (c.currentMP == 0) c.currentMP = c.maxMP;
        }

        MapRt Map(string name)
        {
            if (!maps.TryGetValue(name ?? "", out var m)) maps[name ?? ""] = m = new MapRt { name = name ?? "" };
            return m;
        }
        IEnumerable<Character> AllCharacters() => seed.accounts.SelectMany(a => a.characters);
        Character CharById(int id) => AllCharacters().FirstOrDefault(c => c.noCharacter == id);
        Character CharByName(string name) => AllCharacters().FirstOrDefault(c => string.Equals(c.name, (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        Account ByUid(string uid) => seed.accounts.FirstOrDefault(a => a.uid == uid);
        Account ByToken(string uid, string token) { var a = ByUid(uid); return a != null && !string.IsNullOrEmpty(token) && a.tokens.Contains(token) ? a : null; }
        static string Get(NameValueCollection q, string k) => (q[k] ?? "").Trim();
        static int Int(NameValueCollection q, string k) { int.TryParse(Get(q, k), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v); return v; }
        static float Float(NameValueCollection q, string k, float dflt)
        {
            return float.TryParse(Get(q, k).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : dflt;
        }
        static string Out(object o) => JsonSerializer.Serialize(o, Json);

        /// The answer for the path's last part; null for an unknown one.
        public string Answer(string page, NameValueCollection q, string post)
        {
            lock (gate)
            {
                Tick();
                switch (page)
                {
                    case "login.php": { var f = System.Web.HttpUtility.ParseQueryString(post); return Login(Get(f, "nickname"), f["password"] ?? ""); }
                    case "characters.php": return Characters(Get(q, "uid"), Get(q, "token"));
                    case "create.php": return Create(Get(q, "uid"), Get(q, "token"), Get(q, "name"), Get(q, "race"));
                    case "party.php": return Out(Party(Get(q, "do"), Int(q, "noCharacter"), Get(q, "name")));
                    case "guild.php": return Out(Guild(Get(q, "do"), Int(q, "noCharacter"), Get(q, "name")));
                    case "ctf.php": return Out(Ctf(Int(q, "noCharacter"), Get(q, "room"), Get(q, "team")));
                    case "sync.php": return Out(Sync(post));
                    case "getPlayersData": return Out(OldPlayers(q));
                    case "saveCharacterData": return OldSave(q);
                    default: return null;
                }
            }
        }

        // ---- account ----
        string Login(string nickname, string password)
        {
            var a = seed.accounts.FirstOrDefault(x => string.Equals(x.nickname, nickname, StringComparison.OrdinalIgnoreCase));
            if (a == null) return "Ce compte n'existe pas.";
            if (a.password != password) return "Mot de passe incorrect.";
            string token = Guid.NewGuid().ToString("N");
            a.tokens.Add(token);
            return "__" + a.uid + "|" + token;
        }

        string Characters(string uid, string token)
        {
            var a = ByToken(uid, token);
            var list = new CharacterList();
            if (a != null) list.characters.AddRange(a.characters);
            return Out(list);
        }

        string Create(string uid, string token, string name, string race)
        {
            var a = ByToken(uid, token);
            if (a == null) return "Session invalide, reconnecte-toi.";
            if (name == "") return "Le nom ne peut pas etre vide.";
            if (CharByName(name) != null) return "Ce nom est deja pris.";
            if (race == "") return "Choisis une race.";
            var st = seed.start;
            var c = new Character
            {
                noCharacter = AllCharacters().Select(x => x.noCharacter).DefaultIfEmpty(0).Max() + 1, name = name, race = race, level = 1,
                g_map = st.map, g_pos_x = st.x, g_pos_y = st.y, g_pos_dir = st.dir, account = a,
            };
            Fill(c);
            a.characters.Add(c);
            return "ok";
        }

        // ---- time: players seen, hosts, respawns ----
        void Tick()
        {
            double t = T;
            foreach (var uid in players.Where(kv => t - kv.Value.seenAt > SeenSeconds).Select(kv => kv.Key).ToList()) players.Remove(uid);
            foreach (var m in maps.Values)
            {
                if (!players.TryGetValue(m.host, out var h) || h.map != m.name || t - h.seenAt > HostSeconds)
                {
                    var next = players.Values.Where(p => p.map == m.name && t - p.seenAt <= HostSeconds).OrderBy(p => p.joinedAt).FirstOrDefault();
                    m.host = next == null ? "" : next.uid;
                }
                foreach (var e in m.monsters)
                {
                    var s = e.s;
                    if (s.state == "dead" && t >= e.deadUntil)
                    {
                        s.hp = s.maxHp; s.state = "idle"; s.x = s.homeX; s.y = s.homeY; s.seq++;
                        s.target = ""; s.touch = ""; s.splash = ""; e.attackers.Clear(); s.attackers = ""; s.respawnIn = 0;
                    }
                    s.respawnIn = s.state == "dead" ? (int)Math.Ceiling(e.deadUntil - t) : 0;
                }
            }
        }

        /// Puts a player on a map (leaving the one before), seen now; the map's first player hosts it.
        PlayerRt See(string uid, Character c, string map)
        {
            double t = T;
            if (!players.TryGetValue(uid, out var p) || p.c != c) { players[uid] = p = new PlayerRt { uid = uid, c = c, joinedAt = t }; }
            if (p.map != map) { p.map = map; p.joinedAt = t; }
            p.seenAt = t;
            c.account.current = c.noCharacter;
            var m = Map(map);
            if (m.host == "") m.host = uid;
            return p;
        }

        void Hurt(PlayerRt p, int dmg, bool crit)
        {
            p.c.currentHP = Math.Max(0, p.c.currentHP - dmg);
            p.dmg = dmg; p.dmgSeq++; p.dmgCrit = crit ? 1 : 0;
        }

        // ---- sync.php ----
        NetRoster Sync(string post)
        {
            SyncRequest r;
            try { r = JsonSerializer.Deserialize<SyncRequest>(post, Json); } catch (JsonException) { r = null; }
            if (r == null) return new NetRoster { ok = 0, reason = "Requete illisible.", now = Now };
            var a = ByToken(r.uid, r.token);
            if (a == null) return new NetRoster { ok = 0, reason = "Jeton invalide, reconnecte-toi.", now = Now };
            var c = a.characters.FirstOrDefault(x => x.noCharacter == r.noCharacter);
            if (c == null) return new NetRoster { ok = 0, reason = "Personnage inconnu.", now = Now };
            if (string.IsNullOrEmpty(r.map)) r.map = c.g_map;
            double t = T;
            var p = See(a.uid, c, r.map);
            p.last = r; p.ghost = false;
            var m = Map(r.map);

            if (r.save == 1)
            {
                c.exp = r.exp; c.level = Math.Max(1, r.level); c.kimas = r.kimas; c.currentHP = Math.Max(0, r.hp); c.currentMP = r.mp;
                c.skin_head = r.skin_head; c.skin_hairstyle = r.skin_hairstyle; c.skin_body = r.skin_body; c.skin_weapon = r.skin_weapon;
                c.maxMP = Combat.MaxMp(c.level, c.stat_mag + c.gear_mag);
            }
            if (r.maxHp > 0) c.maxHP = r.maxHp;
            c.g_map = r.map; c.g_pos_x = r.x; c.g_pos_y = r.y; if (!string.IsNullOrEmpty(r.dir)) c.g_pos_dir = r.dir;

            foreach (var h in r.hits ?? new List<SyncHit>())
            {
                if (h.player == 1)
                {
                    if (players.TryGetValue(h.target ?? "", out var victim) && victim != p && victim.map == m.name && victim.c.currentHP > 0
                        && c.pvp == 1 && victim.c.pvp == 1)
                        Hurt(victim, Math.Max(0, h.dmg), h.crit == 1);
                    continue;
                }
                var e = m.monsters.FirstOrDefault(x => x.s.id == h.target);
                if (e == null || e.s.state == "dead") continue;
                var s = e.s;
                s.hp -= Math.Max(0, h.dmg); s.dmg = Math.Max(0, h.dmg); s.dmgSeq++; s.dmgCrit = h.crit == 1 ? 1 : 0;
                s.target = a.uid;
                if (!e.attackers.Contains(a.uid)) e.attackers.Add(a.uid);
                s.attackers = string.Join(",", e.attackers);
                if (s.hp <= 0)
                {
                    s.hp = 0; s.state = "dead"; s.seq++; e.deadUntil = t + s.respawnSeconds; s.respawnIn = s.respawnSeconds;
                    foreach (var u in e.attackers) pendingExp[u] = (pendingExp.TryGetValue(u, out int x) ? x : 0) + e.exp;
                }
            }

            if (m.host == a.uid)
            {
                foreach (var rep in r.enemies ?? new List<SyncEnemy>())
                {
                    var e = m.monsters.FirstOrDefault(x => x.s.id == rep.id);
                    if (e == null) continue;
                    var s = e.s;
                    if (!string.IsNullOrEmpty(rep.action)) { s.action = rep.action; s.actionSeq++; }
                    // Death is the server's: a dead monster, or the host's copy still showing one, moves nowhere.
                    if (s.state == "dead" || rep.state == "dead") continue;
                    s.x = rep.x; s.y = rep.y; if (!string.IsNullOrEmpty(rep.dir)) s.dir = rep.dir;
                    if (!string.IsNullOrEmpty(rep.state)) s.state = rep.state;
                    if (rep.seq != e.lastReportSeq) { if (e.lastReportSeq != int.MinValue) s.seq++; e.lastReportSeq = rep.seq; }
                    // A hit's target stands until the host names another or calms the monster.
                    if (!string.IsNullOrEmpty(rep.target) || rep.state == "evade") s.target = rep.target ?? "";
                    s.touch = rep.touchUid ?? ""; s.splash = rep.splashUid ?? "";
                    if (s.touch != "" && t - e.touchAt >= 1 && Touch(m, s, s.touch)) e.touchAt = t;
                    if (s.splash != "" && t - e.splashAt >= 1 && Touch(m, s, s.splash)) e.splashAt = t;
                }
                foreach (var rep in r.npcs ?? new List<NetNpcState>())
                {
                    var n = m.npcs.FirstOrDefault(x => x.id == rep.id);
                    if (n == null) continue;
                    n.x = rep.x; n.y = rep.y; if (!string.IsNullOrEmpty(rep.dir)) n.dir = rep.dir;
                }
            }

            var roster = new NetRoster { ok = 1, host = m.host, now = Now, me = Self(p) };
            if (pendingExp.TryGetValue(a.uid, out int pe)) { roster.pendingExp = pe; pendingExp.Remove(a.uid); }
            foreach (var o in players.Values)
                if (o != p && o.map == m.name && !o.ghost && t - o.seenAt <= SeenSeconds) roster.players.Add(Public(o));
            roster.enemies = m.monsters.Select(e => e.s).ToList();
            roster.npcs = m.npcs;
            return roster;
        }

        /// A monster's touch on a player of the map: Damage(its atk, the player's defence).
        bool Touch(MapRt m, NetEnemyState s, string uid)
        {
            if (!players.TryGetValue(uid, out var v) || v.map != m.name || v.c.currentHP <= 0) return false;
            var c = v.c;
            Hurt(v, Combat.Damage(s.atk, Combat.PlayerDefense(c.level, c.stat_def, c.gear_def)), false);
            return true;
        }

        static NetSelf Self(PlayerRt p)
        {
            var c = p.c;
            return new NetSelf
            {
                level = c.level, hp = c.currentHP, dmg = p.dmg, dmgSeq = p.dmgSeq, dmgCrit = p.dmgCrit, exp = c.exp, kimas = c.kimas,
                stat_atk = c.stat_atk, stat_def = c.stat_def, stat_mag = c.stat_mag, stat_luck = c.stat_luck, stat_esp = c.stat_esp, stat_vit = c.stat_vit,
                stat_points = c.stat_points, gear_atk = c.gear_atk, gear_def = c.gear_def, gear_mag = c.gear_mag, gear_esp = c.gear_esp,
                gear_luck = c.gear_luck, gear_vit = c.gear_vit, pvp = c.pvp,
            };
        }

        /// What the others see of a player: the server's health, the rest from the last request
        /// (a player of the older sync: from the character's saved place and look).
        static NetPlayer Public(PlayerRt o)
        {
            var c = o.c; var r = o.last;
            var n = new NetPlayer { uid = o.uid, name = c.name, race = c.race, hp = c.currentHP, maxHp = c.maxHP, dmg = o.dmg, dmgSeq = o.dmgSeq, pvp = c.pvp };
            if (r == null)
            {
                n.head = c.skin_head; n.hairstyle = c.skin_hairstyle; n.body = c.skin_body; n.weapon = c.skin_weapon;
                n.x = c.g_pos_x; n.y = c.g_pos_y; n.dir = c.g_pos_dir ?? "down";
                return n;
            }
            if (!string.IsNullOrEmpty(r.name)) n.name = r.name;
            if (!string.IsNullOrEmpty(r.race)) n.race = r.race;
            n.head = r.head; n.hairstyle = r.hairstyle; n.body = r.body; n.weapon = r.weapon; n.x = r.x; n.y = r.y; n.dir = r.dir ?? "down";
            n.mx = r.mx; n.my = r.my; n.state = r.state ?? "idle"; n.seq = r.seq; n.chat = r.chat ?? ""; n.chatSeq = r.chatSeq;
            n.music = r.music ?? ""; n.boxed = r.boxed; n.team = r.team; n.talking = r.talking ?? "";
            return n;
        }

        // ---- the older per-map sync (CharacterData.cs, Globals.netVersion 1) ----
        PlayerDataList OldPlayers(NameValueCollection q)
        {
            var list = new PlayerDataList();
            var a = ByUid(Get(q, "uid"));
            if (a == null || a.characters.Count == 0) return list;
            string map = Get(q, "g_map");
            var c = a.characters.FirstOrDefault(x => x.noCharacter == a.current) ?? a.characters[0];
            var p = See(a.uid, c, map == "" ? c.g_map : map);
            if (p.last != null && p.last.map != p.map) p.last = null;
            p.ghost = Get(q, "currentHP") == "0";   // a dead player of the older sync is not shown to the others
            double t = T;
            foreach (var o in players.Values)
            {
                if (o == p || o.map != p.map || o.ghost || t - o.seenAt > SeenSeconds) continue;
                var n = Public(o);
                list.players.Add(new PlayerData { uid = n.uid, name = n.name, g_pos_x = n.x, g_pos_y = n.y, g_pos_dir = n.dir, skin_head = n.head,
                    skin_body = n.body, skin_hairstyle = n.hairstyle, skin_weapon = n.weapon, race = n.race });
            }
            return list;
        }

        string OldSave(NameValueCollection q)
        {
            var a = ByUid(Get(q, "uid"));
            if (a == null || a.characters.Count == 0) return "Compte inconnu.";
            var c = a.characters.FirstOrDefault(x => x.noCharacter == a.current) ?? a.characters[0];
            c.exp = Int(q, "exp"); c.level = Math.Max(1, Int(q, "level")); c.kimas = Int(q, "kimas");
            if (Get(q, "g_map") != "") c.g_map = Get(q, "g_map");
            c.g_pos_x = Float(q, "g_pos_x", c.g_pos_x); c.g_pos_y = Float(q, "g_pos_y", c.g_pos_y);
            if (Get(q, "g_pos_dir") != "") c.g_pos_dir = Get(q, "g_pos_dir");
            c.skin_sex = Int(q, "skin_sex"); c.skin_head = Int(q, "skin_head"); c.skin_hairstyle = Int(q, "skin_hairstyle");
            c.skin_body = Int(q, "skin_body"); c.skin_weapon = Int(q, "skin_weapon");
            if (Get(q, "race") != "") c.race = Get(q, "race");
            if (Get(q, "classe") != "") c.classe = Get(q, "classe");
            c.currentHP = Math.Max(0, Int(q, "currentHP")); c.maxHP = Int(q, "maxHP"); c.currentMP = Int(q, "currentMP"); c.maxMP = Int(q, "maxMP");
            var p = See(a.uid, c, c.g_map);
            if (p.last != null) p.last = null;   // the saved place is where the others see this player now
            return "ok";
        }
    }
}
