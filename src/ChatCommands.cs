using UnityEngine;

/// Slash commands typed into the chat. Each one changes a part of the look,
/// drives a party or guild, prints the help, clears the log, or quits.
///
/// Returns true when the line was a command, so the caller can keep
/// it out of the chat log.
public static class ChatCommands
{
    /// How many sprites there are in each folder, as the help lists them.
    private const int Hairstyles = 58, Bodies = 103, Hats = 44;

    /// <summary>
    /// line must not be null. Every line starting with "/" returns true, even an unknown or
    /// malformed command, so a typo never reaches the chat log.
    /// </summary>
    public static bool Run(string line)
    {
        if (!line.StartsWith("/"))
            return false;

        string verb = line;
        string arg = "";
        int space = line.IndexOf(' ');
        // Only the first space splits the line, so "/guildcreate Les Loups" keeps "Les Loups" as
        // one argument. Commands that take none ignore whatever follows.
        if (space > 0)
        {
            verb = line.Substring(0, space);
            arg = line.Substring(space + 1).Trim();
        }

        // Verbs match in any case; the argument keeps its own case.
        switch (verb.ToLowerInvariant())
        {
            // Bumping LogVersion makes ChatUI rebuild the transcript; without it the cleared lines
            // would stay on screen.
            case "/clear": Chat.Log.Clear(); Chat.LogVersion++; break;
            case "/exit": Quit(); break;

            case "/hair": Look(arg, "hairstyle", false); break;
            case "/skin": Look(arg, "body", false); break;
            case "/hat": Look(arg, "hat", true); break;

            case "/invite":
                // The usage check runs before the Reborn check, so a missing name is reported even
                // outside Reborn.
                if (arg == "") { Chat.Error("Usage: /invite nom"); break; }
                if (!Reborn()) break;
                RebornParty.Invite(arg); break;
            case "/join":
                if (!Reborn()) break;
                RebornParty.Join(); break;
            case "/leave":
                if (!Reborn()) break;
                RebornParty.Leave(); break;

            case "/guildcreate":
                if (arg == "") { Chat.Error("Usage: /guildcreate nom"); break; }
                if (!Reborn()) break;
                RebornGuild.Create(arg); break;
            case "/guildjoin":
                if (arg == "") { Chat.Error("Usage: /guildjoin nom"); break; }
                if (!Reborn()) break;
                RebornGuild.Apply(arg); break;
            case "/guildaccept":
                if (arg == "") { Chat.Error("Usage: /guildaccept nom"); break; }
                if (!Reborn()) break;
                RebornGuild.Accept(arg); break;
            case "/guildrefuse":
                if (arg == "") { Chat.Error("Usage: /guildrefuse nom"); break; }
                if (!Reborn()) break;
                RebornGuild.Refuse(arg); break;
            case "/leaveguild":
                if (!Reborn()) break;
                RebornGuild.Leave(); break;
            case "/guild":
                if (!Reborn()) break;
                RebornGuild.Describe(); break;

            case "/help": Help(); break;

            default: Chat.Error("Commande inconnue : " + verb); break;
        }
        return true;
    }

    private static void Help()
    {
        Chat.Server("/clear - vider le journal");
        Chat.Server("/exit - quitter le jeu");
        Chat.Server("/hair 1-" + Hairstyles + " - changer de coiffure");
        Chat.Server("/hat 0-" + Hats + " - changer de chapeau");
        Chat.Server("/skin 1-" + Bodies + " - changer de tenue");
        // Open the log, so the help just printed is on the screen.
        Chat.LogOpen = true;
    }

    /// Switch one part of the look now, and remember it across scenes.
    private static void Look(string arg, string folder, bool bare)
    {
        int n;
        // Zero is valid only where the part can be bare; any other number
        // must name a folder that holds sprites.
        bool okHere = int.TryParse(arg.Trim(), out n)
            && (n == 0 ? bare : n > 0 && Resources.LoadAll<Sprite>("Charsets/" + folder + "/" + n).Length > 0);
        if (!okHere)
        {
            Chat.Error("Ce numéro n'existe pas.");
            return;
        }

        string done;
        // Any folder other than hairstyle or body is treated as the hat.
        if (folder == "hairstyle") { Globals.skin_hairstyle = n; done = "Coiffure " + n + "."; }
        else if (folder == "body") { Globals.skin_body = n; done = "Tenue " + n + "."; }
        else { Globals.skin_head = n; done = n == 0 ? "Sans chapeau." : "Chapeau " + n + "."; }

        // With no root object named Player, the choice is still stored in Globals and persisted.
        GameObject player = GameObject.Find("/Player");
        Movement mv = player == null ? null : player.GetComponent<Movement>();
        if (mv != null) mv.UpdateSkin();

        if (NetSync.instance != null) NetSync.instance.PersistNow();

        Chat.Server(done);
    }

    private static bool Reborn()
    {
        if (RebornSession.Active) return true;
        Chat.Error("Les groupes n'existent que dans Reborn.");
        return false;
    }

    private static void Quit()
    {
        Application.Quit();
    }
}
