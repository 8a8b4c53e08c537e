using System.Collections.Generic;

using UnityEngine;

public static class SwingHit
{
    private static ContactFilter2D filter;
    private static bool filterReady;

    private static readonly Collider2D[] found = new Collider2D[16];

    /// <summary>Finds what a swing's hitbox overlaps and reports hits on other players and enemies.</summary>
    public static void Apply(Collider2D hitbox, string attackerUid, HashSet<string> alreadyHit)
    {
        if (hitbox == null || !hitbox.enabled || string.IsNullOrEmpty(attackerUid)) return;
        // Built once and reused. Triggers are included because hurtboxes may be triggers.
        if (!filterReady) { filter = default(ContactFilter2D); filter.useTriggers = true; filterReady = true; }

        // Otherwise a swing would miss whatever stepped in front of it a moment ago.
        Physics2D.SyncTransforms();

        // The result is capped at 16 colliders. Anything beyond that is not seen by this swing.
        int n = Physics2D.OverlapBox(hitbox.bounds.center, hitbox.bounds.size, 0f, filter, found);
        for (int i = 0; i < n; i++)
        {
            if (found[i] == null) continue;
            // Grab zones sit on players but are not bodies, so they are skipped.
            if (found[i].GetComponent<BoxGrabZoneTrigger>() != null) continue;

            RemotePlayerV2 p = found[i].GetComponentInParent<RemotePlayerV2>();
            if (p != null)
            {
                // Only the local player's own swing reports a hit on another player.
                if (attackerUid != Globals.uid || p.uid == attackerUid || !Pvp.CanHit(p.pvp) || p.hp <= 0 || alreadyHit.Contains(p.uid)) continue;

                alreadyHit.Add(p.uid);                                              // so one swing is not one hit per frame it lasts
                if (NetSync.instance != null) NetSync.instance.ReportHit(p.uid);
                MainCamera.ShakeGiven();

                continue;
            }

            // Enemies are marked as hit on every screen, but only the local attacker reports the hit.
            NetEnemy e = found[i].GetComponentInParent<NetEnemy>();
            if (e == null || e.IsDead || e.untouchable) continue;
            // The shared alreadyHit set holds player uids and enemy ids, so these two kinds of id
            // must not overlap.
            if (alreadyHit.Contains(e.enemyId)) continue;

            alreadyHit.Add(e.enemyId);
            // Other clients still mark the enemy in alreadyHit, so their view of the swing
            // matches, but they do not report it.
            if (attackerUid == Globals.uid && NetSync.instance != null) NetSync.instance.ReportHit(e.enemyId);
        }
    }
}
