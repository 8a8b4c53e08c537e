using UnityEngine;

/// <summary>
/// The player's belongings and what using them does.
/// </summary>
public static class Inventory
{
    /// <summary>
    /// Brings the player back: hp to the maximum, alive again, and saved at once so the server
    /// takes the new hp instead of sending the old zero back.
    /// </summary>
    public static void Revive()
    {
        Globals.currentHP = Globals.maxHP;
        Globals.alive = true;
        if (NetSync.instance != null) NetSync.instance.PersistNow();
    }
}
