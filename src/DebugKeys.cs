using UnityEngine;
using UnityEngine.InputSystem;

/// Debug-only function keys: attack bonus, a reward, and the language cycle.
///
/// Spawned before the first scene loads and kept across scenes. Every key
/// is inert unless Globals.debug is set.
public class DebugKeys : MonoBehaviour
{
    const int Exp = 50;
    const int Kimas = 10;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        // Spawned in every build; the Globals.debug check in Update is read each frame, so
        // flipping it at runtime takes effect.
        GameObject go = new GameObject("DebugKeys");
        go.AddComponent<DebugKeys>();
        DontDestroyOnLoad(go);
    }

    void Update()
    {
        if (!Globals.debug) return;

        Attack();
        Reward();
        Cycle();
    }

    /// F9: EN to FR to QC, and back to EN.
    static void Cycle()
    {
        if (!Keys.Pressed(Key.F9)) return;

        if (Globals.language == Language.EN) Globals.language = Language.FR;
        else if (Globals.language == Language.FR) Globals.language = Language.QC;
        else Globals.language = Language.EN;

        Debug.Log("[DebugKeys] language " + Globals.language);
    }

    /// F5 adds one point of attack, F6 fifteen.
    static void Attack()
    {
        // The bonus is added on top of stat_atk only inside MyAttack; the saved stats are
        // untouched.
        if (Keys.Pressed(Key.F5)) Combat.DebugAtkBonus += 1;
        if (Keys.Pressed(Key.F6)) Combat.DebugAtkBonus += 15;
    }

    static void Reward()
    {
        if (!Keys.Pressed(Key.F8)) return;

        Experience xp = Object.FindFirstObjectByType<Experience>();
        // The experience needs an Experience in the scene, but the Kimas are granted either way.
        if (xp != null) xp.AddXP(Exp);
        else Debug.LogWarning("[DebugKeys] F8: no Experience in the scene.");

        Globals.kimas += Kimas;
        Chat.Server("+" + Kimas + " Kimas");

        if (NetSync.instance != null) NetSync.instance.PersistNow();
    }
}
