using System.Collections.Generic;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// Orders ports along their side: by X when compareX is set (ports on a top or bottom edge),
    /// else by Y. The route anchor (Position) is used when it is set, else the port's corner.
    /// </summary>
    public class WARPortComparer : IComparer<WARShape>
    {
        readonly bool m_compareX;
        public WARPortComparer(bool compareX)
        {
            m_compareX = compareX;
        }

        public int Compare(WARShape a, WARShape b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return Coordinate(a).CompareTo(Coordinate(b));
        }

        double Coordinate(WARShape s)
        {
            if (m_compareX)
                return s.Position != null ? s.Position.X : s.X;
            return s.Position != null ? s.Position.Y : s.Y;
        }
    }

    /// <summary>
    /// A port with the value it is sorted by.
    /// </summary>
    public class WARPortParam
    {
        public WARPort Port { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Orders port params by Value, smallest first.
    /// </summary>
    public class WARPortParamComparer : IComparer<WARPortParam>
    {
        public int Compare(WARPortParam a, WARPortParam b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return a.Value.CompareTo(b.Value);
        }
    }
}
