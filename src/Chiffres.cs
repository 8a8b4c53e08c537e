using UnityEngine;

/// The packed digit sheet at Resources/UI/chiffres.
///
/// Glyphs run PerRow to a row, '0' to '9', one row for each tint.
public static class Chiffres
{
    public const int PerRow = 10;

    /// The last row of tints.
    public const int LastColourRow = 6;

    private static Sprite[] byIndex;

    /// One glyph, or null off either end of the sheet.
    public static Sprite Digit(int row, int digit)
    {
        Sprite[] sheet = All();
        if (sheet == null) return null;

        // Row 2, digit 7 is index 27. digit must be 0-9; the check below covers only the sheet's
        // ends, so a larger digit reads the next row.
        int i = row * PerRow + digit;
        return i >= 0 && i < sheet.Length ? sheet[i] : null;
    }

    /// Every sprite, slotted into place by the number after its last
    /// underscore rather than left in naming order.
    ///
    /// "white_10" sorts before "white_2" as a string.
    public static Sprite[] All()
    {
        // Only a successful load is cached; a missing sheet is looked for again on every call.
        if (byIndex != null) return byIndex;

        Sprite[] loaded = Resources.LoadAll<Sprite>("UI/chiffres");
        if (loaded == null || loaded.Length == 0)
        {
            Debug.LogWarning("[Chiffres] no sprites at Resources/UI/chiffres");
            return null;
        }

        // Sized by sprite count. A name without a number, or with a number at or past the count,
        // is dropped and leaves its slot null.
        byIndex = new Sprite[loaded.Length];
        foreach (Sprite s in loaded)
        {
            int cut = s.name.LastIndexOf('_');
            int n;
            if (cut >= 0 && int.TryParse(s.name.Substring(cut + 1), out n) &&
                n >= 0 && n < byIndex.Length)
                byIndex[n] = s;
        }
        return byIndex;
    }
}
