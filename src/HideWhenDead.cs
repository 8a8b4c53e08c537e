using TMPro;
using UnityEngine;

/// <summary>
/// Hides this object's sprites and texts while the player is dead, and shows them again once alive.
/// Only what was showing when it hid is shown again.
/// </summary>
public class HideWhenDead : MonoBehaviour
{
    SpriteRenderer[] sprites;
    TMP_Text[] texts;
    bool[] spriteWasOn;
    bool[] textWasOn;
    bool hidden;

    void LateUpdate()
    {
        if (hidden == !Globals.alive) return;
        hidden = !Globals.alive;

        if (hidden)
        {
            // Taken when hiding, so parts added since Awake are hidden too.
            sprites = GetComponentsInChildren<SpriteRenderer>(true);
            texts = GetComponentsInChildren<TMP_Text>(true);
            spriteWasOn = new bool[sprites.Length];
            textWasOn = new bool[texts.Length];
        }

        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] == null) continue;
            if (hidden) spriteWasOn[i] = sprites[i].enabled;
            sprites[i].enabled = !hidden && spriteWasOn[i];
        }
        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i] == null) continue;
            if (hidden) textWasOn[i] = texts[i].enabled;
            texts[i].enabled = !hidden && textWasOn[i];
        }
    }
}
