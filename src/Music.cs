/// <summary>
/// The local player's instrument mode. While it is on, the keys play notes instead of chatting.
/// </summary>
public static class Music
{
    public static bool Active;
}
