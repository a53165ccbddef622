/*
 * Lays out, draws and hit-tests the column header tree on its side: every visible node gets its
 * own column RowHeight wide, placed left to right, that runs from the node's depth offset down to
 * the bottom of the tree area. Text and node images are rotated by -90 degrees so that they run
 * upward. CalcuNodeRect must run before the lookups, because the binary searches in GetNodeAt rely
 * on VisibleNodes having ascending, non-overlapping column ranges. GetScreenNodes then trims that
 * list to the columns in the viewport, and GetTeeNodes filters those columns by an X range.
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
    /// 行相关数据树（转置）
    /// </summary>
    public class MatrixHorTree : MatrixTree
    {
        /// <summary>
        /// The width spanned by the on-screen columns, from the left edge of the first to the right
        /// edge of the last. It relies on ScreenNodes being ordered left to right, and it is 0 when
        /// there are none.
        /// </summary>
        internal override double ScreenNodeLength
        {
            get
            {
                if (ScreenNodes.Count == 0)
                    return 0;
                return ScreenNodes.Last().Rect.Right - ScreenNodes.First().Rect.Left;
            }
        }

        /// <summary>
        /// The same measure over every visible node. For example, five columns 26 wide starting at
        /// x=0 give 130.
        /// </summary>
        internal override double VisibleNodeLength
        {
            get
            {
                if (VisibleNodes.Count == 0)
                    return 0;

                return VisibleNodes.Last().Rect.Right - VisibleNodes.First().Rect.Left;
            }
        }

        /// <summary>
        /// Vertical step per depth level: each child column starts 18 units below its parent's top.
        /// </summary>
        int m_nodeOffset = 18;

        #region 绘制节点数据

        /// <summary>
        /// 绘制收缩图标
        /// </summary>
        protected override void DrawTreeImage(DrawingContext graphics, MatrixTreeNode node)
        {
            // Only non-leaf nodes get a fold icon.
            if (!node.IsLeaf)
            {
                Rectangle rectFold = node.FoldRect;

                // Centers the icon across the fold rect, using Expand's width for both icons and
                // truncating to a whole number. For example, width 26, icon width 16 and ZoomLevel
                // 1 give X + 5.
                rectFold = rectFold.WithX(rectFold.X + Convert.ToInt32((rectFold.Width - Res.Expand.Size.Width * ZoomLevel) / 2));

                IImage foldImg = node.IsExpand ? Res.Expand : Res.Shrink;

                if (foldImg != null)
                    graphics.DrawImage(foldImg, rectFold);
            }
            // The node image is centered the same way and then turned -90 degrees about the middle
            // of its rect, so it stays in place while turning.
            if (node.Image != null)
            {
                Rectangle rect = node.ImageRect;

                rect = rect.WithX(rect.X + Convert.ToInt32((rect.Width - node.Image.Size.Width * ZoomLevel) / 2));

                double x = rect.Right - rect.Width / 2;
                double y = rect.Top + rect.Height / 2;

                RotateTransform rt = new RotateTransform(-90, x, y);

                var pushedState = graphics.PushTransform(rt.Value);

                graphics.DrawImage(node.Image, rect);

                // Disposing the pushed state removes the rotation; without it, everything drawn
                // afterwards would also be rotated.
                pushedState.Dispose();
            }
        }

        /// <summary>
        /// 绘制文本
        /// </summary>
        protected override void DrawTreeText(DrawingContext context, MatrixTreeNode node)
        {
            // Text runs upward from the bottom of TextRect. The rotation anchor's X is
            // TextRect.Left plus half the text height, rounded down, minus 3. For example, height
            // 16.5 gives (int)17.5 = 17, then 17 / 2 = 8, so the anchor sits at Left + 5.
            if (!string.IsNullOrEmpty(node.Name) && node.FormattedText != null)
            {
                double x = node.TextRect.Left + (int)(node.FormattedText.Height + 1) / 2 - 3;
                double y = node.TextRect.Bottom;

                RotateTransform rt = new RotateTransform(-90, x, y);

                var pushedState = context.PushTransform(rt.Value);

                Point pos = new Point(x, y);

                // After the rotation the axes swap, so the rect's height limits the line length
                // and its width limits the text height. The limits are only set when the rect has
                // positive size; otherwise the node's shared FormattedText keeps its earlier
                // limits.
                if (node.TextRect.Width > 0 && node.TextRect.Height > 0)
                {
                    node.FormattedText.MaxTextWidth = node.TextRect.Height;

                    node.FormattedText.MaxTextHeight = node.TextRect.Width;
                }

                context.DrawText(node.FormattedText, pos);

                pushedState.Dispose();
            }
        }

        /// <summary>
        /// 绘制树线条
        /// </summary>
        protected override void DrawTreeLine(DrawingContext graphics, MatrixTreeNode node, bool isCurrScreen)
        {
            // Draws an elbow from the previous node across to this column's center at the parent's
            // fold-icon mid-height, then down to the text top of a leaf or the node top of a
            // non-leaf. After that it draws the vertical segment from the fold rect to the text.
            MatrixTreeNode prevNode = this.GetPrevNode(node);

            // A root, or the first node, gets no elbow; only a collapsed non-leaf in that position
            // draws its short vertical segment.
            if (prevNode == null || node.Parent == null)
            {
                if (!node.IsLeaf && !node.IsExpand)
                    DrawVerFromFoldRectToTextRect(graphics, node);
                return;
            }

            double x1 = 0;

            // When the previous node is the parent, the line starts at the parent column's right
            // edge. Otherwise it starts at the center of the previous node's column, continuing
            // the run of sibling lines.
            if (prevNode != node.Parent)
                x1 = (prevNode.Rect.Left + prevNode.Rect.Right) / 2;
            else
                x1 = (prevNode.Rect.Right);

            int y = Convert.ToInt32(node.Parent.FoldRect.Top + node.Parent.FoldRect.Height / 2);

            Point p1 = new Point(x1, y);

            Point p2 = new Point(node.Rect.X + node.Rect.Width / 2, y);

            double y3;

            if (node.IsLeaf)
                y3 = node.TextRect.Top;
            else
                y3 = node.Rect.Y;

            Point p3 = new Point(p2.X, y3);

            ExtendClass.DrawLines(graphics, MatrixControl.Param.LinePen, p1, p2, p3);

            DrawVerFromFoldRectToTextRect(graphics, node);
        }

        /// <summary>
        /// True when both endpoints lie strictly inside the tree's vertical bounds and the
        /// segment's X range overlaps the tree horizontally. For a vertical segment, that means X
        /// is strictly inside the tree.
        /// </summary>
        bool IsCross(Point p1, Point p2)
        {
            return p1.Y > Rect.Top && p1.Y < Rect.Bottom && p2.Y > Rect.Top && p2.Y < Rect.Bottom
                    && p1.X < Rect.Right && p2.X > Rect.Left;
        }

        /// <summary>
        /// 绘制FolfRect到TextRect的连线，竖直线
        /// </summary>
        void DrawVerFromFoldRectToTextRect(DrawingContext graphics, MatrixTreeNode node)
        {
            // This runs for leaves as well. It reads whatever FoldRect the node reports, and the
            // segment is skipped when it falls outside the tree area.
            Point p1 = new Point(node.Rect.X + node.Rect.Width / 2, node.FoldRect.Bottom);
            Point p2 = new Point(p1.X, node.TextRect.Top);

            if (IsCross(p1, p2))
                graphics.DrawLine(MatrixControl.Param.LinePen, p1, p2);
        }
        #endregion

        #region 计算树节点坐标
        public override void CalcuNodeRect()
        {
            // Roots are laid out left to right from NodeToLeft and NodeToTop. For example, with
            // RowHeight 26 and a root A at x=0 that has two childless children, the children sit
            // at x=26 and x=52, and the next root sits at x=78.
            double x = NodeToLeft;
 
            double y = NodeToTop;

            foreach (MatrixTreeNode node in Nodes)
            {
                CalcuTreeNodeRectangle(node, ref x, y);

                x += MatrixControl.Param.RowHeight;
            }
        }

        void CalcuTreeNodeRectangle(MatrixTreeNode node, ref double x, double y)
        {            
            // The column is RowHeight wide and runs from y to the bottom of the tree area, so a
            // deeper node gets a shorter column.
            node.Rect = new Rectangle(x, y, MatrixControl.Param.RowHeight,
                 Rect.Height - y
                );

            Rectangle rectText = node.TextRect;

            // TreeNodeMaxValue keeps the largest TextRect.Y + NameLength seen, which is the lowest
            // point any label reaches along the rotated text.
            if (rectText.Y + node.NameLength > TreeNodeMaxValue)
                TreeNodeMaxValue = rectText.Y + node.NameLength;
            double y1 = y + m_nodeOffset;
            // 然后计算子节点的各自矩形
            if (node.Nodes.Count > 0 && node.IsExpand)
            {
                foreach (MatrixTreeNode subnode in node.Nodes)
                {
                    // Because x is passed by reference, every descendant moves the shared cursor
                    // one column further right before it is laid out. The caller then continues to
                    // the right of the whole subtree.
                    x = x + MatrixControl.Param.RowHeight;
                    CalcuTreeNodeRectangle(subnode, ref x, y1);
                }
            }
        }

        #endregion
        /// <summary>
        /// 二分法查找指定区域
        /// </summary>
        static MatrixTreeNode BinarySearch(List<MatrixTreeNode> nodes, int lowIndex, int highIndex, double x)
        {
            // Recursive search over columns sorted by Rect.Left. An empty list arrives as (0, -1)
            // and returns null before any indexing.
            int guidIndex = (lowIndex + highIndex) / 2;
            //索引索引小于0，退出
            if (lowIndex > highIndex)
                return null;

            // Both edges are inclusive, so a point on a border shared by two columns matches
            // whichever column is probed first.
            if (x >= nodes[guidIndex].Rect.Left && x <= nodes[guidIndex].Rect.Right)
                return nodes[guidIndex];
            else if (nodes[guidIndex].Rect.Left > x)
                return BinarySearch(nodes, lowIndex, guidIndex - 1, x);
            else
                return BinarySearch(nodes, guidIndex + 1, highIndex, x);
        }

        #region 命中测试
        internal override HitTest GetHitTest(Point mousePt)
        {            
            // The fold icon is tested first, so a click on it reports HorFold even though the icon
            // lies inside the node's area.
            MatrixTreeNode node = this.GetNodeAt(mousePt);

            if (node != null)
            {
                Point ptCurrent = mousePt;

                //hit fold test
                Rectangle rect = node.FoldRect;

                if (rect.Contains(ptCurrent))
                {
                    return new HitTest(mousePt, HitTestCode.HorFold, node, Cursor.Default, Cursor.Default);
                }

                Rectangle rectNode;


                // A root's clickable area is its text column, stretched from the text's top down
                // to the bottom of the tree.
                if (node.Parent == null)
                {
                    rect = node.TextRect;
                    rectNode = rect.WithHeight(Rect.Height - node.TextRect.Top);
                }
                else
                {
                    // A child's clickable area uses its text column's X and width but starts at
                    // the parent's top, so it also covers the band above the child where the
                    // connector runs.
                    rect = node.TextRect;
                    double fr = rect.X;

                    rect = node.Parent.Rect;
                    double ia = rect.Y;

                    rect = node.TextRect;
                    double ib = rect.Width;

                    rect = Rect;
                    double ic = rect.Height;

                    rect = node.Parent.Rect;
                    rectNode = new Rectangle(fr, ia, ib, ic - rect.Top);
                }

                if (rectNode.Contains(mousePt))
                {
                    return new HitTest(mousePt, HitTestCode.HorNode, node, Cursor.Default, Cursor.Default);
                }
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
            Point pt = mousePt;

            //已知当前区域节点，在区域二分法查找
            MatrixTreeNode currNode = BinarySearch(VisibleNodes, 0, VisibleNodes.Count - 1, pt.X);           

            if (currNode != null)
            {
                if (currNode.Rect.Contains(pt))
                {
                    return currNode;
                }
                else
                {
                    // The point is above this node's column, inside the indent. For example, y=5
                    // over a child that starts at y=18 is checked against the ancestors' header
                    // bands.
                    return GetSelectedParentTreeNode(currNode, mousePt);
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs the ancestors and returns the first one whose band contains the point. The band
        /// starts at the ancestor's rect and is RowHeight tall, and its width is taken from the
        /// right edge of the node GetExpandLastNode returns. The climb returns null once it passes
        /// a root.
        /// </summary>
        private MatrixTreeNode GetSelectedParentTreeNode(MatrixTreeNode node, Point mousePt)
        {
            if (node.Parent == null)
                return null;

            MatrixTreeNode lastNode = GetExpandLastNode(node.Parent);

            double x = node.Parent.Rect.X;

            double y = node.Parent.Rect.Y;

            double width = lastNode.Rect.Right;

            double height = MatrixControl.Param.RowHeight;

            Rectangle rect = new Rectangle(x, y, width, height);

            if (rect.Contains(mousePt))
                return node.Parent;
            else
            {
                if (node.Parent != null)
                    return GetSelectedParentTreeNode(node.Parent, mousePt);
                else
                    return null;
            }
        }

        /// <summary>
        /// 获取X坐标树节点
        /// </summary>
        internal override MatrixTreeNode GetNodeAt(double coord)
        {
            // Returns null for a coordinate outside 0 to Width; otherwise it searches VisibleNodes
            // by X.
            double x = 0;

            double y = this.Width;

            if (coord >= x && coord <= y)
            {
                double mouseX = coord;

                return BinarySearch(VisibleNodes, 0, VisibleNodes.Count - 1, mouseX);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// 获取Screen的Nodes
        /// </summary>
        /// <returns>Nodes</returns>
        public override MatrixTreeNode[] GetScreenNodes()
        {
            // Starts at the column under the tree's start X, as reported by MainControl, and adds
            // the following visible nodes while they overlap the viewport horizontally. The result
            // is empty when MainControl is null or no column is at the start X.
            List<MatrixTreeNode> items = new List<MatrixTreeNode>();

            if (MainControl != null)
            {
                MatrixTreeNode startNode = GetNodeAt(MainControl.GetTreeStartX(this));

                if (startNode != null)
                {
                    items.Add(startNode);

                    int index = VisibleNodes.IndexOf(startNode) + 1;

                    Rectangle rect = new Rectangle(MainControl.GetTreeStartX(this), MainControl.GetTreeStartY(this), TreeWidth, TreeHeight);

                    for (int i = VisibleNodes.Count; index < i; index++)
                    {
                        MatrixTreeNode node = VisibleNodes[index];

                        var r = node.Rect;

                        // Columns are ordered left to right, so the first one past the viewport
                        // ends the scan.
                        if (r.Right >= rect.Left && r.Left <= rect.Right)
                            items.Add(node);
                        else
                            break;
                    }
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Keeps the on-screen columns that overlap the closed range from v1 to v2; a column that
        /// only touches an end still counts.
        /// </summary>
        public override MatrixTreeNode[] GetTeeNodes(double v1, double v2)
        {
            List<MatrixTreeNode> items = new List<MatrixTreeNode>();
            foreach (MatrixTreeNode node in ScreenNodes)
            {
                if (node.Rect.Left <= v2 && node.Rect.Right >= v1)
                {
                    items.Add(node);
                }
            }
            return items.ToArray();
        }
    }
}
