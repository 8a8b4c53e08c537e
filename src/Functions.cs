using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class Functions : MonoBehaviour
{
    public static int AddXp;
    public static int AddMoney;

    /// <summary>Float as decimal, never locale: ToString() follows the
    /// machine's culture, so under a fr-* locale a position would be
    /// written "-25,0".</summary>
    public static string Num(float value)
    {
        // Invariant culture always writes a dot decimal point, e.g. -25.5 becomes "-25.5" on any
        // machine.
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The inverse, read in the invariant culture whatever the
    /// machine's locale. Empty text or text that does not parse reads as 0.
    /// </summary>
    public static float ParseNum(string text)
    {
        if (string.IsNullOrEmpty(text)) return 0f;
        // Accept "." and "," whichever was written.
        float v;
        // Turning commas into dots lets "-25,5" read as -25.5; any text with thousands separators
        // then fails to parse.
        float.TryParse(text.Replace(',', '.'),
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out v);
        // On failure TryParse leaves v at 0, which is the value returned.
        return v;
    }
}
