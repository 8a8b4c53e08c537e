using System;
using UnityEngine;

/// <summary>
/// The in-game clock. One real hour is one in-game day, split into day,
/// sunset, night and sunrise.
///
/// ONE CLOCK EVERYONE SHARES. The hour is computed from REAL epoch seconds,
/// so every copy of the game agrees on it with nothing ever sent. The only
/// synchronisation is reading the server's clock once to correct the
/// device's; until then the device's own UTC clock is used.
/// </summary>
public static class GameClock
{
    /// <summary>
    /// Phases run in this order inside each real hour; Current and Daylight test the bounds below
    /// in the same order.
    /// </summary>
    public enum Phase { Day, Sunset, Night, Sunrise }

    /// <summary>
    /// Day is seconds 0-1919 (32 real minutes), sunset 1920-2099 (3), night 2100-3419 (22), sunrise
    /// 3420-3599 (3). Bounds must stay ascending and below HourSeconds.
    /// </summary>
    public const int DayEndsAt   = 1920;  // sunset begins
    public const int SunsetEndsAt = 2100; // night begins
    public const int NightEndsAt = 3420;  // sunrise begins
    public const int HourSeconds = 3600;

    // ---- Shared time ----
    // The server's epoch seconds when it answered.
    // Time.realtimeSinceStartup at that moment.
    // Flag to tell if the server has given us the real time yet.
    static double serverEpochAtSync;
    static float realtimeAtSync;
    static bool synced;

    /// <summary>Called once the server's clock has answered. Until then the
    /// device's own clock is used, which is close enough for the first few
    /// seconds and is then corrected.</summary>
    public static void SetServerTime(double epochSeconds)
    {
        serverEpochAtSync = epochSeconds;
        // Keep the local timestamp with the server value, so Now can add elapsed real time without
        // asking again.
        realtimeAtSync = Time.realtimeSinceStartup;
        synced = true;
    }

    public static bool IsSynced => synced;

    // ---- Position in the cycle ----

    /// <summary>Just for the debug time jump. Added to the time locally; it never touches the server.</summary>
    public static double DebugOffsetSeconds = 0;

