/*
 * Tests day, night and rain by starting a server whose clock is shifted with --clock-offset to a
 * chosen moment, then entering and reading the scene's look text and state line. Some tests skip
 * the shifted server and set GameClock's time directly, or build a single object to check one
 * rule. Times are seconds since the Unix epoch. A multiple of GameClock.HourSeconds is treated as
 * the start of a day cycle, so the time of day is the time modulo HourSeconds.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// Day and night, rain, the title music, through the server's --clock-offset.
public class DayNightTests
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Real time now, in seconds since the epoch, with millisecond precision.
    /// </summary>
    static double Utc => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

    /// A server whose clock reads `epoch` now.
    static Play At(double epoch)
    {
        // The offset is the target minus now, so the server's clock reads epoch when it starts.
        // For example, a target 1000 s ahead gives an offset of 1000. Invariant formatting keeps
        // the decimal point a dot.
        return new Play("--clock-offset", (epoch - Utc).ToString(Inv));
    }

    [Fact]
    public void TheTownTurnsToNightAtEightWithItsLampsAndMusic()
    {
        // Entering takes about 3.5 s: the player arrives in the last seconds of the sunset.
        using var play = At(Math.Floor(Utc / GameClock.HourSeconds) * GameClock.HourSeconds + GameClock.SunsetEndsAt - 6);
        // Before entering, the title music plays; after entering, its look text is empty.
        Assert.Contains("| sound waitingroom playing", play.Do("look RebornTitleMusic"));
        play.Enter("alice", "alice123");
        Assert.Equal("", play.Do("look RebornTitleMusic"));
        string dusk = play.Do("state", "look Shop/Window");
        Assert.Contains(" sunset ", dusk);
        Assert.Contains("Map/Shop/Window (18.5, -12.5) | sprite window alpha 0 ", dusk);
        Assert.Equal("town", MusicPlayer.Instance.CurrentClip.name);

        // Four seconds later the sunset is over. The window glass is opaque, its lamp is on at
        // 1.75, the global light is dimmed to 0.28, and the night music plays.
        string night = play.Do("wait 4", "state", "look Shop/Window", "look Global", "look Music");
        Assert.Contains(" night ", night);
        Assert.Contains("Map/Shop/Window (18.5, -12.5) | sprite window alpha 1 ", night);
        Assert.Contains("Map/Shop/Window/Lamp (18.5, -12.5) | light on 1.75 ", night);
        Assert.Contains("Global Light 2D (0, 0) | light on 0.28 #6678BD", night);
        Assert.Contains("| sound night playing", night);
        Assert.Equal("night", MusicPlayer.Instance.CurrentClip.name);

        // The sun's shadows turned off let their masks go.
        var sun = UnityEngine.Object.FindFirstObjectByType<SunShadows>();
        // The mask is read from the private field maskWall by reflection. The later mask == null
        // goes through UnityEngine.Object equality, so it can turn true on the same reference once
        // the texture is released.
        var mask = (RenderTexture)typeof(SunShadows).GetField("maskWall", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sun);
        Assert.True(mask != null);
        sun.enabled = false;
        play.Do("wait 0.05");
        Assert.True(mask == null);
        sun.enabled = true;
    }

    [Fact]
    public void RainFallsOnTheTownSplashesAfterAWhileAndDarkensIt()
    {
        // A minute into the next shower that falls in the daytime.
        double t = Utc;
        // Each round sets the clock, finds when the next rain starts, and accepts it only if it is
        // not raining now and the rain starts before DayEndsAt - 200 within the cycle. Otherwise
        // it moves at least 600 s on and tries again.
        for (;;)
        {
            GameClock.SetServerTime(t);
            double start = t + GameClock.MinutesUntilRain() * 60;
            if (!GameClock.IsRaining && start % GameClock.HourSeconds < GameClock.DayEndsAt - 200) { t = start; break; }
            t = Math.Max(start, t) + 600;
        }
        using var play = At(t + 60);
        play.Enter("alice", "alice123");
        string early = play.Do("wait 2", "state", "look Rain");
        // A minute into the shower the rain is already full, while the floor splashes appear only
        // after several more seconds.
        Assert.Contains("rain 1.00", early);
        Assert.Contains("RebornRain/Rains/Rain droplet", early);
        Assert.DoesNotContain("Rain splash", early);

        string later = play.Do("wait 8", "look Rain", "look Global");
        Assert.Contains("| sprite rain_droplet_floor_", later);
        // During rain the global light must lie between 0.5 and 0.8 and be tinted away from white.
        var light = Regex.Match(later, @"Global Light 2D \(0, 0\) \| light on ([\d.]+) #(\w+)");
        Assert.InRange(float.Parse(light.Groups[1].Value, Inv), 0.5f, 0.8f);
        Assert.NotEqual("FFFFFF", light.Groups[2].Value);
    }

    [Fact]
    public void ShowersKeepTheirGapAndTheNextRainLineLeadsIntoOne()
    {
        // The README's recipe: "next rain in Nm" from `state`, then an offset of N*60+60.
        double t = 1.7e9;
        for (int i = 0; i < 60; i++)
        {
            GameClock.SetServerTime(t);
            if (GameClock.IsRaining) { t += 600; continue; }
            // Each round checks three things. N minutes from Describe plus one lands inside a full
            // shower. One second past start - RainMinGapSeconds is still dry. Then the loop jumps
            // past the longest shower.
            int n = int.Parse(Regex.Match(GameClock.Describe(), @"next rain in (\d+)m").Groups[1].Value);
            double start = t + GameClock.MinutesUntilRain() * 60;
            GameClock.SetServerTime(t + n * 60 + 60);
            Assert.Equal(1f, GameClock.RainAmount);
            GameClock.SetServerTime(start - GameClock.RainMinGapSeconds + 1);
            Assert.False(GameClock.IsRaining);
            t = start + GameClock.RainMaxMinutes * 60;
        }
    }

    [Fact]
    public void NoRainIndoorsAndOnlyIndoorsKeepsItsOwnLight()
    {
        var go = new GameObject("MapConfigRule");
        var map = go.AddComponent<MapConfig>();
        map.nightLight = 0.7f;
        map.kind = MapConfig.MapKind.Outside;
        Assert.True(map.CanRain && map.DarkensAtNight);
        // Outside, the shared night light of 0.28 is used and the map's own 0.7 is ignored. Only
        // interiors use their own light, and interiors neither rain nor darken.
        Assert.Equal(0.28f, map.NightLightUsed);
        map.kind = MapConfig.MapKind.Interior;
        Assert.False(map.CanRain || map.DarkensAtNight);
        Assert.Equal(0.7f, map.NightLightUsed);
        UnityEngine.Object.DestroyImmediate(go);
    }

    /// <summary>
    /// The seconds 900, 1950 and 3150 into the cycle are labelled 12:00, 19:00 and 03:00, which is
    /// 150 s per in-game hour counted from 06:00.
    /// </summary>
    [Theory]
    [InlineData(900, false, false)]   // 12:00
    [InlineData(1950, false, true)]   // 19:00: the lamps, not yet the windows
    [InlineData(3150, true, true)]    // 03:00, past midnight
    public void WindowsAndLampsLightBetweenTheirHoursAcrossMidnight(int second, bool window, bool lamp)
    {
        using var play = new Play();
        // Here the clock is set directly on GameClock after the session starts, rather than
        // through a server offset.
        GameClock.SetServerTime(Math.Floor(Utc / GameClock.HourSeconds) * GameClock.HourSeconds + second);
        var w = new GameObject("LitWindowRule");
        var glass = w.AddComponent<SpriteRenderer>();
        w.AddComponent<LitWindow>();
        var l = new GameObject("NightLightRule");
        var glow = l.AddComponent<SpriteRenderer>();
        l.AddComponent<NightLight>();
        // One frame lets both new components apply the current hour to their sprite's alpha.
        Engine.Frame();
        Assert.Equal(window ? 1f : 0f, glass.color.a);
        Assert.Equal(lamp ? 1f : 0f, glow.color.a);
    }
}
