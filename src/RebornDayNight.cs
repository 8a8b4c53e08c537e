using UnityEngine;
using UnityEngine.Rendering.Universal;

// Drives the day/night tint from the game clock.
//
// Uses the scene's own global Light2D if there is one, and makes its own only where
// there isn't.
public class RebornDayNight : MonoBehaviour
{
    // Pure white is "no change".
    private static readonly Color DayColour = new Color(1.00f, 1.00f, 1.00f);
    private static readonly Color SunsetColour = new Color(1.00f, 0.74f, 0.53f);
    private static readonly Color NightColour = new Color(0.40f, 0.47f, 0.74f);
    private static readonly Color MorningColour = new Color(0.87f, 0.89f, 0.95f);
    private static readonly Color RainColour = new Color(0.62f, 0.67f, 0.76f);

    // Where each time of day sits between the map's night light (0) and day light (1).
    private const float DayAmount = 1.0f;
    /// <summary>
    /// Sunset keeps about 56% of the way from night to day light, morning about 78%.
    /// </summary>
    private const float SunsetAmount = 0.556f;
    private const float NightAmount = 0f;
    private const float MorningAmount = 0.778f;
    private const float NoMapLight = 1.0f;

    /// <summary>
    /// At full rain, light drops to 55% of its value and the colour moves 55% toward the rain
    /// colour.
    /// </summary>
    private const float RainDarken = 0.45f;     // how much the rain darkens
    private const float RainDrain = 0.55f;      // how far the rain pulls the colour

    private const float Smoothing = 3f;        // per second, exponential

    private Light2D light2d;
    private Light2D spare;
    private MapConfig map;
    private bool started;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        // Skipped if a scene already holds one, so no duplicate is made.
        if (FindFirstObjectByType<RebornDayNight>() != null) return;
        var go = new GameObject("RebornDayNight");
        go.AddComponent<RebornDayNight>();
        DontDestroyOnLoad(go);
    }

    private void Awake()
    {
        // Our own is created once, here, and never moved.
        spare = GetComponent<Light2D>();
        // An existing Light2D on this object is used directly and no spare is added.
        if (spare != null) { light2d = spare; return; }

        spare = gameObject.AddComponent<Light2D>();
        spare.lightType = Light2D.LightType.Global;
        spare.intensity = NoMapLight;
        spare.color = DayColour;
        // The spare stays off until no other global light is found, so it never doubles another
        // light.
        spare.enabled = false;   // we only use it when nothing else is driving the scene
    }
    private void Choose()
    {
        // Only once a choice has been made - and never our own, which is spare until a map
        // without one of its own shows up. Without the second check the first one would
        // make the decision for good.
        if (light2d != null && light2d != spare) return;
        Light2D was = light2d;

        // Adopt a global light the scene already has rather than making a second one.
        Light2D found = null;
        foreach (var light in FindObjectsByType<Light2D>(FindObjectsSortMode.None))
        {
            if (light == null || light == spare) continue;
            if (light.lightType != Light2D.LightType.Global) continue;
            found = light;
            break;
        }

        if (found != null)
        {
            light2d = found;
            spare.enabled = false;
        }
        else
        {
            light2d = spare;
            spare.enabled = true;
        }

        // Snaps to the target on the next frame rather than easing from whatever the adopted light
        // held; the spare kept from the frame before eases on.
        if (light2d != was) started = false;    // a newly adopted light is not in the colour it is set to
    }

    private void Update()
    {
        // Outside a session the spare is turned off; an adopted scene light is left as it is.
        if (!RebornSession.Active)
        {
            if (spare != null) spare.enabled = false;
            return;
        }

        // Looked up until found; the reference stays in place until that object is destroyed.
        if (map == null) map = FindFirstObjectByType<MapConfig>();
        Choose();

        // Nothing to drive without a light.
        if (light2d == null) return;

        light2d.enabled = true;

        Color target;
        float lightTarget;

        if (map == null)
        {
            // No MapConfig (the News scene): plain day light.
            target = DayColour;
            lightTarget = NoMapLight;
        }
        else
        {
            Sample(out target, out var amount);

            lightTarget = Mathf.Lerp(map.NightLightUsed, map.DayLightUsed, amount);
            // Maps that don't darken still change intensity with the clock but keep a white tint.
            if (!map.DarkensAtNight) target = DayColour;

            // Rain goes after the time of day, so the tint fades back on its own once
            // the rain stops.
            if (map.CanRain) Weather(ref target, ref lightTarget);
        }

        if (!started)
        {
            light2d.color = target;
            light2d.intensity = lightTarget;
            started = true;
            return;
        }

        // Exponential smoothing, so the rate of change slows as it nears the target
        // rather than arriving by a hard cut.
        var t = 1f - Mathf.Exp(-Smoothing * Time.deltaTime);
        light2d.color = Color.Lerp(light2d.color, target, t);
        light2d.intensity = Mathf.Lerp(light2d.intensity, lightTarget, t);
    }

    private static void Weather(ref Color colour, ref float light)
    {
        var amount = RebornRain.Intensity;
        if (amount <= 0f) return;

        // E.g. intensity 1 at rain 0.5 becomes 1 * (1 - 0.225) = 0.775.
        light = light * (1f - RainDarken * amount);
        colour = Color.Lerp(colour, RainColour, RainDrain * amount);
    }

    // Colour and amount for the current point of the game clock.
    private static void Sample(out Color colour, out float amount)
    {
        // The day runs over one hour: day until 32 min, dusk for 3 min, night until 57 min, dawn
        // for the last 3.
        var sec = GameClock.SecondsIntoHour;

        if (sec < GameClock.DayEndsAt)
        {
            colour = DayColour;
            amount = DayAmount;
            return;
        }

        if (sec < GameClock.SunsetEndsAt)
        {
            // Each 180 s transition is split into two 90 s halves through the middle colour.
            var t = Mathf.InverseLerp(GameClock.DayEndsAt, GameClock.SunsetEndsAt, sec);

            if (t < 0.5f)    // day -> sunset
            {
                var k = t / 0.5f;
                colour = Color.Lerp(DayColour, SunsetColour, k);
                amount = Mathf.Lerp(DayAmount, SunsetAmount, k);
            }
            else             // sunset -> night
            {
                var k = (t - 0.5f) / 0.5f;
                colour = Color.Lerp(SunsetColour, NightColour, k);
                amount = Mathf.Lerp(SunsetAmount, NightAmount, k);
            }
            return;
        }

        if (sec < GameClock.NightEndsAt)
        {
            colour = NightColour;
            amount = NightAmount;
            return;
        }

        {
            // Covers 3420 s and up, reaching full day at 3600 s, where the next hour begins again
            // at day.
            var t = Mathf.InverseLerp(GameClock.NightEndsAt, GameClock.HourSeconds, sec);

            if (t < 0.5f)    // night -> morning
            {
                var k = t / 0.5f;
                colour = Color.Lerp(NightColour, MorningColour, k);
                amount = Mathf.Lerp(NightAmount, MorningAmount, k);
            }
            else             // morning -> day
            {
                var k = (t - 0.5f) / 0.5f;
                colour = Color.Lerp(MorningColour, DayColour, k);
                amount = Mathf.Lerp(MorningAmount, DayAmount, k);
            }
        }
    }
}
