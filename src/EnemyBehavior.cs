using UnityEngine;

/// <summary>
/// What makes an enemy TYPE behave the way it does, added onto a bare enemy prefab.
///
/// The base behaviour - walk after the target at its `speed`, go home when calmed - stays where it
/// is (NetEnemy + EnemyChase), and one of these sits next to it only when a designer chose one for
/// this instance. Every member's default is a no-op.
///
/// Decisions are made in Think, which asks for an action through NetEnemy.RequestAction; the action
/// itself is started through Play.
/// </summary>
public abstract class EnemyBehavior : MonoBehaviour
{
    protected NetEnemy enemy;

    protected virtual void Awake()
    {
        // Null if the prefab has no NetEnemy; subclasses must handle that.
        enemy = GetComponent<NetEnemy>();
    }

    /// <summary>Called while the enemy chases its target. May call enemy.RequestAction.</summary>
    public virtual void Think(Transform target) { }

    /// <summary>Start a named action.</summary>
    public virtual void Play(string action) { }

    /// <summary>Speed this instance walks at. The default is the speed it is given, so a behaviour
    /// that does not alter walking changes nothing.</summary>
    public virtual float WalkSpeed(float normal) { return normal; }
}