    public static double Now
    {
        get
        {
            // Before the first sync every copy uses its own device clock, so copies may disagree
            // on phase and rain until it arrives.
            if (!synced)
            {
                // Fallback: until the server has answered, use the device's own UTC clock.
                return (DateTime.UtcNow - new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Utc)).TotalSeconds + DebugOffsetSeconds;
            }
            // If we are synced, take the server's time, and add how many seconds have passed.
            return serverEpochAtSync + (Time.realtimeSinceStartup - realtimeAtSync) + DebugOffsetSeconds;
        }
    }

    /// <summary>Seconds into the current real hour, 0-3599.</summary>
    public static int SecondsIntoHour
    {
        get
        {
            // C# % keeps the dividend's sign, so a negative Now (for example from a large negative
            // debug offset) gives a negative remainder; the next line folds it into 0-3599.
            double s = Now % HourSeconds;
            if (s < 0) s += HourSeconds;
            return (int)s;
        }
    }

    public static Phase Current
    {
        get
        {
            int s = SecondsIntoHour;
            // Checks must stay in ascending order; each one relies on the earlier ones having
            // failed.
            if (s < DayEndsAt) return Phase.Day;
            if (s < SunsetEndsAt) return Phase.Sunset;
            if (s < NightEndsAt) return Phase.Night;
            return Phase.Sunrise;
        }
    }

    /// <summary>Whether the daytime (not night music/effects) should apply.</summary>
    public static bool IsDay
    {
        get
        {
            Phase p = Current;
            // Sunset still counts as day, so night music and night effects start only when night
            // proper begins at 2100.
            return p == Phase.Day || p == Phase.Sunset;
        }
    }

    // ---- Visuals ----

    public static float Daylight
    {
        get
        {
            int s = SecondsIntoHour;
            if (s < DayEndsAt) return 1f;
            // Linear fall over the sunset, for example second 2010, halfway through, gives 0.5.
            if (s < SunsetEndsAt) return 1f - Mathf.InverseLerp(DayEndsAt, SunsetEndsAt, s);
            if (s < NightEndsAt) return 0f;
            // Rises from 0 at 3420 to almost 1 at 3599; it reaches 1 at 0, when Day begins.
            return Mathf.InverseLerp(NightEndsAt, HourSeconds, s);
        }
    }

    // Night is black at 70%, sunset a semitransparent orange.
    static readonly Color NightTint  = new Color(0f, 0f, 0f, 178f / 255f);
    static readonly Color SunsetTint = new Color(1f, 72f / 255f, 0f, 89f / 255f);

    public static Color Tint
    {
        get
        {
            int s = SecondsIntoHour;
            // During the day, the tint is transparent.
            if (s < DayEndsAt) return new Color(0f, 0f, 0f, 0f);
            // For Sunset, we fade up to the Sunset tint for the first half of the sunset,
            // then fade to the night tint for the second half, as the sky gets darker.
            if (s < SunsetEndsAt)
            {
                float t = Mathf.InverseLerp(DayEndsAt, SunsetEndsAt, s);
                // First half of the sunset: the orange tint's alpha grows from 0 to full, for
                // example t 0.25 gives half of 89/255.
                if (t < .5f)
                {
                    Color c = SunsetTint;
                    c.a *= t / .5f;
                    return c;
                }
                // Second half: colour and alpha both move from orange to the night black.
                return Color.Lerp(SunsetTint, NightTint, (t - .5f) / .5f);
            }
            // Night returns the night tint.
            if (s < NightEndsAt) return NightTint;

            // For Sunrise, we fade from the night tint to a transparent one as the sky gets brighter.
            float u = Mathf.InverseLerp(NightEndsAt, HourSeconds, s);
            // Alpha reaches 0 at 93% of the sunrise, about 167 of its 180 seconds, so the last
            // seconds before day are already clear.
            float a = Mathf.Lerp(NightTint.a, 0f, Mathf.Clamp01(u / .93f));
            return new Color(u,u,u, a);
        }
    }

    // ---- Rain ----
    //
    // `RainChancePercent` percent of slots draw a shower of RainMinMinutes to
    // RainMaxMinutes somewhere inside the slot. A shower that would start less
    // than RainMinGapSeconds after the end of one of the previous two slots'
    // showers is dropped, so showers never run into each other. Rain is drawn
    // from the shared clock rather than rolled, so every copy agrees on
    // whether it is raining right now.
    public const int RainSlotMinutes = 10;
    /// <summary>
    /// Hash(slot, 1) % 100 is compared against this, so about this share of slots draw a shower.
    /// </summary>
    public const int RainChancePercent = 20;
    public const int RainMinMinutes = 5;
    /// <summary>
    /// A shower starts 0-599 s into its slot and lasts 300-600 s, so it ends no later than 1199 s
    /// after the slot start. It can reach into the next slot but never past it.
    /// </summary>
    public const int RainMaxMinutes = 10;
    public const int RainMinGapSeconds = 120;
    /// <summary>
    /// Seconds over which rain ramps in and out at each end of a window; a 300 s shower is at full
    /// strength for 260 s of it.
    /// </summary>
    const float RainFadeSeconds = 20f;

    /// <summary>
    /// Added to the in-game time, so the day starts at 06:00.
    /// </summary>
    public const int MidnightOffsetHours = 6;

    /// <summary>Forces full rain, for testing.</summary>
    public static bool DebugForceRain;

    /// <summary>1 while it's raining, with a short fade at either end so the
    /// screen never pops. Overlapping windows are taken by their strongest.</summary>
    public static float RainAmount
    {
        get
        {
            if (DebugForceRain) return 1f;
            double now = Now;
            // 10-minute slots are 600 s. Windows never outlast the following slot, so only this
            // slot and the previous one can cover now.
            long slotSeconds = RainSlotMinutes * 60L;
            // Two candidate windows: one that may have started in the previous
            // slot and still be running into this one, and this slot's own.
            long here = (long)Math.Floor(now / slotSeconds);
            float best = 0f;
            for (long slot = here - 1; slot <= here; slot++)
            {
                if (!RainWindow(slot, out double start, out double end)) continue;
                if (now < start || now >= end) continue;
                float fadeIn  = (float)(now - start);
                float fadeOut = (float)(end - now);
                // Strength is the distance to the nearer end over the fade time, for example 5 s
                // after the start gives 0.25.
                float a = Mathf.Clamp01(Mathf.Min(fadeIn, fadeOut) / RainFadeSeconds);
                if (a > best) best = a;
            }
            return best;
        }
    }

    /// <summary>The slot's draw, before the gap rule is applied.</summary>
    static bool RawRainWindow(long slot, out double startEpoch, out double endEpoch)
    {
        startEpoch = endEpoch = 0;
        // Salts 1, 2 and 3 give three independent draws from one slot number: rain or not, offset,
        // and length.
        if (Hash(slot, 1) % 100 >= RainChancePercent) return false;
        long slotStart = slot * RainSlotMinutes * 60L;
        double offset = Hash(slot, 2) % (ulong)(RainSlotMinutes * 60);
        int room = RainMaxMinutes - RainMinMinutes; // showers last 5..10 minutes
        // Whole minutes only: room is 5, so 6 choices, 5 to 10 minutes.
        double length = (RainMinMinutes + (double)(Hash(slot, 3) % (ulong)(room + 1))) * 60;
        startEpoch = slotStart + offset;
        endEpoch = startEpoch + length;
        return true;
    }

    /// <summary>False if the slot draws no rain, or if its window would start
    /// too soon after the end of one of the previous two slots' windows.</summary>
    static bool RainWindow(long slot, out double startEpoch, out double endEpoch)
    {
        if (!RawRainWindow(slot, out startEpoch, out endEpoch)) return false;
        // The previous two slots' windows.
        for (long gap = 1; gap <= 2; gap++)
        {
            // Two slots back is enough: a window from three slots back ends at least 601 s before
            // this slot begins, which is beyond the 120 s gap.
            if (RawRainWindow(slot - gap, out _, out double prevEnd))
            {
                // Too close to the end of that one: this slot stays dry.
                if (startEpoch - prevEnd < RainMinGapSeconds)
                {
                    // Outputs are zeroed so a rejected slot never passes on a window.
                    startEpoch = endEpoch = 0;
                    return false;
                }
            }
        }
        return true;
    }

    static ulong Hash(long value, ulong salt)
    {
        unchecked
        {
            // Deterministic mix of slot and salt, so every copy derives the same weather from the
            // same clock.
            ulong x = (ulong)value * 6364136223846793005ul + salt * 1442695040888963407ul;
            x = (x ^ (x >> 33)) * 0xff51afd7ed558ccdul;
            x = (x ^ (x >> 33)) * 0xc4ceb9fe1a85ec53ul;
            return x ^ (x >> 33);
        }
    }
    /// <summary>
    /// In-game minutes since midnight, 0-1439: the real hour stretched over a
    /// day, starting at 06:00.
    /// </summary>
    public static int GameMinutes =>
        (Mathf.FloorToInt(SecondsIntoHour / (float)HourSeconds * 24 * 60) + MidnightOffsetHours * 60) % (24 * 60);

    /// <summary>The whole clock on one line, for the HUD and the log.</summary>
    public static string Describe()
    {
        int real = SecondsIntoHour;
        int min = GameMinutes;
        string name = Current.ToString().ToLower();
        // Minutes until rain are only computed while it is dry, so this line never shows the -1
        // from MinutesUntilRain as a wait.
        string rain = IsRaining ? $"rain {RainAmount:0.00}" + (DebugForceRain ? " [forced]" : "")
                                : $"clear, next rain in {Mathf.RoundToInt(MinutesUntilRain())}m";
        return $"{min/60:00}:{min%60:00} {name}   real :{real/60:00}:{real%60:00}   {rain}   light {Daylight:0.00}"
            + (synced ? "" : "   [device clock]")
            + (DebugOffsetSeconds != 0 ? $"   [scrubbed +{Mathf.RoundToInt((float)DebugOffsetSeconds/60)}m]" : "");
    }

    /// <summary>Minutes until the next rain window starts - -1 if nothing in
    /// the next stretch qualifies, which at these odds is essentially never.</summary>
    public static float MinutesUntilRain()
    {
        double now = Now;
        long slotSeconds = RainSlotMinutes * 60L;
        long here = (long)Math.Floor(now / slotSeconds);
        // Looks 40 slots, 400 minutes, ahead. A window still running counts, and its negative wait
        // is clamped to 0.
        for (long slot = here; slot < here + 40; slot++)
            if (RainWindow(slot, out double start, out double end) && end > now)
                return (float)Math.Max(0, start - now) / 60f;
        return -1;
    }

    // ---- Weather ----

    public enum Sky { Clear, Rain }

    /// <summary>Whether any rain is falling right now.</summary>
    public static bool IsRaining => RainAmount > 0f;
    public static Sky Weather => IsRaining ? Sky.Rain : Sky.Clear;
}
