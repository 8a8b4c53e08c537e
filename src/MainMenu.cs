/// <summary>
/// The in-game menu. While it is open nothing else takes the keys.
/// </summary>
public static class MainMenu
{
    public static bool Open;
}
