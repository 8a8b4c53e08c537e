/*
 * Holds public grab state for an object: whether it is grabbed, a GameObject to follow, and
 * whether it was spawned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using DG.Tweening;

public class Grab : MonoBehaviour
{
    public bool isGrabbed;
    public GameObject follow;

    public bool spawned;

    private void OnTriggerStay2D(Collider2D other)
    {
    }

    void FixedUpdate()
    {
    }
}
