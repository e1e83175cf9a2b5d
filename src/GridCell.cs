/// <summary>
/// Holds a line and column pair that compares by value: both Equals overloads and the == and !=
/// operators match when line and col agree, and == treats two nulls as equal. Casts to object make
/// the null checks compare references instead of calling the overloaded operator again.
/// </summary>
[System.Serializable]
public class GridCell
{
    public int line;
    public int col;

    public GridCell()
    {
        line = 0;
        col = 0;
    }

    public GridCell(int line, int col)
    {
        this.line = line;
        this.col = col;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        GridCell p = obj as GridCell;
        if ((object)p == null)
        {
            return false;
        }
        return (line == p.line) && (col == p.col);
    }

    public bool Equals(GridCell p)
    {
        if ((object)p == null)
        {
            return false;
        }
        return (line == p.line) && (col == p.col);
    }

    public override int GetHashCode()
    {
        // XOR gives equal cells equal hashes, but mirrored cells such as (1,2) and (2,1) collide.
        return line ^ col;
    }

    public static bool operator ==(GridCell a, GridCell b)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }
        return a.line == b.line && a.col == b.col;
    }

    public static bool operator !=(GridCell a, GridCell b)
    {
        return !(a == b);
    }
}
