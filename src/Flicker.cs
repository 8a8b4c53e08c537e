using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Makes a Light2D flicker by jumping to a random intensity, held for a
/// random time, over and over. Attach to the Light2D itself, not its parent.
/// </summary>
public class Flicker : MonoBehaviour
{
    /// <summary>
    /// The intensity range to jump around between. A fireplace is about 1 to
    /// 5; a candle wants a much narrower band, and a dying bulb a wider one.
    /// </summary>
    [Tooltip("The intensity range to jump around between. A fireplace is about 1 to 5; a candle wants a much narrower band, and a dying bulb a wider one.")]
    public float minIntensity = 1f;
    public float maxIntensity = 5f;

    /// <summary>
    /// How long each intensity is held before jumping to a new one. A RANGE,
    /// not a fixed number - a fixed interval is a visible rhythm, and a flame
    /// has none. Fast and narrow reads as a candle, slow and wide as something
    /// about to go out.
    /// </summary>
    [Tooltip("How long each intensity is held before jumping to a new one. A RANGE, not a fixed number - a fixed interval is a visible rhythm, and a flame has none. Fast and narrow reads as a candle, slow and wide as something about to go out.")]
    public float minFlickerSeconds = 0.05f;
    public float maxFlickerSeconds = 0.15f;

    private Light2D light2d;

    void Start()
    {
        // Looked up on this object only, which is why the component must sit on the light itself.
        light2d = GetComponent<Light2D>();
        if (light2d == null)
        {
            // Disabling stops Update-driven work and keeps the coroutine from ever starting on a
            // missing light.
            Debug.LogWarning("[Flicker] no Light2D on this object - put this component on the light itself, not on its parent.", this);
            enabled = false;
            return;
        }
        StartCoroutine(Run());
    }

    /// <summary>
    /// Cycles forever until the component is disabled or destroyed; each pass picks a fresh
    /// intensity and a fresh hold time, so neither value nor rhythm repeats.
    /// </summary>
    System.Collections.IEnumerator Run()
    {
        while (true)
        {
            // Random.Range on floats includes both ends; with min above max it still returns a
            // value between the two.
            light2d.intensity = Random.Range(minIntensity, maxIntensity);
            // A new wait each pass, so a hold time changed in the inspector takes effect on the
            // next jump.
            yield return new WaitForSeconds(Random.Range(minFlickerSeconds, maxFlickerSeconds));
        }
    }
}
