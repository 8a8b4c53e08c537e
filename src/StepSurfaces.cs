using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// What the ground is made of, read from the name of the floor tile under a cell, and the step
/// sound for each kind. Standing in a WaterZone is water whatever the tile says.
/// </summary>
public static class StepSurfaces
{
    public enum Surface { None, Grass, Dirt, Sand, Stone, Wood, Water }

    static Tilemap floor;

    /// <summary>The surface at a cell of Map/Grid/Floor; None where there is no tile, or no floor.</summary>
    public static Surface Ground(Vector3Int cell)
    {
        if (WaterZone.Inside) return Surface.Water;
        if (floor == null)
        {
            // Looked up again after a map change, when the old floor is gone.
            GameObject go = GameObject.Find("Map/Grid/Floor");
            if (go == null) return Surface.None;
            floor = go.GetComponent<Tilemap>();
            if (floor == null) return Surface.None;
        }
        TileBase tile = floor.GetTile(cell);
        return tile == null ? Surface.None : FromName(tile.name.ToLowerInvariant());
    }

    // Tiles are named after what they show, in French or English; anything unnamed is dirt.
    static Surface FromName(string n)
    {
        if (n.Contains("water") || n.Contains("eau")) return Surface.Water;
        if (n.Contains("grass") || n.Contains("herbe")) return Surface.Grass;
        if (n.Contains("sand") || n.Contains("sable")) return Surface.Sand;
        if (n.Contains("wood") || n.Contains("bois") || n.Contains("plancher") || n.Contains("interieur")) return Surface.Wood;
        if (n.Contains("stone") || n.Contains("pierre") || n.Contains("pave") || n.Contains("roche")) return Surface.Stone;
        return Surface.Dirt;
    }

    /// <summary>The step sound's name under Sounds/, e.g. step_grass.</summary>
    public static string Clip(Surface surface)
    {
        return "step_" + surface.ToString().ToLowerInvariant();
    }
}
