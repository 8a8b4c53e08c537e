/// <summary>
/// Player against player: a hit on another player only counts when both have it on.
/// </summary>
public static class Pvp
{
    /// <summary>The local player's own pvp flag, from the server's me.pvp.</summary>
    public static bool Mine;

    public static bool CanHit(bool theirPvp)
    {
        return Mine && theirPvp;
    }
}
