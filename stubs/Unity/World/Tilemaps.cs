// Part of the stand-in for the Unity engine: Grid and the Tilemap package (UnityEngine.Tilemaps).
// Tiles are kept by cell; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class GridLayout : Behaviour
    {
        public enum CellLayout { Rectangle = 0, Hexagon = 1, Isometric = 2, IsometricZAsY = 3 }
        public enum CellSwizzle { XYZ = 0, XZY = 1, YXZ = 2, YZX = 3, ZXY = 4, ZYX = 5 }
        internal virtual Vector3 CellSizeCore => new Vector3(1f, 1f, 0f);
        public Vector3 cellSize => CellSizeCore;
        public Vector3 cellGap => Vector3.zero;
        public CellLayout cellLayout => CellLayout.Rectangle;
        // Local <-> world by the position and lossy scale (rotation is not kept by the stand-in).
        Vector3 ToWorld(Vector3 local) => transform.position + Vector3.Scale(local, transform.lossyScale);
        Vector3 ToLocal(Vector3 world)
        {
            Vector3 s = transform.lossyScale, d = world - transform.position;
            return new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : d.z);
        }
        public Vector3 CellToLocal(Vector3Int cell) { Vector3 c = cellSize; return new Vector3(cell.x * c.x, cell.y * c.y, cell.z * c.z); }
        public Vector3Int LocalToCell(Vector3 local)
        {
            Vector3 c = cellSize;
            return new Vector3Int(Mathf.FloorToInt(c.x != 0 ? local.x / c.x : 0), Mathf.FloorToInt(c.y != 0 ? local.y / c.y : 0), Mathf.FloorToInt(c.z != 0 ? local.z / c.z : 0));
        }
        public Vector3 CellToWorld(Vector3Int cell) => ToWorld(CellToLocal(cell));
        public Vector3Int WorldToCell(Vector3 world) => LocalToCell(ToLocal(world));
        public Vector3 LocalToWorld(Vector3 local) => ToWorld(local);
        public Vector3 WorldToLocal(Vector3 world) => ToLocal(world);
        public Vector3 GetCellCenterLocal(Vector3Int cell) { Vector3 c = cellSize; return CellToLocal(cell) + new Vector3(c.x * 0.5f, c.y * 0.5f, 0f); }
        public Vector3 GetCellCenterWorld(Vector3Int cell) => ToWorld(GetCellCenterLocal(cell));
    }

    public sealed class Grid : GridLayout
    {
        Vector3 _cellSize = new Vector3(1f, 1f, 0f), _cellGap = Vector3.zero;
        public new Vector3 cellSize { get => _cellSize; set => _cellSize = value; }
        public new Vector3 cellGap { get => _cellGap; set => _cellGap = value; }
        internal override Vector3 CellSizeCore => _cellSize;
    }
}

namespace UnityEngine.Tilemaps
{
    public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, LockAll = 3 }

    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public enum ColliderType { None = 0, Sprite = 1, Grid = 2 }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public TileFlags flags { get; set; } = TileFlags.LockColor;
        public ColliderType colliderType { get; set; } = ColliderType.Sprite;
        public GameObject gameObject { get; set; }
    }

    public sealed class Tilemap : GridLayout
    {
        public enum Orientation { XY = 0, XZ = 1, YX = 2, YZ = 3, ZX = 4, ZY = 5, Custom = 6 }
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        readonly Dictionary<Vector3Int, Color> colors = new Dictionary<Vector3Int, Color>();
        Vector3Int _origin, _size;
        public Color color { get; set; } = Color.white;
        public Vector3 tileAnchor { get; set; } = new Vector3(0.5f, 0.5f, 0f);
        public Orientation orientation { get; set; }
        public GridLayout layoutGrid => GetComponentInParent<Grid>();
        internal override Vector3 CellSizeCore { get { var g = GetComponentInParent<Grid>(); return g != null ? g.cellSize : new Vector3(1f, 1f, 0f); } }
        public Vector3Int origin { get => _origin; set => _origin = value; }
        public Vector3Int size { get => _size; set => _size = value; }
        public BoundsInt cellBounds => new BoundsInt(_origin, _size);
        // Local bounds of the cells in cellBounds (cell size from the parent Grid, 1 without one).
        public Bounds localBounds
        {
            get
            {
                Vector3 min = CellToLocal(_origin), max = CellToLocal(new Vector3Int(_origin.x + _size.x, _origin.y + _size.y, _origin.z + _size.z));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { tiles.Remove(position); return; }
            tiles[position] = tile;
            if (_size.x == 0 || _size.y == 0 || _size.z == 0) { _origin = position; _size = new Vector3Int(1, 1, 1); return; }
            Vector3Int max = new Vector3Int(_origin.x + _size.x, _origin.y + _size.y, _origin.z + _size.z);
            Vector3Int mn = Vector3Int.Min(_origin, position), mx = Vector3Int.Max(max, new Vector3Int(position.x + 1, position.y + 1, position.z + 1));
            _origin = mn; _size = mx - mn;
        }
        public void SetTiles(Vector3Int[] positions, TileBase[] tileArray) { for (int i = 0; i < positions.Length; i++) SetTile(positions[i], tileArray[i]); }
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) && t != null ? t : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => GetTile(position) != null;
        public Sprite GetSprite(Vector3Int position) => (GetTile(position) as Tile)?.sprite;
        public Color GetColor(Vector3Int position) => colors.TryGetValue(position, out var c) ? c : (GetTile(position) as Tile)?.color ?? Color.white;
        public void SetColor(Vector3Int position, Color c) => colors[position] = c;
        public bool ContainsTile(TileBase tile) { foreach (var t in tiles.Values) if (t == tile) return true; return false; }
        public int GetUsedTilesCount() { var set = new HashSet<TileBase>(); foreach (var t in tiles.Values) if (t != null) set.Add(t); return set.Count; }
        public void ClearAllTiles() { tiles.Clear(); colors.Clear(); _origin = Vector3Int.zero; _size = Vector3Int.zero; }
        public void RefreshAllTiles() { }
        public void RefreshTile(Vector3Int position) { }
        // Shrinks origin/size to the cells that hold tiles.
        public void CompressBounds()
        {
            bool any = false; Vector3Int mn = default, mx = default;
            foreach (var kv in tiles)
            {
                if (kv.Value == null) continue;
                Vector3Int p = kv.Key, q = new Vector3Int(p.x + 1, p.y + 1, p.z + 1);
                if (!any) { mn = p; mx = q; any = true; } else { mn = Vector3Int.Min(mn, p); mx = Vector3Int.Max(mx, q); }
            }
            _origin = any ? mn : Vector3Int.zero; _size = any ? mx - mn : Vector3Int.zero;
        }
        public IEnumerable<Vector3Int> UsedCells() => new List<Vector3Int>(tiles.Keys);   // stand-in only, for a host
    }

    public sealed class TilemapRenderer : Renderer
    {
        public enum Mode { Chunk = 0, Individual = 1, SRPBatch = 2 }
        public enum SortOrder { BottomLeft = 0, BottomRight = 1, TopLeft = 2, TopRight = 3 }
        public Mode mode { get; set; }
        public SortOrder sortOrder { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public override Bounds localBounds { get { var tm = GetComponent<Tilemap>(); return tm != null ? tm.localBounds : base.localBounds; } }
    }
}
