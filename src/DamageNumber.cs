using DG.Tweening;
using UnityEngine;

/// The number that floats up off a monster when the player hits it.
///
/// Built from the digit sheet, one sprite per digit, tinted by row as the
/// damage grows. It rests just above the top of the monster's sprites,
/// fades in, rises, and fades out.
public class DamageNumber : MonoBehaviour
{
    const float Duration = 0.9f;
    const float RisePixels = 22f;

    /// The number is drawn at half size.
    const float Scale = 0.5f;

    const float FadeInFraction = 0.1f;
    const float SolidUntil = 0.75f;   // fraction of Duration before the fade out

    const float HeadGapPixels = 4f;

    /// The empty rows at the top of a sprite, above its ink.
    const float EmptyHeadroomPixels = 14f;

    /// Each tint row covers this much more damage.
    const int DamagePerRow = 50;

    const int SortingOrder = 100;

    static Sprite[] digits;

    public static void Show(Transform owner, int damage)
    {
        // Zero is drawn as "0"; negative damage shows nothing.
        if (owner == null || damage < 0) return;
        if (!Globals.alive) return;

        if (digits == null) digits = Chiffres.All();
        // Fewer than ten sprites cannot hold even one row of digits.
        if (digits == null || digits.Length < 10) return;

        GameObject go = new GameObject("Damage " + damage);
        go.transform.position = SpawnPoint(owner);
        go.AddComponent<DamageNumber>().Build(damage);
    }

    /// Just above the top of every sprite the owner draws, centred on them.
    static Vector3 SpawnPoint(Transform owner)
    {
        SpriteRenderer[] renderers = owner.GetComponentsInChildren<SpriteRenderer>();
        float ppu = 16f;
        bool found = false;
        Bounds bounds = new Bounds(owner.position, Vector3.zero);

        foreach (SpriteRenderer r in renderers)
        {
            if (r == null || r.sprite == null) continue;

            // The last renderer's pixels-per-unit wins; the 16 above is used by no path, since no
            // sprite means the early return.
            ppu = r.sprite.pixelsPerUnit;
            if (!found)
            {
                bounds = r.bounds;
                found = true;
            }
            else bounds.Encapsulate(r.bounds);
        }

        if (!found) return owner.position + Vector3.up;

        // At 16 pixels per unit the top drops 0.875 units and the number rests 0.25 above. Sprites
        // shorter than the headroom clamp to their bottom.
        float top = bounds.max.y - EmptyHeadroomPixels / ppu;
        if (top < bounds.min.y) top = bounds.min.y;
        return new Vector3(bounds.center.x, top + HeadGapPixels / ppu, 0f);
    }

    void Build(int damage)
    {
        transform.localScale = Vector3.one * Scale;

        // Damage 0 to 50 is row 0, 51 to 100 row 1, and 301 upward row 6. (0 - 1) / 50 truncates
        // to 0.
        int row = Mathf.Clamp((damage - 1) / DamagePerRow, 0, Chiffres.LastColourRow);
        string text = damage.ToString();
        float ppu = digits[0].pixelsPerUnit;
        // Every glyph is spaced by the first one's width.
        float step = digits[0].rect.width / ppu;

        for (int i = 0; i < text.Length; i++)
        {
            // damage is never negative, so every character is a digit 0-9.
            Sprite glyph = Chiffres.Digit(row, text[i] - '0');
            if (glyph == null) continue;

            GameObject cell = new GameObject(text[i].ToString());
            cell.transform.SetParent(transform, false);
            // Three digits sit at -1, 0 and +1 steps, centring the number on the spawn point.
            cell.transform.localPosition = new Vector3((i - (text.Length - 1) / 2f) * step, 0f, 0f);

            SpriteRenderer sr = cell.AddComponent<SpriteRenderer>();
            sr.sprite = glyph;
            sr.sortingOrder = SortingOrder;
        }

        Float(RisePixels / ppu);
    }

    void Float(float rise)
    {
        // SetLink kills the tween when the object goes, so no tween outlives it.
        transform.DOMoveY(transform.position.y + rise, Duration).SetEase(Ease.Linear).SetLink(gameObject);

        float fadeIn = Duration * FadeInFraction;
        // With 0.9 seconds: 0.09 fade in, 0.585 solid, 0.225 fade out, ending exactly at Duration.
        float hold = Duration * SolidUntil - fadeIn;
        float fadeOut = Duration * (1f - SolidUntil);

        foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
        {
            if (sr == null) continue;

            Color c = sr.color;
            c.a = 0f;
            sr.color = c;

            Sequence seq = DOTween.Sequence().SetLink(gameObject);
            seq.Append(sr.DOFade(1f, fadeIn).SetEase(Ease.Linear));
            seq.AppendInterval(hold);
            seq.Append(sr.DOFade(0f, fadeOut).SetEase(Ease.OutQuad));
        }

        Destroy(gameObject, Duration);
    }
}
