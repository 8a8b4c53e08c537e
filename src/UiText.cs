using TMPro;
using UnityEngine;

public static class UiText
{
    // One place decides size, leading and spacing for text built at runtime.

    public const int FontSize = 18;
    public const float LineSpacing = 22f;
    public const float CharacterSpacing = 2f;

    /// <summary>
    /// Null labels are ignored; values overwrite whatever the label was built with, every call.
    /// </summary>
    public static void Apply(TMP_Text label)
    {
        if (label == null) return;
        label.fontSize = FontSize;
        label.lineSpacing = LineSpacing;
        label.characterSpacing = CharacterSpacing;
    }
}
