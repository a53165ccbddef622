/*
 * Lays out, draws and hit-tests the row header tree: every visible node is a row RowHeight tall,
 * stacked top to bottom, that runs from its indented X to the right edge of the tree area.
 * Children are indented by m_nodeOffset plus Interval, and connectors run down from the parent and
 * across to each child. CalcuNodeRect has to run before the lookups, because GetNodeAt's binary
 * search relies on VisibleNodes having ascending, non-overlapping row ranges. GetScreenNodes trims
 * that list to the rows in the viewport, and GetTeeNodes filters those rows by a Y range.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Rectangle = Avalonia.Rect;

namespace MelveRel.Controls.Matrix.Views
{
    /// <summary>
    /// 行相关数据树
    /// </summary>
    public class MatrixVerTree : MatrixTree
    {
        /// <summary>
        /// The height spanned by the on-screen rows, from the top of the first to the bottom of the
        /// last; 0 when there are none.
        /// </summary>
        internal override double ScreenNodeLength
        {
            get
            {
                if (ScreenNodes.Count == 0)
                    return 0;
                return ScreenNodes.Last().Rect.Bottom - ScreenNodes.First().Rect.Top;
            }
        }

        /// <summary>
        /// The same measure over all visible rows. For example, four rows of 26 starting at y=0
        /// give 104.
        /// </summary>
        internal override double VisibleNodeLength
        {
            get
            {
                if (VisibleNodes.Count == 0)
                    return 0;

                return VisibleNodes.Last().Rect.Bottom - VisibleNodes.First().Rect.Top;
            }
        }

        /// <summary>
        /// Connectors hang 8 units right of the parent row's left edge.
        /// </summary>
        int m_lineOffset = 8;

        /// <summary>
        /// Horizontal step per depth level, before Interval is added.
        /// </summary>
        int m_nodeOffset = 16;

        #region 绘制节点数据
        /// <summary>
        /// 绘制收缩图标
        /// </summary>
        protected override void DrawTreeImage(DrawingContext graphics, MatrixTreeNode node)
        {
            // The fold icon is drawn into FoldRect as given, with no centering, unlike in the
            // column tree.
            if (!node.IsLeaf)
            {
                Rectangle rectFold = node.FoldRect;

                IImage foldImg = node.IsExpand ? Res.Expand : Res.Shrink;

                if (foldImg != null)
                    graphics.DrawImage(foldImg, rectFold);
            }
            if (node.Image != null)
            {
                Rectangle rect = node.ImageRect;
                graphics.DrawImage(node.Image, rect);
            }
        }

        /// <summary>
        /// 绘制文本
        /// </summary>
        protected override void DrawTreeText(DrawingContext graphics, MatrixTreeNode node)
        {
            // Text starts at the left of TextRect and is centered vertically. For example, a row
            // 26 high with text 16 high puts the text's top 5 below the rect's top.
            if (!string.IsNullOrEmpty(node.Name) && node.FormattedText != null)
            {
                Rectangle rectText = node.TextRect;

                Point pos = new Point(rectText.Left, rectText.Top + (rectText.Height - node.FormattedText.Height) / 2);

                graphics.DrawText(node.FormattedText, pos);
            }
        }

        /// <summary>
        /// 绘制树线条
        /// </summary>
        protected override void DrawTreeLine(DrawingContext graphics, MatrixTreeNode node, bool isCurrNode)
        {
            // Draws an elbow from the parent row's bottom, 8 units in from its left, down to this
            // row's middle and then right to the row's left edge.
            MatrixTreeNode prevNode = this.GetPrevNode(node);

            // A root, or the first node, gets no connector at all.
            if (prevNode == null || node.Parent == null)
                return;

            double x = node.Parent.Rect.X + m_lineOffset;
            double y = (node.Rect.Top + node.Rect.Bottom) / 2;

            Point p1 = new Point(x, node.Parent.Rect.Bottom);
            Point p2 = new Point(p1.X, y);
            Point p3 = new Point(node.Rect.X, y);

            ExtendClass.DrawLines(graphics, MatrixControl.Param.LinePen, p1, p2, p3);
        }

        bool IsCross(Point p1, Point p2)
        {
            return p1.X > Rect.Left && p1.X < Rect.Right && p2.X > Rect.Left && p2.X < Rect.Right
                    && p1.Y < Rect.Bottom && p2.Y > Rect.Top;
        }
        #endregion

        #region 计算树节点坐标
        public override void CalcuNodeRect()
        {
            // Roots are stacked downward from NodeToLeft and NodeToTop. With RowHeight 26, a root
            // A at y=0 that has one expanded child puts the child at y=26 and the next root at
            // y=52.
            double x = NodeToLeft;
            double y = NodeToTop;

            foreach (MatrixTreeNode node in Nodes)
            {
                CalcuTreeNodeRectangle(node, x, ref y);
                y += MatrixControl.Param.RowHeight;
            }
        }

        void CalcuTreeNodeRectangle(MatrixTreeNode node, double x, ref double y)
        {            
            // The row spans from its indent X to the right edge of the tree area, so a deeper row
            // is narrower.
            node.Rect = new Rectangle(x, y, Rect.Width - x, MatrixControl.Param.RowHeight);

            Rectangle rectText = node.TextRect;

            // TreeNodeMaxValue keeps the largest TextRect.X + NameLength, which is the rightmost
            // point any label reaches.
            if (rectText.X + node.NameLength > TreeNodeMaxValue)
                TreeNodeMaxValue = rectText.X + node.NameLength;

            // For example, with Interval 4 a child of a root at x=0 starts at x=20.
            double x1 = x + m_nodeOffset + Interval;

            if (node.Nodes.Count > 0 && node.IsExpand)
            {
                foreach (MatrixTreeNode subnode in node.Nodes)
                {
                    // Because y is passed by reference, each descendant moves the shared cursor
                    // down one row, and the caller continues below the whole subtree.
                    y = y + MatrixControl.Param.RowHeight;
                    CalcuTreeNodeRectangle(subnode, x1, ref y);
                }
            }
        }
        #endregion

        public MatrixVerTree()
        {

        }

        #region 命中测试
        internal override HitTest GetHitTest(Point mousePt)
        {            
            MatrixTreeNode node = this.GetNodeAt(mousePt);

            if (node != null)
            {
                double x = mousePt.X;

                double y = mousePt.Y;

                mousePt = new Point(x, y);

                // The fold icon is tested first; a hit there reports VerFold.
                if (node.FoldRect.Contains(mousePt))
                {
                    return new HitTest(mousePt, HitTestCode.VerFold, node, Cursor.Default, Cursor.Default);
                }

                // Outside the icon, the area from the text's left edge to the tree's right edge,
                // over the node's row, counts as a node hit.
                Rectangle rect = new Rectangle(node.TextRect.X, node.Rect.Y, this.Width - node.TextRect.X, node.Rect.Height);

                if (rect.Contains(mousePt))
                    return new HitTest(mousePt, HitTestCode.VerNode, node, Cursor.Default, Cursor.Default);
            }

            return null;
        }
        #endregion

        #region 获取树节点
        /// <summary>
        /// 获取指定点树节点
        /// </summary>
        public override MatrixTreeNode GetNodeAt(Point mousePt)
        {
            double x = mousePt.X;

            double y = mousePt.Y;

            mousePt = new Point(x, y);

            //已知当前区域节点，在区域二分法查找
            MatrixTreeNode node = BinarySearch(VisibleNodes, 0, VisibleNodes.Count - 1, mousePt.Y);

            if (node != null)
            {
                if (node.Rect.Contains(mousePt))
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// 二分法查找指定区域
        /// </summary>
        static MatrixTreeNode BinarySearch(List<MatrixTreeNode> nodes, int lowIndex, int highIndex, double y)
        {
            // Recursive search over rows sorted by top. An empty list arrives as (0, -1) and
            // returns null before any index is read.
            int guidIndex = (lowIndex + highIndex) / 2;

            //索引索引小于0，退出
            if (lowIndex > highIndex) return null;

            // Both edges are inclusive, so a Y on a shared border matches whichever row is probed
            // first.
            if (y >= nodes[guidIndex].Rect.Top && y <= nodes[guidIndex].Rect.Bottom)
                return nodes[guidIndex];
            else if (nodes[guidIndex].Rect.Y > y)
                return BinarySearch(nodes, lowIndex, guidIndex - 1, y);
            else
                return BinarySearch(nodes, guidIndex + 1, highIndex, y);
        }

        /// <summary>
        /// 获取Y坐标树节点
        /// </summary>
        internal override MatrixTreeNode GetNodeAt(double coordY)
        {
            double x = 0;

            double y = this.Height;

            // Only negative coordinates are rejected here; values past the bottom fall through to
            // the search, which returns null when no row matches.
            if (coordY >= x)
            {
                double mouseY = coordY;

                return BinarySearch(VisibleNodes, 0, VisibleNodes.Count - 1, mouseY);
            }

            return null;
        }
        #endregion

        /// <summary>获取屏幕上显示的树节点</summary>
        public override MatrixTreeNode[] GetScreenNodes()
        {
            List<MatrixTreeNode> items = new List<MatrixTreeNode>();

            if (MainControl != null)
            {
                // Starts at the row under the tree's start Y and adds the following visible rows
                // while they overlap the viewport vertically. The result is empty when MainControl
                // is null or no row is at the start Y.
                MatrixTreeNode startNode = GetNodeAt(MainControl.GetTreeStartY(this));

                if (startNode != null)
                {
                    items.Add(startNode);

                    int index = VisibleNodes.IndexOf(startNode) + 1;

                    Rectangle rect = new Rectangle(MainControl.GetTreeStartX(this), MainControl.GetTreeStartY(this), TreeWidth, TreeHeight);

                    for (int i = VisibleNodes.Count; index < i; index++)
                    {
                        MatrixTreeNode node = VisibleNodes[index];

                        var r = node.Rect;

                        // Rows are ordered top to bottom, so the first row below the viewport ends
                        // the scan.
                        if (r.Bottom >= rect.Top && r.Top <= rect.Bottom)
                            items.Add(node);
                        else
                            break;
                    }
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Keeps the on-screen rows that overlap the closed range from v1 to v2, including a row
        /// that only touches an end.
        /// </summary>
        public override MatrixTreeNode[] GetTeeNodes(double v1, double v2)
        {
            List<MatrixTreeNode> items = new List<MatrixTreeNode>();
            foreach (MatrixTreeNode node in ScreenNodes)
            {
                if (node.Rect.Top <= v2 && node.Rect.Bottom >= v1)
                {
                    items.Add(node);
                }
            }
            return items.ToArray();
        }
    }
}
