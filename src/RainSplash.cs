/*
 * Each time it is enabled, the splash picks one of two frame sequences at random and plays it at
 * frameSeconds per frame. It then returns itself to the manager. The frame table is shared by
 * every splash and loaded only once.
 */
using UnityEngine;

// The splash where a drop meets the ground. Two variants of three frames each,
// played forward and back.
public class RainSplash : MonoBehaviour
{
    private static readonly int[] VariantA = { 0, 1, 2, 1, 0 };
    /// <summary>
    /// Each sequence has five steps, so a splash lasts five times frameSeconds, which is 0.25
    /// seconds by default.
    /// </summary>
    private static readonly int[] VariantB = { 3, 4, 5, 4, 3 };

    private RebornRain manager;
    private static Sprite[] frames;
    private float frameSeconds = 0.05f;

    public void Init(RebornRain manager, float frameSeconds)
    {
        this.manager = manager;
        this.frameSeconds = frameSeconds;
    }

    private static void LoadFrames()
    {
        if (frames != null) return;

        // Once allocated, the array is never reloaded, even if the sheet held no matching sprites.
        frames = new Sprite[6];
        foreach (var sprite in Resources.LoadAll<Sprite>("Weather/rain_droplet_floor"))
        {
            // The frame number comes after the last underscore.
            var name = sprite.name.Substring(sprite.name.LastIndexOf('_') + 1);
            // Names whose suffix is not a number from 0 to 5 are ignored. An empty slot leaves the
            // previous sprite showing during that step.
            if (int.TryParse(name, out var i) && i >= 0 && i < frames.Length) frames[i] = sprite;
        }
    }

    private void OnEnable()
    {
        LoadFrames();
        var image = GetComponent<SpriteRenderer>();
        var sequence = Random.value < 0.5f ? VariantA : VariantB;
        StartCoroutine(Animate(image, sequence));
    }

    private System.Collections.IEnumerator Animate(SpriteRenderer image, int[] sequence)
    {
        foreach (var i in sequence)
        {
            if (image != null && frames[i] != null) image.sprite = frames[i];
            yield return new WaitForSeconds(frameSeconds);
        }
        manager.ReturnSplash(gameObject);
    }
}
