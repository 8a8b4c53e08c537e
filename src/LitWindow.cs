using UnityEngine;
using UnityEngine.Rendering.Universal;
using DG.Tweening;

/// <summary>
/// A lit window that is dark by day and lit between two in-game hours,
/// 20:00 to 05:00 by default.
///
/// The glass is the day-view sprite at alpha 0; while lit it snaps to
/// maxAlpha. The lamp inside is a Light2D under this object, which fades up
/// to nightIntensity and back down to 0 together with the glass.
/// </summary>
public class LitWindow : MonoBehaviour
{
    // 20:00 to 05:00 is when windows read as lit.
    [Tooltip("In-game hour the lamp inside goes on, 0-23.")]
    public int onHour = 20;
    /// <summary>
    /// Equal on and off hours make IsLitNow true at every hour.
    /// </summary>
    [Tooltip("In-game hour it goes off again, 0-23.")]
    public int offHour = 5;

    [Tooltip("Alpha of the lit glass. The alpha on the sprite in the scene is ignored - that is the unlit daytime look, which is 0.")]
    [Range(0f, 1f)] public float maxAlpha = 1f;
    [Tooltip("Intensity any Light2D under here settles at once the lamp is on.")]
    public float nightIntensity = 1.75f;
    [Tooltip("How long the Light2D takes to come up. The sprite does not use this - it snaps.")]
    public float fadeSeconds = 0.3f;

    private SpriteRenderer[] sprites;
    private Light2D[] lights;
    private bool lit;

    private void Start()
    {
        // Inactive children are included, so parts switched off in the scene still get the lit or
        // unlit state.
        sprites = GetComponentsInChildren<SpriteRenderer>(true);
        lights = GetComponentsInChildren<Light2D>(true);
        lit = IsLitNow();
        // Instant at start, so a window that loads at night does not visibly fade up.
        Apply(instant: true);
    }

    private void Update()
    {
        bool now = IsLitNow();
        // Only a change of state triggers Apply, so tweens start once per switch and not every
        // frame.
        if (now == lit) return;
        lit = now;
        Apply(instant: false);
    }

    private void Apply(bool instant)
    {
        float a = lit ? maxAlpha : 0f;
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] == null) continue;
            Color col = sprites[i].color;
            // Only alpha changes; the sprite keeps its scene colour.
            sprites[i].color = new Color(col.r, col.g, col.b, a);
        }

        float target = lit ? nightIntensity : 0f;
        for (int i = 0; i < lights.Length; i++)
        {
            Light2D light = lights[i];
            if (light == null) continue;
            // A switch back mid-fade kills the running tween first, so two tweens never fight over
            // the intensity.
            DOTween.Kill(light, false);
            if (instant) light.intensity = target;
            else DOTween.To(() => light.intensity, x => light.intensity = x, target, fadeSeconds)
                        .SetTarget(light).SetLink(gameObject);
        }
    }

    // Wraps at midnight, so an off hour before the on hour covers that night.
    private bool IsLitNow()
    {
        int hour = GameClock.GameMinutes / 60;
        // Same-day range when on comes before off; otherwise the range wraps past midnight, for
        // example 20 to 5 lights hours 20-23 and 0-4.
        if (onHour < offHour) return hour >= onHour && hour < offHour;
        return hour >= onHour || hour < offHour;
    }
}
