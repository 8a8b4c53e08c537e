// Stand-in for the game's web server: parties, guilds and the capture-the-flag waiting rooms
// (party.php, guild.php, ctf.php), kept in memory. Player-facing sentences are French, as the game's.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
    internal sealed partial class World
    {
        readonly Dictionary<int, List<int>> parties = new Dictionary<int, List<int>>();  // party id -> characters
        readonly Dictionary<int, int> invites = new Dictionary<int, int>();              // invited -> who invited
        readonly Dictionary<int, List<string>> partyNotes = new Dictionary<int, List<string>>(), guildNotes = new Dictionary<int, List<string>>();
        readonly List<GuildRt> guilds = new List<GuildRt>();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        int nextParty = 1, nextGuild = 1;

        sealed class GuildRt { public int id, leader; public string name; public List<int> members = new List<int>(), applicants = new List<int>(); }
        sealed class Room { public string state = "waiting"; public double playingUntil; public Dictionary<int, double> standAt = new Dictionary<int, double>(), readySince = new Dictionary<int, double>(); }

        static void Note(Dictionary<int, List<string>> notes, int id, string line)
        {
            if (!notes.TryGetValue(id, out var l)) notes[id] = l = new List<string>();
            l.Add(line);
        }
        static string TakeNotes(Dictionary<int, List<string>> notes, int id, string message)
        {
            if (!notes.TryGetValue(id, out var l)) return message;
            notes.Remove(id);
            return string.Join(" ", (message == "" ? l : l.Prepend(message)));
        }
        int PartyOf(int id) => parties.FirstOrDefault(kv => kv.Value.Contains(id)).Key;

        // ---- party.php ----
        PartyState Party(string what, int id, string name)
        {
            var c = CharById(id);
            if (c == null) return new PartyState { ok = 0, message = "Personnage inconnu." };
            string msg = "";
            int pid = PartyOf(id);
            if (what == "invite")
            {
                var to = CharByName(name);
                if (name == "") msg = "Qui veux-tu inviter ?";
                else if (to == null) msg = "Personne ne s'appelle " + name + ".";
                else if (to == c) msg = "Tu ne peux pas t'inviter toi-meme.";
                else if (PartyOf(to.noCharacter) != 0) msg = to.name + " fait deja partie d'un groupe.";
                else { invites[to.noCharacter] = id; msg = "Invitation envoyee a " + to.name + "."; }
            }
            else if (what == "join")
            {
                if (!invites.TryGetValue(id, out int from) || CharById(from) == null) msg = "Personne ne t'a invite.";
                else if (pid != 0) msg = "Tu fais deja partie d'un groupe. Tape /leave d'abord.";
                else
                {
                    invites.Remove(id);
                    pid = PartyOf(from);
                    if (pid == 0) parties[pid = nextParty++] = new List<int> { from };
                    foreach (var m in parties[pid]) Note(partyNotes, m, c.name + " a rejoint le groupe.");
                    parties[pid].Add(id);
                    msg = "Tu as rejoint le groupe de " + CharById(from).name + ".";
                }
            }
            else if (what == "leave")
            {
                if (pid == 0) msg = "Tu n'es dans aucun groupe.";
                else
                {
                    var members = parties[pid];
                    members.Remove(id);
                    foreach (var m in members) Note(partyNotes, m, c.name + " a quitte le groupe.");
                    if (members.Count <= 1) { foreach (var m in members) Note(partyNotes, m, "Le groupe est dissous."); parties.Remove(pid); }
                    pid = 0;
                    msg = "Tu as quitte le groupe.";
                }
            }
            var st = new PartyState { ok = 1, party_id = pid, message = TakeNotes(partyNotes, id, msg) };
            if (invites.TryGetValue(id, out int by) && CharById(by) != null) st.invitedBy = CharById(by).name;
            if (pid != 0)
                foreach (var m in parties[pid].Select(CharById).Where(x => x != null))
                    st.members.Add(new PartyMember { noCharacter = m.noCharacter, name = m.name, level = m.level, race = m.race, classe = m.classe,
                        skin_head = m.skin_head, skin_hairstyle = m.skin_hairstyle, skin_body = m.skin_body, currentHP = m.currentHP, maxHP = m.maxHP,
                        currentMP = m.currentMP, maxMP = m.maxMP, g_map = m.g_map });
            return st;
        }

        // ---- guild.php ----
        GuildState Guild(string what, int id, string name)
        {
            var c = CharById(id);
            if (c == null) return new GuildState { ok = 0, message = "Personnage inconnu." };
            string msg = "";
            var g = guilds.FirstOrDefault(x => x.members.Contains(id));
            var named = guilds.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
            if (what == "create")
            {
                if (name == "") msg = "Donne un nom a ta guilde.";
                else if (g != null) msg = "Tu fais deja partie de la guilde " + g.name + ".";
                else if (named != null) msg = "Le nom " + named.name + " est deja pris.";
                else
                {
                    foreach (var x in guilds) x.applicants.Remove(id);
                    guilds.Add(g = new GuildRt { id = nextGuild++, name = name, leader = id, members = { id } });
                    msg = "Guilde " + name + " creee. Tu en es le chef.";
                }
            }
            else if (what == "apply")
            {
                if (g != null) msg = "Tu fais deja partie de la guilde " + g.name + ".";
                else if (named == null) msg = "Aucune guilde ne s'appelle " + name + ".";
                else
                {
                    foreach (var x in guilds) x.applicants.Remove(id);
                    named.applicants.Add(id);
                    msg = "Candidature envoyee a " + named.name + ".";
                }
            }
            else if (what == "accept" || what == "refuse")
            {
                var who = CharByName(name);
                if (g == null || g.leader != id) msg = "Seul le chef de la guilde peut repondre aux candidatures.";
                else if (who == null || !g.applicants.Contains(who.noCharacter)) msg = "Personne du nom de " + name + " n'attend de reponse.";
                else
                {
                    g.applicants.Remove(who.noCharacter);
                    if (what == "accept")
                    {
                        foreach (var m in g.members) if (m != id) Note(guildNotes, m, who.name + " rejoint la guilde.");
                        g.members.Add(who.noCharacter);
                        Note(guildNotes, who.noCharacter, "Bienvenue dans la guilde " + g.name + " !");
                        msg = who.name + " rejoint la guilde.";
                    }
                    else
                    {
                        Note(guildNotes, who.noCharacter, "La guilde " + g.name + " a refuse ta candidature.");
                        msg = "Candidature de " + who.name + " refusee.";
                    }
                }
            }
            else if (what == "leave")
            {
                if (g == null) msg = "Tu n'es dans aucune guilde.";
                else
                {
                    g.members.Remove(id);
                    msg = "Tu as quitte la guilde " + g.name + ".";
                    foreach (var m in g.members) Note(guildNotes, m, c.name + " a quitte la guilde.");
                    if (g.members.Count == 0)
                    {
                        foreach (var m in g.applicants) Note(guildNotes, m, "La guilde " + g.name + " n'existe plus.");
                        guilds.Remove(g);
                    }
                    else if (g.leader == id)
                    {
                        g.leader = g.members[0];
                        foreach (var m in g.members) Note(guildNotes, m, CharById(g.leader).name + " est le nouveau chef de la guilde.");
                    }
                    g = null;
                }
            }
            var st = new GuildState { ok = 1, message = TakeNotes(guildNotes, id, msg) };
            g = guilds.FirstOrDefault(x => x.members.Contains(id));
            var applied = guilds.FirstOrDefault(x => x.applicants.Contains(id));
            if (applied != null) st.appliedTo = applied.name;
            if (g == null) return st;
            st.guild_id = g.id; st.name = g.name; st.leader = CharById(g.leader).name; st.isLeader = g.leader == id ? 1 : 0;
            st.members = g.members.Select(CharById).Where(x => x != null).Select(x => new GuildMember { name = x.name, level = x.level, classe = x.classe }).ToList();
            if (st.isLeader == 1)
                st.applicants = g.applicants.Select(CharById).Where(x => x != null).Select(x => new GuildMember { name = x.name, level = x.level, classe = x.classe }).ToList();
            return st;
        }

        // ---- ctf.php: a side is ready while someone reported standing on it within 2 s; its
        // countdown runs 10 s; both ready and counted down: playing for 60 s, then waiting ----
        const double ReadyGrace = 2, Countdown = 10, MatchSeconds = 60;

        CTFState Ctf(int id, string roomName, string team)
        {
            double t = T;
            if (!rooms.TryGetValue(roomName, out var room)) rooms[roomName] = room = new Room();
            string tm = team.ToLowerInvariant();
            int side = tm == "1" || tm == "red" ? 1 : tm == "2" || tm == "blue" ? 2 : 0;   // TeamZone.Side: 1 Red, 2 Blue
            if (room.state == "playing" && t >= room.playingUntil) { room.state = "waiting"; room.readySince.Clear(); }
            // Looked at before and after this report, so a side left empty past the grace starts over.
            for (int pass = 0; pass < 2; pass++)
            {
                if (pass == 1 && side != 0 && CharById(id) != null) room.standAt[side] = t;
                foreach (int s in new[] { 1, 2 })
                {
                    bool ready = room.standAt.TryGetValue(s, out double at) && t - at <= ReadyGrace;
                    if (!ready) room.readySince.Remove(s);
                    else if (!room.readySince.ContainsKey(s)) room.readySince[s] = t;
                }
            }
            if (room.state == "waiting" && room.readySince.Count == 2 && room.readySince.Values.All(since => t - since >= Countdown))
            {
                room.state = "playing"; room.playingUntil = t + MatchSeconds; room.readySince.Clear();
            }
            int Left(int s) => room.state == "waiting" && room.readySince.TryGetValue(s, out double since)
                ? Math.Max(1, (int)Math.Ceiling(Countdown - (t - since))) : 0;
            return new CTFState { state = room.state, redReady = Left(1), blueReady = Left(2) };
        }
    }
}
