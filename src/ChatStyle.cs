/// The colours players tell chat lines apart by.
///
/// Channel, speaker and words each get their own colour, and the server
/// speaks in gold, so a player can see who spoke, where, and when the game
/// itself is talking.
///
public static class ChatStyle
{
    public const string Channel = "#6FD46F"; // [channel]  green
    public const string Player = "#8FB8FF";  // speaker    blue - lifts off the dark board
    public const string Body = "#E8E8E8";
    public const string Server = "#FFD24A";  //            friendly gold
    public const string Error = "#FF6E6E";

    /// <summary>
    /// text is not escaped here; player text goes through Safe first.
    /// </summary>
    public static string In(string colour, string text)
    {
        return "<color=" + colour + ">" + text + "</color>";
    }

    /// One incoming chat line.
    public static string Said(string channel, string speaker, string words)
    {
        // An empty channel or speaker leaves that part out, so a bare line is just the coloured
        // words.
        string line = "";
        if (!string.IsNullOrEmpty(channel))
            line += In(Channel, "[" + Safe(channel) + "]") + " ";
        if (!string.IsNullOrEmpty(speaker))
            line += In(Player, Safe(speaker) + ":") + " ";
        return line + In(Body, Safe(words));
    }

    /// A player writes "<" and the whole rest of the line disappears as a tag.
    public static string Safe(string text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        // Brackets are removed, not escaped: "a<b>c" becomes "abc". Null gives "".
        return text.Replace("<", "").Replace(">", "");
    }
}
