using UnityEngine;

// The Reborn cursor, set from a texture under Resources and put back to the system
// one when disabled.
public class RebornCursor : MonoBehaviour
{
    [Tooltip("Under Resources, no extension. For example UI/cursor")]
    public string texturePath = "UI/cursor";

    [Tooltip("The point in the image that actually clicks, in pixels from the top left.")]
    public Vector2 hotspot = Vector2.zero;

    private void OnEnable()
    {
        // A missing texture keeps the system cursor and only warns.
        var texture = Resources.Load<Texture2D>(texturePath);
        if (texture == null)
        {
            Debug.LogWarning("[Reborn] no cursor at Resources/" + texturePath + " - using the system one.");
            return;
        }
        // The hotspot must fall inside the texture for SetCursor to accept it.
        Cursor.SetCursor(texture, hotspot, CursorMode.Auto);
    }

    private void OnDisable()
    {
        // Restores the system cursor on disable, so leaving this component off does not keep the
        // custom one.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
