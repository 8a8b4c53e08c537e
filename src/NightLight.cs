using UnityEngine;
using UnityEngine.Rendering.Universal;
using DG.Tweening;

/// <summary>
/// A light that only exists at night - lanterns, the street lamps, shopfront
/// glow - for maps where a daytime Light2D ought to be off when the sun is up.
///
/// Between onHour and offHour (in-game) its sprites fade back to the alpha
/// they have in the scene and its Light2Ds to the intensity they have in the
/// scene; the rest of the time both fade to zero.
/// </summary>
public class NightLight : MonoBehaviour
{
    [Tooltip("In-game hour the light comes on, 0-23.")]
    public int onHour = 19;
    [Tooltip("In-game hour it goes out, 0-23.")]
    public int offHour = 6;
    [Tooltip("Seconds to fade in or out.")]
    public float fadeSeconds = 0.5f;
    [Tooltip("Draw over the night tint, so the light itself never gets darkened.")]
    public bool ignoreNightTint = true;

    SpriteRenderer[] sprites;
    /// <summary>
    /// Scene values captured at Start are the lit look, so the scene must be saved with lamps in
    /// their lit state.
    /// </summary>
    float[]          spriteAlpha;   // restored on the way up
    Light2D[] lights;
    float[]   lightIntensity;
    bool      lit; // what is actually showing, not what the clock says

    void Start()
    {
        sprites = GetComponentsInChildren<SpriteRenderer>(true);
        spriteAlpha = new float[sprites.Length];
        // Captured before any change, since Apply below will overwrite the alpha.
        for (int i = 0; i < sprites.Length; i++) spriteAlpha[i] = sprites[i].color.a;

        lights = GetComponentsInChildren<Light2D>(true);
        lightIntensity = new float[lights.Length];
        for (int i = 0; i < lights.Length; i++) lightIntensity[i] = lights[i].intensity;

        // Sort the sprites above the night tint so it never darkens them.
        if (ignoreNightTint)
            for (int i = 0; i < sprites.Length; i++) sprites[i].sortingOrder = 901;

        // Defaults 19 to 6 wrap past midnight: lit from 19:00 to 05:59.
        lit = IsLitNow();
        // Instant at start, so lamps loaded at night are already on.
        Apply(instant: true);
    }

    void Update()
    {
        bool now = IsLitNow();
        if (now == lit) return;
        lit = now;
        Apply(instant: false);
    }

    void Apply(bool instant)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            float target = lit ? spriteAlpha[i] : 0f;
            Color c = sprites[i].color;
            // Kills the previous fade first, so a quick switch back never leaves two tweens on one
            // sprite.
            sprites[i].DOKill();
            if (instant) sprites[i].color = new Color(c.r, c.g, c.b, target);
            else sprites[i].DOFade(target, fadeSeconds).SetLink(gameObject);
        }
        for (int i = 0; i < lights.Length; i++)
        {
            Light2D light = lights[i];
            float target = lit ? lightIntensity[i] : 0f;
            // Tweens are targeted at the light itself, so this kill only finds the one this script
            // started.
            DOTween.Kill(light, false);
            if (instant) light.intensity = target;
            else DOTween.To(() => light.intensity, x => light.intensity = x, target, fadeSeconds)
                        .SetTarget(light).SetLink(gameObject);
        }
    }

    // Wraps at midnight, so an off hour before the on hour covers that night.
    bool IsLitNow()
    {
        int hour = GameClock.GameMinutes / 60;
        if (onHour < offHour) return hour >= onHour && hour < offHour;
        return hour >= onHour || hour < offHour;
    }
}
