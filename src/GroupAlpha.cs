using UnityEngine;

/// <summary>
/// Names a character's sprite parts, top first, so whatever copies or fades the character as one
/// (its reflection) takes the parts in that order. Also hands out the stencil references that keep
/// one character's copies apart from another's.
/// </summary>
public class GroupAlpha : MonoBehaviour
{
    [Tooltip("Child names of the sprite parts, the one drawn on top first.")]
    public string[] layersTopFirst = new string[0];

    static int lastRef;

    /// <summary>The next stencil reference, 1 to 255 and round again (0 is the untouched stencil).</summary>
    public static int NextRef()
    {
        lastRef = lastRef % 255 + 1;
        return lastRef;
    }
}
