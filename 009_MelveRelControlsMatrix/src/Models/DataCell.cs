/*
 * Identifies one matrix cell as the pair of a row tree node and a column tree node. ToString joins
 * the two node names with a slash, so rows "A" and "B" give "A/B".
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 矩阵格Cell
    /// </summary>
    public class DataCell
    {
        public MatrixTreeNode RowNode { get; private set; }
        public MatrixTreeNode ColNode { get; private set; }

        /// <summary>
        /// The first argument becomes RowNode and the second ColNode; neither is checked for null,
        /// and ToString reads both names.
        /// </summary>
        public DataCell(MatrixTreeNode verNode, MatrixTreeNode horNode)
        {
            RowNode = verNode;
            ColNode = horNode;
        }

        public override string ToString()
        {
            return RowNode.Name + "/" + ColNode.Name;
        }
    }
}
