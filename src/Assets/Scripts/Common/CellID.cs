/*
 * A grid cell coordinate with value equality; Invalid, with int.MinValue on both axes, marks no
 * cell. Distance is straight-line in cells, e.g. (0,0) to (3,4) is 5.
 */
using UnityEngine;

public enum PFSType : byte
{
    FREE = 0,
    BAR = 1,
}

public struct CellID
{
    public static readonly CellID Invalid = new CellID(int.MinValue, int.MinValue);

    public int X;
    public int Y;

    public CellID(int x, int y)
    {
        X = x;
        Y = y;
    }

    public bool IsValid()
    {
        return this != Invalid;
    }

    public CellID NextID(int dx, int dy)
    {
        return new CellID(X + dx, Y + dy);
    }

    public float GetDistance(CellID other)
    {
        // Converting to float before subtracting keeps far-apart values such as Invalid's from
        // overflowing int.
        float dx = (float)other.X - X;
        float dy = (float)other.Y - Y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    public override bool Equals(object obj)
    {
        return obj is CellID && this == (CellID)obj;
    }

    public override int GetHashCode()
    {
        // Only X and Y feed the hash, so cells that are equal by == always hash alike.
        return X * 73856093 ^ Y * 19349663;
    }

    public static bool operator ==(CellID a, CellID b)
    {
        return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(CellID a, CellID b)
    {
        return !(a == b);
    }
}
