using Avalonia;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 矩阵单击/双击的命中对象：行节点、列节点、单元格及鼠标位置，未命中的部分为null
    /// </summary>
    public class HitTarget
    {
        /// <summary>
        /// 什么都没有命中
        /// </summary>
        public static HitTarget Default { get; } = new HitTarget(null, null, null, ExtendClass.EmptyPoint);

        /// <summary>
        /// 行树节点
        /// </summary>
        public MatrixTreeNode? RowNode { get; private set; }
        /// <summary>
        /// 列树节点
        /// </summary>
        public MatrixTreeNode? ColNode { get; private set; }
        /// <summary>
        /// 单元格
        /// </summary>
        public DataCell? DataCell { get; private set; }
        /// <summary>
        /// 鼠标位置（被命中控件的坐标）
        /// </summary>
        public Point Point { get; private set; }

        public HitTarget(MatrixTreeNode? rowNode, MatrixTreeNode? colNode, DataCell? dataCell, Point point)
        {
            RowNode = rowNode;
            ColNode = colNode;
            DataCell = dataCell;
            Point = point;
        }
    }
}
