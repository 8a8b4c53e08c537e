/// <summary>
/// The loading screen between maps. A map sets close once it has placed the player.
/// </summary>
public static class Loading
{
    public static bool close;
}
