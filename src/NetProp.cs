using UnityEngine;

/// <summary>
/// Where a carried player goes: held above whoever carries them, the local player or another one.
/// </summary>
public static class NetProp
{
    /// <summary>How far above the carrier's feet the carried one rides.</summary>
    const float Lift = 0.9f;
    /// <summary>How far forward it leans toward the side the carrier faces.</summary>
    const float Lean = 0.15f;

    /// <summary>The carrier's transform: the local player for my uid, else the other player of that uid; null when not here.</summary>
    public static Transform CarrierTransform(string uid)
    {
        if (string.IsNullOrEmpty(uid)) return null;
        if (uid == Globals.uid)
        {
            GameObject me = GameObject.Find("/Player");
            return me != null ? me.transform : null;
        }
        RemotePlayerV2 other = Remote(uid);
        return other != null ? other.transform : null;
    }

    /// <summary>The way the carrier faces; "down" when they are not here.</summary>
    public static string CarrierFacing(string uid)
    {
        if (uid == Globals.uid) return Movement.player_anim_direction;
        RemotePlayerV2 other = Remote(uid);
        OtherPlayerSetup look = other != null ? other.GetComponent<OtherPlayerSetup>() : null;
        return look != null && !string.IsNullOrEmpty(look.g_pos_dir) ? look.g_pos_dir : "down";
    }

    /// <summary>The place held above a carrier standing at carrierPos and facing that way.</summary>
    public static Vector2 Carried(Vector3 carrierPos, string facing)
    {
        float x = facing == "left" ? -Lean : facing == "right" ? Lean : 0f;
        return new Vector2(carrierPos.x + x, carrierPos.y + Lift);
    }

    static RemotePlayerV2 Remote(string uid)
    {
        foreach (RemotePlayerV2 p in Object.FindObjectsByType<RemotePlayerV2>(FindObjectsSortMode.None))
            if (p.uid == uid) return p;
        return null;
    }
}
