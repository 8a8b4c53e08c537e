using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Makes a character lose and regain opacity, together with any hats on it.
/// </summary>
public class SpriteFlash : MonoBehaviour
{
    public float baseAlpha = 1f;

    SpriteRenderer[] parts;
    Coroutine running;

    void Awake() { Refresh(); }

    public void Refresh()
    {
        parts = BodyParts(gameObject);
    }

    /// <summary>Every sprite on the character, hats included, objects named "Hitbox" left out.</summary>
    public static SpriteRenderer[] BodyParts(GameObject on)
    {
        var list = new List<SpriteRenderer>();
        foreach (var r in on.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (r == null || r.gameObject.name == "Hitbox") continue;
            list.Add(r);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Sets the alpha the character returns to, WITHOUT interrupting a blink.
    /// </summary>
    public void SetBaseAlpha(float a)
    {
        baseAlpha = a;
        if (running == null) SetAlpha(a);
    }

    public void Play(float duration, int times)
    {
        if (parts == null || parts.Length == 0) return;
        // A new blink replaces the one still running, so the two never fight over the alpha.
        if (running != null) StopCoroutine(running);
        running = StartCoroutine(Blink(duration, times));
    }

    IEnumerator Blink(float duration, int times)
    {
        // Each blink is one off half and one on half: a duration of 1 over 5 blinks gives 0.1 s
        // per half. With times at 0 the loop is skipped and only the base alpha is set.
        float half = duration / (times * 2f);
        for (int i = 0; i < times; i++)
        {
            SetAlpha(0f);
            yield return new WaitForSeconds(half);
            SetAlpha(baseAlpha);
            yield return new WaitForSeconds(half);
        }
        // Sets the base alpha again in case SetBaseAlpha changed it mid-blink; clearing running
        // lets later SetBaseAlpha calls apply at once.
        SetAlpha(baseAlpha);
        running = null;
    }

    // Deactivating the character stops the blink, which then never reaches its own finish.
    void OnDisable()
    {
        if (running == null) return;
        SetAlpha(baseAlpha);
        running = null;
    }

    void SetAlpha(float a)
    {
        foreach (var r in parts)
        {
            if (r == null) continue;
            var c = r.color;
            c.a = a;
            r.color = c;
        }
    }
}
