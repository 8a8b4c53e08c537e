using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A window whose glass comes up as the daylight goes.
///
/// The sprites' own alpha is what this turns: by day it is 0 and the window
/// reads as plain glass, at full night it is maxAlpha. Any Light2D under the
/// window follows the daylight the other way, at dayIntensity in full day
/// and 0 at night, and warms towards sunsetColour during the sunset.
/// </summary>
public class NightWindow : MonoBehaviour
{
    [Tooltip("Alpha of the night glass at full night. The alpha on the sprite in the scene is ignored - that is the daytime look, which is 0.")]
    [Range(0f, 1f)] public float maxAlpha = 1f;

    [Tooltip("Intensity of any Light2D under here in full daylight. Falls to 0 across the sunset and comes back across the sunrise.")]
    public float dayIntensity = 1.75f;

    [Tooltip("Light colour in plain daylight.")]
    public Color dayColour = Color.white;

    [Tooltip("Light colour at the peak of the sunset.")]
    public Color sunsetColour = new Color(1f, 0.65f, 0.35f);

    SpriteRenderer[] sprites;
    Light2D[]        lights;
    /// <summary>
    /// -1 is outside Daylight's 0-1 range, so the first Apply always runs.
    /// </summary>
    float lastLit = -1f;

    void Start()
    {
        sprites = GetComponentsInChildren<SpriteRenderer>(true);
        lights = GetComponentsInChildren<Light2D>(true);
        Apply();
    }

    void Update()
    {
        Apply();
    }

    void Apply()
    {
        // GameClock.Daylight already fades across sunset and sunrise, so the
        // glass and the light both follow it; nothing changes while it holds.
        float lit = GameClock.Daylight;
        // Daylight holds at exactly 1 or 0 through day and night, so most frames return here.
        if (lit == lastLit) return;
        lastLit = lit;
        // Glass and light move in opposite directions: halfway through the sunset the glass is
        // half of maxAlpha and the light half of dayIntensity.
        float dark = 1f - lit;
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] == null) continue;
            Color c = sprites[i].color;
            sprites[i].color = new Color(c.r, c.g, c.b, dark * maxAlpha);
        }
        Color colour = Color.Lerp(dayColour, sunsetColour, Warmth());
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null) continue;
            lights[i].intensity = lit * dayIntensity;
            lights[i].color     = colour;
        }
    }

    // 0 outside the sunset, rising to 1 over its first half and staying
    // there for the rest of it.
    float Warmth()
    {
        if (GameClock.Current != GameClock.Phase.Sunset) return 0f;
        // Second 2010, halfway through the sunset, gives 0.5 / 0.5 = 1, so the full sunset colour
        // holds for the second half.
        return Mathf.Clamp01(Mathf.InverseLerp(GameClock.DayEndsAt, GameClock.SunsetEndsAt, GameClock.SecondsIntoHour) / 0.5f);
    }
}
