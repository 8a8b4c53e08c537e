using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class TextStyle
{
    // Styles are named by their path inside a Resources folder, so they are
    // packed into the build and loaded on first use.
    public const string PlayerName = "Fonts & Materials/PlayerName";
    public const string Bubble = "Fonts & Materials/BubbleText";

    // A missing or unloadable style leaves the text as it was.

    static readonly Dictionary<string, Material> loaded = new Dictionary<string, Material>();

    /// <summary>
    /// Caches per path, including failed loads, so a missing style warns once and Resources is
    /// searched once per path for the whole session.
    /// </summary>
    public static void Apply(TMP_Text label, string path)
    {
        if (label == null) return;

        Material mat;
        if (!loaded.TryGetValue(path, out mat))
        {
            mat = Resources.Load<Material>(path);
            loaded[path] = mat;
            if (mat == null)
                Debug.LogWarning($"[TextStyle] no material at Resources/{path} - that text will use the font's default. It has to be inside a Resources folder to be loadable.");
        }

        // Assigning only on change avoids TextMeshPro redoing material setup every call; the
        // shared material is swapped, so no per-label copy is made.
        if (mat != null && label.fontSharedMaterial != mat)
            label.fontSharedMaterial = mat;
    }
}
