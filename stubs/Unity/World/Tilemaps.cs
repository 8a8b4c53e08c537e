// Part of the stand-in for the Unity engine: Grid and the Tilemap package (UnityEngine.Tilemaps).
// Tiles are kept by cell; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Grid : Behaviour
    {
        public Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase { }

    public sealed class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        Vector3Int origin, size;
        Vector3 CellToLocal(Vector3Int cell)
        {
            var g = GetComponentInParent<Grid>();
            Vector3 c = g != null ? g.cellSize : new Vector3(1f, 1f, 0f);
            return new Vector3(cell.x * c.x, cell.y * c.y, cell.z * c.z);
        }
        // Local bounds of the cells between origin and origin + size (cell size from the parent Grid, 1 without one).
        public Bounds localBounds
        {
            get
            {
                Vector3 min = CellToLocal(origin), max = CellToLocal(new Vector3Int(origin.x + size.x, origin.y + size.y, origin.z + size.z));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
        // Grows origin/size to hold the cell, as Unity does.
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { tiles.Remove(position); return; }
            tiles[position] = tile;
            if (size.x == 0 || size.y == 0 || size.z == 0) { origin = position; size = new Vector3Int(1, 1, 1); return; }
            Vector3Int mn = Vector3Int.Min(origin, position);
            Vector3Int mx = Vector3Int.Max(new Vector3Int(origin.x + size.x, origin.y + size.y, origin.z + size.z), new Vector3Int(position.x + 1, position.y + 1, position.z + 1));
            origin = mn; size = mx - mn;
        }
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) && t != null ? t : null;
    }

    public sealed class TilemapRenderer : Renderer
    {
        public override Bounds localBounds { get { var tm = GetComponent<Tilemap>(); return tm != null ? tm.localBounds : base.localBounds; } }
    }
}
