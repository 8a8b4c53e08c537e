using UnityEngine.Networking;

/// What every request to the game's server carries besides its own fields.
public static class NetConfig
{
    /// <summary>The session token, escaped, as a query parameter to append: "&amp;token=...".</summary>
    public static string Token
    {
        get { return "&token=" + UnityWebRequest.EscapeURL(Globals.token ?? ""); }
    }
}
