/*
 * Polls Globals.alive and, on each change, swaps this character's child sprite renderers between
 * Death.Grey and the materials recorded in Awake.
 */
using UnityEngine;

// Greyscale while dead: every one of this character's own sprite parts
// switches to the greyscale material while dead and back to its own
// original material once alive again.

public class GreyWhenDead : MonoBehaviour
{
    private SpriteRenderer[] parts;
    private Material[] originals;
    private bool grey;

    private void Awake()
    {
        parts = GetComponentsInChildren<SpriteRenderer>(true);
        originals = new Material[parts.Length];

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null) continue;
            originals[i] = parts[i].sharedMaterial;
        }
    }

    private void Update()
    {
        // Only transitions act. When the shader is missing, grey is already set, so the swap isn't
        // retried until the state changes again.
        if (grey == !Globals.alive) return;
        grey = !Globals.alive;

        Material target = grey ? Death.Grey : null;
        if (grey && target == null) return; // shader not available

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null) continue;
            parts[i].sharedMaterial = grey ? target : originals[i];
        }
    }
}
