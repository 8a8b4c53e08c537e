using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A night at the inn: the innkeeper's greeting is asked as a yes/no question; yes, with the Kimas
/// for it, pays, restores hp and mp, saves, and wakes the player at the innkeeper's destination.
/// </summary>
public static class MenuInn
{
    static bool asking;

    /// <summary>True while the innkeeper's question is on screen.</summary>
    public static bool Busy { get { return asking && MatchPrompt.Open; } }

    public static void Greet(Innkeeper keeper)
    {
        asking = true;
        MatchPrompt.Ask(keeper.Greeting, () => Rest(keeper));
    }

    static void Rest(Innkeeper keeper)
    {
        asking = false;
        if (keeper == null) return;
        if (Globals.kimas < keeper.price)
        {
            Dialog.Show("Vous n'avez pas assez de Kimas.");
            return;
        }

        Globals.kimas -= keeper.price;
        Globals.currentHP = Globals.maxHP;
        Globals.currentMP = Globals.maxMP;

        // The place the next map puts the player: MapConfig reads the _save set once a character
        // has been placed, the other set on the first load.
        Globals.g_map = keeper.teleportToScene;
        Globals.g_pos_x = Globals.g_pos_x_save = keeper.coordX;
        Globals.g_pos_y = Globals.g_pos_y_save = keeper.coordY;
        Globals.g_pos_dir = Globals.g_pos_dir_save = keeper.coordDir;
        Movement.player_anim_direction = keeper.coordDir;

        if (NetSync.instance != null) NetSync.instance.PersistNow();
        SceneManager.LoadScene("Scenes/World/" + keeper.teleportToScene);
    }
}
