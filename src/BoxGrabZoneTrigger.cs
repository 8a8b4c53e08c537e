using UnityEngine;

/// <summary>
/// Marks the trigger around a player where a crate can be grabbed. It is not a body, so a swing
/// passing over it hits nothing.
/// </summary>
public class BoxGrabZoneTrigger : MonoBehaviour
{
}
