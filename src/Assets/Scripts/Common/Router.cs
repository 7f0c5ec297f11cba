/*
 * Grid pathfinding over a walkability map loaded for each scene. PFSMap reads a binary asset into
 * a byte grid offset by a minimum cell, answers cell-type queries and reports anything outside the
 * grid as PFSType.BAR. Router is a scene singleton that builds that map in Awake and converts
 * between world positions and cell centres on the X/Z plane. It also runs a best-first search over
 * eight neighbours, with the open set held in a sorted list keyed by cost so far plus
 * CellID.GetDistance to the goal. GeneratePath and its helpers share the _Front and _CellsData
 * tables, and each search clears them first, so two searches must not overlap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Walkability grid indexed by absolute cell coordinates. Storage is offset by (_MinCellX,
/// _MinCellY), so cell (MinCellX+2, MinCellY+3) lives in _Map[2][3].
/// </summary>
public class PFSMap
{
    private int _MinCellX;
    private int _MinCellY;
    private int _SizeX;
    private int _SizeY;
    private float _CellSizeX;
    private float _CellSizeY;

    /// <summary>
    /// The outer index is X (SizeX rows) and the inner index is Y (SizeY bytes). Each byte holds a
    /// PFSType value.
    /// </summary>
    private byte[][] _Map;
    private Mobile[][] _MapMob;


    /// <summary>
    /// Reads, in order, four Int32 values (min X, min Y, size X, size Y), two Singles (cell width
    /// and height), then SizeX blocks of SizeY bytes. Any exception, including one from a missing
    /// asset, is logged rather than rethrown, and the fields read so far are kept.
    /// </summary>
    public PFSMap( TextAsset asset )
    {
        try
        {
            System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(asset.bytes));

            _MinCellX = br.ReadInt32();
            _MinCellY = br.ReadInt32();

            _SizeX = br.ReadInt32();
            _SizeY = br.ReadInt32();

            _CellSizeX = br.ReadSingle();
            _CellSizeY = br.ReadSingle();

            _Map = new byte[_SizeX][];

            for( int i=0; i < _SizeX; ++i )
            {
                _Map[i] = br.ReadBytes( _SizeY );
            }
        }
        catch( System.Exception e )
        {
            Debug.LogError( "Error reading router map:" );
            Debug.LogError( e );
        }
    }

    public int MinCellX {
        get { return _MinCellX; }
    }


    public int MinCellY {
        get { return _MinCellY; }
    }


    public int SizeX {
        get { return _SizeX; }
    }


    public int SizeY {
        get { return _SizeY; }
    }


    public float CellWidth {
        get { return _CellSizeX; }
    }


    public float CellHeight {
        get { return _CellSizeY; }
    }

    public void SetValue( CellID cell, PFSType type )
    {
        if( IsOutOfGrid( cell.X, cell.Y ) )
        {
            return;
        }

        // Cells outside the grid are ignored, since the array has no slot for them.
        _Map[cell.X-_MinCellX][cell.Y-_MinCellY] = (byte)type;
    }


    public PFSType GetValue( CellID cell )
    {
        return GetValue(cell.X, cell.Y);
    }


    public PFSType GetValue( int x, int y )
    {
        if( IsOutOfGrid( x, y ) )
        {
            // Outside the grid reads as BAR, so callers that compare with PFSType.FREE reject
            // those cells without a separate bounds check.
            return PFSType.BAR;
        }

        return (PFSType)_Map[x-_MinCellX][y-_MinCellY];
    }


    /// <summary>
    /// Returns the world-space centre of the cell on the X/Z plane, using absolute cell indices.
    /// With 2 x 2 cells, cell (3, 1) maps to (7, 0, 3).
    /// </summary>
    public Vector3 GetCoord( CellID cell )
    {
        return new Vector3( (cell.X + 0.5f) * _CellSizeX, 0, (cell.Y + 0.5f) * _CellSizeY );
    }


    /// <summary>
    /// Valid X runs from MinCellX to MinCellX + SizeX - 1. With MinCellX = -4 and SizeX = 10, that
    /// is -4 through 5.
    /// </summary>
    private bool IsOutOfGrid( int x, int y )
    {
        return x < _MinCellX || x >= _MinCellX + _SizeX || y < _MinCellY || y >= _MinCellY + _SizeY;
    }
}


public class Router : MonoBehaviour
{
    /// <summary>
    /// The search gives up once more than this many cells have been recorded in _CellsData.
    /// </summary>
    private const int MAX_CELLS_PROCESSING = 400;


    public static Router Instance;

    private PFSMap _PFSMap;
    /// <summary>
    /// SortedList keeps its keys ascending, so the first key is always the lowest estimated total
    /// cost, and each key maps to a list of cells sharing that exact float. Both tables are
    /// non-generic, so a missing key reads as null instead of throwing, which UpdateCellData and
    /// GeneratePath rely on.
    /// </summary>
    private IDictionary/*<float, List<CellID>>*/ _Front = new SortedList();
    private IDictionary/*<CellID, CellData>*/ _CellsData = new Hashtable();


    public PFSMap PFSMap {
        get { return _PFSMap; }
    }


    private void Awake()
    {
        Router.Instance = this;

        // The map asset is looked up under Resources/PFS by the loaded scene's name.
        TextAsset pfs = (TextAsset)Resources.Load( "PFS/" + Application.loadedLevelName, typeof(TextAsset) );
        _PFSMap = new PFSMap( pfs );
    }


    public CellID GetCellAtCoords( Vector3 coords )
    {
        // Floors each axis, so negative coordinates land in negative cells. With width 2, x = 7.9
        // gives cell 3 and x = -0.5 gives cell -1.
        return new CellID( Mathf.FloorToInt( coords.x / _PFSMap.CellWidth ), Mathf.FloorToInt( coords.z / _PFSMap.CellHeight ) );
    }


    public Vector3 GetCoordAtCell( CellID cellID )
    {
        return new Vector3( (cellID.X+0.5f) * _PFSMap.CellWidth, 0, (cellID.Y+0.5f) * _PFSMap.CellHeight );
    }


    public Vector3 GetCoordAtCell( int x, int y )
    {
        return new Vector3( (x+0.5f) * _PFSMap.CellWidth, 0, (y+0.5f) * _PFSMap.CellHeight );
    }


    /// <summary>
    /// Picks a free cell next to targetCell, preferring the side that faces fromCell. With target
    /// (5,5) and from (2,7) the signs are (-1, 1), so NextID(-1, 1) is tried first.
    /// </summary>
    public CellID GetNearCellAtCell( CellID targetCell, CellID fromCell )
    {
        int sx = System.Math.Sign( fromCell.X - targetCell.X );
        int sy = System.Math.Sign( fromCell.Y - targetCell.Y );

        CellID neightbourCell = targetCell.NextID( sx, sy );
        if( _PFSMap.GetValue( neightbourCell ) == PFSType.FREE )
        {
            return neightbourCell;
        }

        // Otherwise scans square rings of radius 1 to 9 around the target, row by row. It tests
        // only each ring's border cells, where |dx| or |dy| equals r, and returns the first free
        // one. If none is free, fromCell is returned unchanged.
        for( int r=1; r <= 9; ++r )
        {
            for( int dy=-r; dy <= r; ++dy )
            {
                for( int dx=-r; dx <= r; ++dx )
                {
                    if( Mathf.Abs(dx) == r || Mathf.Abs(dy) == r )
                    {
                        neightbourCell = targetCell.NextID( dx, dy );
                        if( _PFSMap.GetValue( neightbourCell ) == PFSType.FREE )
                        {
                            return neightbourCell;
                        }
                    }
                }
            }
        }

        return fromCell;
    }


    /// <summary>
    /// Returns the cells from srcCell to dstCell inclusive. Returns null when the goal is not
    /// reached before the open set empties or the cell cap is passed.
    /// </summary>
    public List<CellID> GeneratePath( CellID srcCell, CellID dstCell )
    {
        _CellsData.Clear();
        _Front.Clear();

        UpdateCellData( srcCell, 0, CellID.Invalid, dstCell );

        CellID finalCellID = CellID.Invalid;
        while( _Front.Count != 0 )
        {
            // Pops the first cell from the lowest-cost bucket; within one bucket, cells come out
            // in insertion order. An emptied bucket is removed so the next pass sees the next key.
            var enumerator = _Front.Keys.GetEnumerator();
            enumerator.MoveNext();
            float dist = (float)enumerator.Current;
            List<CellID> cellIDs = (List<CellID>)_Front[dist];
            CellID cellID = cellIDs[0];
            cellIDs.Remove( cellID );

            if( cellIDs.Count == 0 )
            {
                _Front.Remove( dist );
            }

            CellData cellData = (CellData)_CellsData[cellID];

            for( int dx=-1; dx <= 1; ++dx )
            {
                for( int dy=-1; dy <= 1; ++dy )
                {
                    if( dx == 0 && dy == 0 )
                    {
                        continue;
                    }

                    CellID neightbourCellID = new CellID( cellID.X + dx, cellID.Y + dy );

                    // Neighbours that are not free, including out-of-grid ones, are skipped.
                    if( _PFSMap.GetValue( neightbourCellID.X, neightbourCellID.Y ) != PFSType.FREE )
                    {
                        continue;
                    }

                    // NOTE: constraint to walk on diagonals
                    if( dx != 0 && dy != 0 )
                    {
                        if( _PFSMap.GetValue( neightbourCellID.X, cellID.Y ) != PFSType.FREE )
                        {
                            continue;
                        }
                        if( _PFSMap.GetValue( cellID.X, neightbourCellID.Y ) != PFSType.FREE )
                        {
                            continue;
                        }
                    }

                    float routeCost = cellData.RouteCost + neightbourCellID.GetDistance( cellID );

                    CellData neightbourCellData = (CellData)_CellsData[neightbourCellID];
                    // A neighbour is recorded when first seen or when this route to it is cheaper.
                    // An earlier front entry for it stays queued and, when popped, is expanded
                    // with the cell's current data.
                    if( neightbourCellData == null || neightbourCellData.RouteCost > routeCost )
                    {
                        UpdateCellData( neightbourCellID, routeCost, cellID, dstCell );

                        // The search ends as soon as the destination is recorded, once the current
                        // cell's neighbours are processed, rather than when the destination is
                        // popped.
                        if( neightbourCellID.Equals( dstCell ) )
                        {
                            finalCellID = neightbourCellID;
                        }
                    }
                }
            }

            if( finalCellID.IsValid() )
            {
                break;
            }

            if( _CellsData.Count > MAX_CELLS_PROCESSING )
            {
                break;
            }
        }

        List<CellID> cells = null;

        if( finalCellID.IsValid() )
        {
            cells = TrackBackwardPath( finalCellID );
        }

        return cells;
    }


    /// <summary>
    /// Search record for one cell: the cost of the best known route from the source and the cell it
    /// was reached from.
    /// </summary>
    private class CellData
    {
        public CellID CellId;
        public CellID PrevCellId;
        public float RouteCost;

        public CellData( CellID cellId, CellID prevCellId, float routeCost )
        {
            CellId = cellId;
            PrevCellId = prevCellId;
            RouteCost = routeCost;
        }

        public CellData( CellData other )
        {
            CellId = other.CellId;
            PrevCellId = other.PrevCellId;
            RouteCost = other.RouteCost;
        }
    }


    /// <summary>
    /// Follows PrevCellId links back from the goal. The source was recorded with CellID.Invalid as
    /// its predecessor, which ends the loop, and inserting at index 0 makes the list run from
    /// source to goal.
    /// </summary>
    private List<CellID> TrackBackwardPath( CellID lastCell )
    {
        List<CellID> cells = new List<CellID>();
        CellData cellData = (CellData)_CellsData[lastCell];
        CellID curCellID = lastCell;

        while( curCellID.IsValid() )
        {
            cells.Insert( 0, curCellID );

            cellData = (CellData)_CellsData[curCellID];
            curCellID = cellData.PrevCellId;
        }

        return cells;
    }


    /// <summary>
    /// Records or overwrites the cell's route data and queues the cell under routeCost plus its
    /// estimated distance to dstCell. For example, a route cost of 3 and an estimate of 4 queue it
    /// under key 7, joining any cells already there.
    /// </summary>
    private void UpdateCellData( CellID curCellId, float routeCost, CellID prevCellId, CellID dstCell )
    {
        _CellsData[curCellId] = new CellData( curCellId, prevCellId, routeCost );

        float frontDist = routeCost + curCellId.GetDistance( dstCell );

        List<CellID> cells = (List<CellID>)_Front[frontDist];
        if( cells == null )
        {
            cells = new List<CellID>();
            _Front[frontDist] = cells;
        }

        cells.Add( curCellId );
    }
}
