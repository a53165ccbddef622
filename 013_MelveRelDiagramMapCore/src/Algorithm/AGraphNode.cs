using System;

namespace MelveRel.DiagramMap.Core.Algorithm
{
    /// <summary>
    /// A* 网格节点：行、列，已走步数 G、到终点的估计 H、拐弯代价 T，以及来路节点。
    /// 按 F = G + H + T 由小到大排序
    /// </summary>
    public class AGraphNode : IComparable<AGraphNode>
    {
        public AGraphNode(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; set; }
        public int Column { get; set; }
        /// <summary>
        /// 起点到本节点的步数
        /// </summary>
        public int G { get; set; }
        /// <summary>
        /// 本节点到终点的估计步数
        /// </summary>
        public int H { get; set; }
        /// <summary>
        /// 在本节点拐弯的代价
        /// </summary>
        public int T { get; set; }
        /// <summary>
        /// 总代价
        /// </summary>
        public int F => G + H + T;
        public AGraphNode Parent { get; set; }
        /// <summary>
        /// 合并路径点时标记为删除
        /// </summary>
        public bool IsDeleted { get; set; }

        public int CompareTo(AGraphNode other)
        {
            if (other == null) return 1;
            return F.CompareTo(other.F);
        }

        public override string ToString()
        {
            return $"({Row}, {Column}) F={F}";
        }
    }
}
