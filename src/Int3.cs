using UnityEngine;

/// <summary>
/// An integer board position or direction (x column, y row, z layer). Directions are unit steps:
/// up is +y, right is +x; a position given without a layer is on the pieces layer. Built from a
/// Vector3 it rounds each axis, so a rotated offset lands on
/// the nearest cell.
/// </summary>
public struct Int3
{
    public int x;
    public int y;
    public int z;

    public Int3(int x, int y, int z = (int)GridLayers.Normal)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Int3(Vector3 v)
    {
        x = Mathf.RoundToInt(v.x);
        y = Mathf.RoundToInt(v.y);
        z = Mathf.RoundToInt(v.z);
    }

    public static Int3 zero { get { return new Int3(0, 0, 0); } }
    public static Int3 up { get { return new Int3(0, 1, 0); } }
    public static Int3 down { get { return new Int3(0, -1, 0); } }
    public static Int3 left { get { return new Int3(-1, 0, 0); } }
    public static Int3 right { get { return new Int3(1, 0, 0); } }

    public Vector3 v3 { get { return new Vector3(x, y, z); } }

    /// <summary>A quarter turn clockwise in the board plane: down becomes left, left up.</summary>
    public Int3 RotateClockwise()
    {
        return new Int3(y, -x, z);
    }

    /// <summary>A quarter turn counter-clockwise in the board plane: down becomes right.</summary>
    public Int3 RotateCounterClockwise()
    {
        return new Int3(-y, x, z);
    }

    public static Int3 operator +(Int3 a, Int3 b) { return new Int3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Int3 operator -(Int3 a, Int3 b) { return new Int3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Int3 operator *(Int3 a, int n) { return new Int3(a.x * n, a.y * n, a.z * n); }
    public static bool operator ==(Int3 a, Int3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    public static bool operator !=(Int3 a, Int3 b) { return !(a == b); }

    public override bool Equals(object obj)
    {
        return obj is Int3 && this == (Int3)obj;
    }

    public override int GetHashCode()
    {
        return (x * 397 ^ y) * 397 ^ z;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}
