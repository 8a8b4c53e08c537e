using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Routes for monsters around walls, on a grid of 1-unit cells. A cell is walkable when no solid
/// collider covers it, players and monsters aside: they move, so they never close a route.
/// </summary>
public static class EnemyPath
{
    /// <summary>Cells looked at before a search gives up, so a walled-in goal costs little.</summary>
    const int MaxNodes = 400;
    /// <summary>The box tested in a cell, a little smaller than the cell so a wall's edge next door does not count.</summary>
    const float Probe = 0.8f;

    static readonly Collider2D[] found = new Collider2D[16];
    static ContactFilter2D solids;
    static bool solidsReady;

    static readonly Vector2Int[] Steps = {
        new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1),
        new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1)
    };

    public static Vector2Int Cell(Vector2 pos)
    {
        return new Vector2Int(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
    }

    public static Vector2 Centre(Vector2Int cell)
    {
        return new Vector2(cell.x + 0.5f, cell.y + 0.5f);
    }

    public static bool Walkable(Vector2Int cell)
    {
        if (!solidsReady) { solids = default(ContactFilter2D); solids.useTriggers = false; solidsReady = true; }
        int n = Physics2D.OverlapBox(Centre(cell), new Vector2(Probe, Probe), 0f, solids, found);
        for (int i = 0; i < n; i++)
        {
            Collider2D c = found[i];
            if (c == null || c.isTrigger) continue;
            if (c.GetComponentInParent<Movement>() != null) continue;
            if (c.GetComponentInParent<RemotePlayerV2>() != null) continue;
            if (c.GetComponentInParent<NetEnemy>() != null) continue;
            return false;
        }
        return true;
    }

    /// <summary>
    /// A* from the cell of `from` to the cell of `to`, eight ways without cutting a wall's corner.
    /// Fills `route` with the centres of the cells after the start, the goal's last; false, with
    /// the route empty, when there is none within MaxNodes cells.
    /// </summary>
    public static bool Find(Vector2 from, Vector2 to, List<Vector2> route)
    {
        route.Clear();
        Vector2Int start = Cell(from);
        Vector2Int goal = Cell(to);
        if (start == goal) { route.Add(Centre(goal)); return true; }

        var open = new List<Vector2Int> { start };
        var cameFrom = new Dictionary<Vector2Int, Vector2Int>();
        var cost = new Dictionary<Vector2Int, float> { { start, 0f } };
        var closed = new HashSet<Vector2Int>();
        var walkable = new Dictionary<Vector2Int, bool>();

        while (open.Count > 0 && closed.Count < MaxNodes)
        {
            // The open cell with the lowest cost plus straight-line estimate.
            int best = 0;
            float bestF = float.MaxValue;
            for (int i = 0; i < open.Count; i++)
            {
                float f = cost[open[i]] + Vector2Int.Distance(open[i], goal);
                if (f < bestF) { bestF = f; best = i; }
            }
            Vector2Int here = open[best];
            open.RemoveAt(best);
            if (here == goal) { Walk(cameFrom, start, goal, route); return true; }
            closed.Add(here);

            foreach (Vector2Int step in Steps)
            {
                Vector2Int next = here + step;
                if (closed.Contains(next)) continue;
                // The goal is where the target stands, so it counts as open whatever is there.
                if (next != goal && !Open(next, walkable)) continue;
                // A diagonal needs both sides free, or the body would scrape the corner.
                if (step.x != 0 && step.y != 0
                    && (!Open(new Vector2Int(here.x + step.x, here.y), walkable) || !Open(new Vector2Int(here.x, here.y + step.y), walkable)))
                    continue;

                float c = cost[here] + (step.x != 0 && step.y != 0 ? 1.4142f : 1f);
                float known;
                if (cost.TryGetValue(next, out known) && known <= c) continue;
                cost[next] = c;
                cameFrom[next] = here;
                if (!open.Contains(next)) open.Add(next);
            }
        }
        return false;
    }

    // Each cell is asked of the physics once per search.
    static bool Open(Vector2Int cell, Dictionary<Vector2Int, bool> seen)
    {
        bool ok;
        if (!seen.TryGetValue(cell, out ok)) seen[cell] = ok = Walkable(cell);
        return ok;
    }

    // Back from the goal to the start, then turned around.
    static void Walk(Dictionary<Vector2Int, Vector2Int> cameFrom, Vector2Int start, Vector2Int goal, List<Vector2> route)
    {
        for (Vector2Int c = goal; c != start; c = cameFrom[c]) route.Add(Centre(c));
        route.Reverse();
    }
}
