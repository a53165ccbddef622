/*
 * Draws the cell area of a matrix whose rows come from the vertical tree (VerTree) and whose
 * columns come from the horizontal tree (HorTree), and handles pointer input on that area. Render
 * paints in layers: a white background, then shading for virtual or collapsed rows and columns,
 * then selection highlights, grid lines and relation arrows, with relation counts on top when
 * VisibleDigit is set. Relations live in DataRelations and are matched to each row and column pair
 * according to DirectionType. Pens are registered per relation type by AddRelationColor and looked
 * up by GetPen. A pointer press hit-tests a cell, updates the tree selection and notifies
 * MainControl; dragging with the left button selects by rectangle, and release clears the drag
 * state. GetImage renders either the on-screen nodes or all visible nodes into a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using DataCell = MelveRel.Controls.Matrix.Models.DataCell;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;

namespace MelveRel.Controls.Matrix.Views
{
    public partial class MatrixRegion : UserControl, IConvertToImage
    {
        /// <summary>
        /// 行树实体。
        /// Row tree entity.
        /// </summary>
        private MatrixTree m_verTree;
        /// <summary>
        /// 行树实体。
        /// Row tree entity.
        /// </summary>
        public MatrixTree VerTree { get => m_verTree; set => m_verTree = value; }
        /// <summary>
        /// 列树实体。
        /// Column tree entity.
        /// </summary>
        private MatrixTree m_horTree;
        /// <summary>
        /// 列树实体。
        /// Column tree entity.
        /// </summary>
        public MatrixTree HorTree { get => m_horTree; set => m_horTree = value; }
        /// <summary>
        /// 选择矩形区域。
        /// Select rectangle area.
        /// </summary>
        private Rect m_selectedRect = ExtendClass.EmptyRect;
        /// <summary>
        /// 按鼠标时的坐标。
        /// Mouse coordinates when pressed.
        /// </summary>
        private Point m_downPoint = ExtendClass.EmptyPoint;

        /// <summary>
        /// 是否显示数据。
        /// Whether to display data.
        /// </summary>
        private bool m_visibleDigit = true;
        /// <summary>
        /// 是否显示数据。
        /// Whether to display data.
        /// </summary>
        public bool VisibleDigit
        {
            get => m_visibleDigit;
            set
            {
                if (m_visibleDigit != value)
                {
                    // Only the flag changes here; the new value takes effect the next time
                    // DrawCellData or DrawAllCellData runs.
                    m_visibleDigit = value;
                }
            }
        }

        /// <summary>
        /// 关系的方向。
        /// Direction of the relationship.
        /// </summary>
        private DirectioinType m_directionType = DirectioinType.RowToCol;
        /// <summary>
        /// 关系的方向。
        /// The direction of the relationship.
        /// </summary>
        public DirectioinType DirectionType
        {
            get => m_directionType;
            set
            {
                if (m_directionType != value)
                {
                    m_directionType = value;
                    // Cached text parameters are dropped because the relation counts drawn by
                    // DrawCellText are computed differently for each direction.
                    m_formattedParams.Clear();
                }
            }
        }

        /// <summary>
        /// 数据关系的集合。
        /// Data relationship collection.
        /// </summary>
        private DataRelation.Collection m_relations = null;
        /// <summary>
        /// 数据关系的集合。
        /// Dataset relationship collection.
        /// </summary>
        internal DataRelation.Collection DataRelations
        {
            get
            {
                // Created on first access, so this getter never returns null and callers can query
                // it without a check.
                if (m_relations == null) m_relations = new DataRelation.Collection();
                return m_relations;
            }
        }

        /// <summary>
        /// 选中的行节点。
        /// Selected row nodes.
        /// </summary>
        public MatrixTreeNode[] SelectedRowNodes
        {
            get
            {
                // Returns an empty array rather than null when no tree is attached, so callers can
                // enumerate the result directly.
                if (VerTree == null) return Array.Empty<MatrixTreeNode>();
                else return VerTree.ScreenNodes.Where(s => s.IsSelected).ToArray();
            }
        }

        /// <summary>
        /// 选中的列节点。
        /// Selected column nodes.
        /// </summary>
        public MatrixTreeNode[] SelectedColumnNodes
        {
            get
            {
                if (HorTree == null) return Array.Empty<MatrixTreeNode>();
                else return HorTree.ScreenNodes.Where(s => s.IsSelected).ToArray();
            }
        }

        /// <summary>
        /// 主控件。
        /// Main control.
        /// </summary>
        public MatrixControl MainControl { get; set; }

        /// <summary>
        /// 数据关系的箭头长度。
        /// Data relationship arrow length.
        /// </summary>
        private int m_arrowToEdge = 6;
        /// <summary>
        /// 箭头的尺寸。
        /// Arrow size.
        /// </summary>
        private int m_arrowSize = 3;

        /// <summary>
        /// Dashed pens keyed by relation type. FormPen adds an entry only for non-solid types and
        /// removes it when a type is registered again as solid. GetPen falls back to the solid pen
        /// when a type has no entry here.
        /// </summary>
        internal Dictionary<string, Pen> m_relatoinDashPens = new Dictionary<string, Pen>();
        /// <summary>
        /// Solid pens keyed by relation type. FormPen writes one on every registration. Types that
        /// were never registered get a new blue pen from GetSoildPen instead.
        /// </summary>
        internal Dictionary<string, Pen> m_relatoinSoildPens = new Dictionary<string, Pen>();
        /// <summary>
        /// Color registered for each relation type by AddRelationColor; when a type is registered
        /// again, the later color replaces the earlier one.
        /// </summary>
        internal Dictionary<string, Color> m_relationTypeDicts = new Dictionary<string, Color>(); //矩阵图例关系类型的列表
        /// <summary>
        /// Line style registered for each relation type: true means solid, false means dashed.
        /// </summary>
        internal Dictionary<string, bool> m_relationTypeStyles = new Dictionary<string, bool>(); //关系类型的画笔（实线、虚线）

        /// <summary>
        /// Searched by GetFormattedText using the row and column node pair, and cleared whenever
        /// DirectionType changes.
        /// </summary>
        private List<FormattedTextParam> m_formattedParams = new List<FormattedTextParam>();  //关系个数的绘图参数缓存

        /// <summary>
        /// 按下鼠标时的单击信息。
        /// Hit information when the mouse was pressed.
        /// </summary>
        private HitTest m_downHitTest = null;
        /// <summary>
        /// 控制键是否按下。
        /// Whether the control key is pressed.
        /// </summary>
        private bool m_ctrlDown = false;
        /// <summary>
        /// 按下的鼠标键。
        /// The pressed mouse button.
        /// </summary>
        private MouseButton m_mouseButton = MouseButton.None;
        /// <summary>
        /// 上次按下鼠标的时间。
        /// Time of the last pointer press.
        /// </summary>
        private DateTime m_lastPointerPressedTime = DateTime.MinValue;
        /// <summary>
        /// 双击的时间间隔（毫秒）。
        /// Double-click interval in milliseconds.
        /// </summary>
        private int m_timeInterval = 300;
        /// <summary>
        /// 关系类型不同时的画笔。
        /// Pen used when relation types differ.
        /// </summary>
        private Pen m_notEqual = new Pen(Colors.Blue.ToUInt32());

        /// <summary>
        /// Loads the control's XAML-defined content.
        /// </summary>
        public MatrixRegion()
        {
            InitializeComponent();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            // Nothing is drawn until the main control and both trees are attached, because the
            // start coordinates and the tree sizes come from them.
            if (MainControl == null || HorTree == null || VerTree == null) return;

            double width = MainControl.GetTreeWith(HorTree);
            double height = MainControl.GetTreeHeight(VerTree);
            double startX = GetStartX();
            double startY = GetStartY();
            Rect treeRect = new Rect(startX, startY, width, height);

            // The white fill covers the tree-sized rectangle at the start offset that the main
            // control reports for its trees.
            context.FillRectangle(Brushes.White, treeRect,0f); //背景白色 Background white  

            // The order matters because each fill paints over the one before it: selection covers
            // the virtual shading, the cross rectangle covers the selected bands, and grid lines
            // and arrows are drawn last so they stay visible.
            DrawVirtualRowColumn(context);
            DrawSelectedRegion(context);
            DrawCell(context);
            DrawCellData(context);
        }

        /// <summary>
        /// 天蓝色虚影节点（虚影行列）。
        /// Sky blue shadow node (shadow row column).
        /// </summary>
        private void DrawVirtualRowColumn(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;

            //区域右侧天蓝色单元格 Area right side sky blue cell
            double startX = GetStartX();
            double startY = GetStartY();
            // Virtual nodes and collapsed parent nodes get their whole row shaded, marking rows
            // whose cells hold aggregated counts rather than arrows.
            IEnumerable<MatrixTreeNode> verTreeNodes = VerTree.ScreenNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            foreach (MatrixTreeNode node in verTreeNodes)
            {
                // The band starts at the column tree's start X and is HorTree.ScreenNodeLength
                // wide, with the node's own top and height.
                Rect lastRowRect = new Rect(startX, node.Rect.Top, HorTree.ScreenNodeLength, node.Rect.Height);  // 区域右侧天蓝色 Sky blue on the right side of the region
                graphics.FillRectangle(MatrixControl.Param.VirtualCellBrush, lastRowRect, 0f);
            }

            //右侧天蓝色单元格 Sky blue cell on the right
            IEnumerable<MatrixTreeNode> horTreeNodes = HorTree.ScreenNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            foreach (MatrixTreeNode node in horTreeNodes)
            {
                // Columns are shaded the same way, spanning VerTree.ScreenNodeLength downward from
                // the row tree's start Y.
                Rect lastRowRect = new Rect(node.Rect.X, startY, node.Rect.Width, VerTree.ScreenNodeLength);  //右侧天蓝色 Sky-blue on the right
                graphics.FillRectangle(MatrixControl.Param.VirtualCellBrush, lastRowRect, 0f);
            }
        }

        /// <summary>
        /// 在指定范围内绘制选中的行列。
        /// Draw the selected row and column in the specified range.
        /// </summary>
        private void DrawSelectedRegion(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;

            //选取矩形区域 Select rectangle area
            if (m_selectedRect != ExtendClass.EmptyRect)
            {
                //根据虚影坐标 Based on dashed coordinates
                MatrixTreeNode[] rowNodes = VerTree.GetTeeNodes(m_selectedRect.Top, m_selectedRect.Bottom); //根据虚影坐标得树节点
                foreach (MatrixTreeNode node in rowNodes)
                {
                    DrawSelectedRow(graphics, node);
                }

                //根据虚影坐标 Based on dashed coordinates
                MatrixTreeNode[] colNodes = HorTree.GetTeeNodes(m_selectedRect.Left, m_selectedRect.Right); //根据虚影坐标得树节点
                foreach (MatrixTreeNode node in colNodes)
                {
                    DrawSelectedColumn(graphics, node);
                }

                // The area where the selected rows and selected columns overlap gets the cross
                // brush on top of both bands.
                DrawCrossRectangle(graphics, rowNodes, colNodes);
            }
            else
            {
                MatrixTreeNode[] verTreeNodes = VerTree.ScreenNodes.Where(s => s.IsSelected).ToArray(); //找树节点 Find tree node 
                foreach (MatrixTreeNode node in verTreeNodes)
                {
                    if (node.IsSelected) DrawSelectedRow(graphics, node);
                }

                MatrixTreeNode[] horTreeNodes = HorTree.ScreenNodes.Where(s => s.IsSelected).ToArray();
                foreach (MatrixTreeNode node in horTreeNodes)
                {
                    if (node.IsSelected) DrawSelectedColumn(graphics, node);
                }

                // Uses the same arrays as the loops above, so the cross area matches exactly the
                // rows and columns that were just highlighted.
                DrawCrossRectangle(graphics, verTreeNodes, horTreeNodes);
            }
        }

        /// <summary>
        /// 绘制选中的行（画树叶子节点）。
        /// Draw rows of selected tree.
        /// </summary>
        internal void DrawSelectedRow(DrawingContext graphics, MatrixTreeNode vnode)
        {
            if (HorTree == null) return;

            // The band runs from the column tree's start X across HorTree.ScreenNodeLength, at the
            // row's Y and height.
            Rect lastRowRect = new Rect(GetStartX(), vnode.Rect.Y, HorTree.ScreenNodeLength, vnode.Rect.Height);
            graphics.FillRectangle(MatrixControl.Param.SelectedCellBrush, lastRowRect,0f);
        }
        /// <summary>
        /// 绘制选中的列（画树叶子节点）。
        /// Draw rows of the selected column.
        /// </summary>
        internal void DrawSelectedColumn(DrawingContext graphics, MatrixTreeNode hnode)
        {
            if (VerTree == null) return;

            // The band runs from the row tree's start Y down VerTree.ScreenNodeLength, at the
            // column's X and width.
            Rect lastColRect = new Rect(hnode.Rect.X, GetStartY(), hnode.Rect.Width, VerTree.ScreenNodeLength);
            graphics.FillRectangle(MatrixControl.Param.SelectedCellBrush, lastColRect, 0f);
        }

        /// <summary>
        /// 绘制交叉的稀疏框区域。
        /// Draw cross sparse frame area.
        /// </summary>
        private void DrawCrossRectangle(DrawingContext graphics, MatrixTreeNode[] rowNodes, MatrixTreeNode[] colNodes)
        {
            // Without at least one row and one column there is no overlap to fill, and the
            // indexing below would fail.
            if (rowNodes.Length == 0 || colNodes.Length == 0) return;

            // The first node is treated as the top or left edge and the last as the bottom or
            // right edge, so both arrays must be in screen order. Example: rows at Y 40 to 100 and
            // columns at X 20 to 80 give the rectangle (20, 40, 60, 60).
            Rect rect = new Rect(colNodes[0].Rect.X, rowNodes[0].Rect.Y,
                                 colNodes[colNodes.Length - 1].Rect.Right - colNodes[0].Rect.X,
                                 rowNodes[rowNodes.Length - 1].Rect.Bottom - rowNodes[0].Rect.Y);

            graphics.FillRectangle(MatrixControl.Param.CrossBrush, rect, 0f);
        }

        /// <summary>
        /// 画格子分割线 Draw lattice dividing lines
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawCell(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;
            // Both lists must be non-empty because their last elements are read below to bound the
            // lines.
            if (VerTree.ScreenNodes.Count == 0 || HorTree.ScreenNodes.Count == 0) return;

            // 画行 Draw lines
            MatrixTreeNode lastHorizontalNode = HorTree.ScreenNodes[HorTree.ScreenNodes.Count - 1];
            // Horizontal lines stop at the smaller of the last column's right edge and the
            // control's Width. Example: a right edge of 800 and a Width of 600 give 600.
            double width = Math.Min(lastHorizontalNode.Rect.Right, Width);
            foreach (MatrixTreeNode node in VerTree.ScreenNodes)
            {
                // One line is drawn along each row's bottom edge, starting at x = 0.
                Point startPost = new Point(0, node.Rect.Bottom);
                Point endPost = new Point(width, startPost.Y);
                graphics.DrawLine(MatrixControl.Param.CellPen, startPost, endPost);
            }

            // 画列 Draw column
            MatrixTreeNode lastVerticalNode = VerTree.ScreenNodes[VerTree.ScreenNodes.Count - 1];
            // Vertical lines stop at the last row's bottom edge or at Height - 2, whichever is
            // smaller.
            double height = Math.Min(lastVerticalNode.Rect.Bottom, Height - 2);
            foreach (MatrixTreeNode node in HorTree.ScreenNodes)
            {
                Point startPost = new Point(node.Rect.Right, 0);
                Point endPost = new Point(startPost.X, height);
                graphics.DrawLine(MatrixControl.Param.CellPen, startPost, endPost);
            }
        }

        /// <summary>
        /// 绘制数据单元格。
        /// Create data cells.
        /// </summary>
        private void DrawCellData(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;
            // Arrows are drawn before the count text, so the numbers appear on top of them.
            DrawCellArrow(graphics, VerTree.ScreenNodes, HorTree.ScreenNodes);
            if (VisibleDigit) DrawCellText(graphics, VerTree.ScreenNodes, HorTree.ScreenNodes);
        }

        /// <summary>
        /// 绘制单元格的箭头。
        /// Draw cell arrows.
        /// </summary>
        private void DrawCellArrow(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            // Only non-virtual, expanded nodes get arrows. Cells of virtual or collapsed nodes
            // show counts from DrawCellText instead.
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => !s.IsVirtualNode && s.IsExpand);
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => !s.IsVirtualNode && s.IsExpand);

            foreach (MatrixTreeNode rowNode in verNodes)
            {
                foreach (MatrixTreeNode colNode in horNodes)
                {
                    // The relations are searched once per visible cell, so the cost grows with
                    // rows × columns × relations.
                    DataRelation[] drs = GetRelations(rowNode, colNode);
                    if (drs.Length != 0) DrawDataArrow(graphics, rowNode, colNode, drs);
                }
            }
        }

        private DataRelation[] GetRelations(MatrixTreeNode rowNode, MatrixTreeNode colNode)
        {
            DataRelation[] result;
            // RowToCol matches relations whose source is the row and whose target is the column,
            // ColtoRow matches the reverse, and Both accepts either orientation. Example: for row
            // A and column B, Both returns A→B and B→A.
            switch (DirectionType)
            {
                case DirectioinType.RowToCol:
                    result = DataRelations.Where(s => s.SrcID == rowNode.ID && s.TrgID == colNode.ID).ToArray();
                    break;
                case DirectioinType.ColtoRow:
                    result = DataRelations.Where(s => s.SrcID == colNode.ID && s.TrgID == rowNode.ID).ToArray();
                    break;
                case DirectioinType.Both:
                    result = DataRelations.Where(s => s.SrcID == rowNode.ID && s.TrgID == colNode.ID ||
                                                       s.SrcID == colNode.ID && s.TrgID == rowNode.ID).ToArray();
                    break;
                default:
                    // An unknown direction yields no relations, so DrawCellArrow skips the cell.
                    result = Array.Empty<DataRelation>();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the starting X coordinate for rendering.
        /// </summary>
        private double GetStartX()
        {
            double result = 0;
            if (MainControl != null)
            {
                // The offset comes from the main control's own column tree, not from this region's
                // HorTree.
                result = MainControl.GetTreeStartX(MainControl.horTree);
            }
            return result;
        }
        /// <summary>
        /// Gets the starting Y coordinate for rendering.
        /// </summary>
        private double GetStartY()
        {
            double result = 0;
            if (MainControl != null)
            {
                // Likewise, the Y offset comes from the main control's row tree.
                result = MainControl.GetTreeStartY(MainControl.verTree);
            }
            return result;
        }

        /// <summary>
        /// 绘制箭头。
        /// Draw an arrow.
        /// </summary>
        private void DrawDataArrow(DrawingContext graphics, MatrixTreeNode rowNode, MatrixTreeNode colNode, DataRelation[] drs)
        {
            // There is no default case, so any other direction draws no arrow.
            switch (DirectionType)
            {
                case DirectioinType.RowToCol:
                    DrawDataArrowRowToCol(graphics, rowNode, colNode, drs);
                    break;
                case DirectioinType.ColtoRow:
                    DrawDataArrowColToRow(graphics, rowNode, colNode, drs);
                    break;
                case DirectioinType.Both:
                    DrawDataArrowBoth(graphics, rowNode, colNode, drs);
                    break;
            }
        }

        /// <summary>
        /// 绘制箭头，从行至列。
        /// Draws arrows, from row to column.
        /// </summary>
        private void DrawDataArrowRowToCol(DrawingContext graphics, MatrixTreeNode rowNode, MatrixTreeNode colNode, DataRelation[] drs)
        {
            // The cell rectangle takes the column's X and width and the row's Y and height.
            Rect arrowBorder = new Rect(colNode.Rect.X, rowNode.Rect.Y, colNode.Rect.Width, rowNode.Rect.Height);

            // One relation draws a single arrow, two draw a pair of offset arrows, and three or
            // more draw one arrow styled by their shared type plus a count.
            if (drs.Length == 1)
            {
                DrawSingleArrow(graphics, arrowBorder, true, drs[0].RelationType);
            }
            else if (drs.Length == 2)
            {
                DrawTwoSingleArrow(graphics, arrowBorder, true, new[] { drs[0].RelationType, drs[1].RelationType });
            }
            else
            {
                DrawSingleArrow(graphics, arrowBorder, true, drs);
            }
        }

        /// <summary>
        /// 绘制箭头, 从列至行。
        /// Draws arrows, from column to row.
        /// </summary>
        private void DrawDataArrowColToRow(DrawingContext graphics, MatrixTreeNode rowNode, MatrixTreeNode colNode, DataRelation[] drs)
        {
            Rect arrowBorder = new Rect(colNode.Rect.X, rowNode.Rect.Y, colNode.Rect.Width, rowNode.Rect.Height);

            // Same as the row-to-column layout, with every arrow reversed.
            if (drs.Length == 1)
                DrawSingleArrow(graphics, arrowBorder, false, drs[0].RelationType);
            else if (drs.Length == 2)
                DrawTwoSingleArrow(graphics, arrowBorder, false, new[] { drs[0].RelationType, drs[1].RelationType });
            else
                DrawSingleArrow(graphics, arrowBorder, false, drs);
        }

        /// <summary>
        /// 绘制箭头, 行 和 列。
        /// Draws arrows, rows and columns.
        /// </summary>
        private void DrawDataArrowBoth(DrawingContext graphics, MatrixTreeNode rowNode, MatrixTreeNode colNode, DataRelation[] drs)
        {
            // In Both mode, the arrow's direction is taken from each relation's source rather than
            // from the mode.
            Rect arrowBorder = new Rect(colNode.Rect.X, rowNode.Rect.Y, colNode.Rect.Width, rowNode.Rect.Height);

            if (drs.Length == 1)
            {
                // A relation whose source and target are equal matches both clauses of the Both
                // filter; it is drawn as two parallel arrows of the same type.
                if (drs[0].SrcID == drs[0].TrgID)
                    DrawTwoSingleArrow(graphics, arrowBorder, true, new[] { drs[0].RelationType, drs[0].RelationType }); //both相同关系
                else
                    DrawSingleArrow(graphics, arrowBorder, drs[0].SrcID == rowNode.ID, drs[0].RelationType);
            }
            else if (drs.Length == 2)
            {
                // Two relations with the same source run the same way and are drawn as parallel
                // arrows; otherwise they point opposite ways and are drawn as one double-headed
                // arrow.
                if (drs[0].SrcID == drs[1].SrcID)
                    DrawTwoSingleArrow(graphics, arrowBorder, drs[0].SrcID == rowNode.ID,
                                       new[] { drs[0].RelationType, drs[1].RelationType });
                else
                    DrawBothwayArrow(graphics, arrowBorder, drs);
            }
            else
            {
                // With three or more relations, a single shared source gives one arrow; mixed
                // sources give a double-headed arrow.
                if (drs.Select(s => s.SrcID).Distinct().Count() == 1)   // 相同方向关系
                    DrawSingleArrow(graphics, arrowBorder, drs[0].SrcID == rowNode.ID, drs);
                else DrawBothwayArrow(graphics, arrowBorder, drs.Length, drs);
            }
        }

        /// <summary>
        /// 绘制箭头。
        /// Draw an arrow.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        /// <param name="rowToCol">行关系列：1，列关系列：0</param>
        /// <param name="relationType"></param>
        private void DrawSingleArrow(DrawingContext graphics, Rect rc, bool rowToCol, string relationType)
        {
            // The line uses the type's dashed pen when one is registered, while the head always
            // uses the solid pen, so arrowheads stay solid.
            Pen arrowPen = GetPen(relationType, false);
            Pen arrowBrushPen = GetPen(relationType, true);

            // If either pen lookup yields null, the arrow is skipped.
            if (arrowPen == null || arrowBrushPen == null) return;

            // A row-to-column arrow runs from the cell's bottom-left to its top-right, each inset
            // by m_arrowToEdge. Example: rc (0, 0, 30, 20) gives the line (6, 14) to (24, 6) and
            // the head points (21, 6), (24, 6), (24, 9).
            if (rowToCol)
            {
                Point startPt = new Point(rc.X + m_arrowToEdge, rc.Bottom - m_arrowToEdge);
                Point endPt = new Point(rc.Right - m_arrowToEdge, rc.Y + m_arrowToEdge);
                graphics.DrawLine(arrowPen, startPt, endPt);

                Point pt1 = new Point(endPt.X - m_arrowSize, endPt.Y);
                Point pt2 = new Point(endPt.X, endPt.Y + m_arrowSize);

                ExtendClass.DrawLines(graphics, arrowBrushPen, new[] { pt1, endPt, pt2 });
            }
            else
            {
                // A column-to-row arrow runs the other way. For the same rc, the head sits at (6,
                // 14) with the points (6, 11) and (9, 14).
                Point startPt = new Point(rc.Right - m_arrowToEdge, rc.Y + m_arrowToEdge);
                Point endPt = new Point(rc.X + m_arrowToEdge, rc.Bottom - m_arrowToEdge);
                graphics.DrawLine(arrowPen, startPt, endPt);

                Point pt1 = new Point(endPt.X, endPt.Y - m_arrowSize);
                Point pt2 = new Point(endPt.X + m_arrowSize, endPt.Y);

                ExtendClass.DrawLines(graphics, arrowBrushPen, new[] { pt1, endPt, pt2 });
            }
        }

        private void DrawSingleArrow(DrawingContext graphics, Rect rc, bool rowToCol, DataRelation[] drs)
        {
            bool allSameValue = true;
            // Comparing neighbours is enough because equality is transitive. A single-element
            // array skips the loop and counts as all the same.
            for (int i = 0; i < drs.Length - 1; i++)
            {
                if (drs[i].RelationType != drs[i + 1].RelationType)
                {
                    allSameValue = false;
                    break;
                }
            }
            if (allSameValue)
            {
                DrawSingleArrow(graphics, rc, rowToCol, drs[0].RelationType);
            }
            else
            {
                // When relation types are mixed, the arrow uses the pens of the fallback type key
                // that GetPen also uses for empty types.
                DrawSingleArrow(graphics, rc, rowToCol, "关系");
            }

            // 绘制箭头关系的个数 Draw the number of arrow relationships
            DrawArrowCount(graphics, rc, drs.Length);
        }

        /// <summary>
        /// 绘制两条箭头。
        /// Draw two arrows.
        /// </summary>
        private void DrawTwoSingleArrow(DrawingContext graphics, Rect rect, bool rowToCol, string[] relationTypes)
        {
            // Both types are read below, so fewer than two means nothing is drawn.
            if (relationTypes.Length < 2) return;

            Rect vpRect = rect;
            {
                Rect rc = vpRect;
                // The first arrow is shifted 2 left and m_arrowSize + 1 up, and the second 2 right
                // and m_arrowSize - 1 down. With m_arrowSize 3 on rc (0, 0, 30, 20), the origins
                // are (-2, -4) and (2, 2).
                rc = new Rect(rc.X - 2, rc.Y - m_arrowSize - 1, rc.Width, rc.Height);
                DrawSingleArrow(graphics, rc, rowToCol, relationTypes[0]);
            }
            Rect rpRect = rect;
            {
                Rect rc = rpRect;
                rc = new Rect(rc.X + 2, rc.Y + m_arrowSize -1, rc.Width, rc.Height);
                DrawSingleArrow(graphics, rc, rowToCol, relationTypes[1]);
            }
        }

        /// <summary>
        /// 绘制关系个数。
        /// Draw the number of relationships.
        /// </summary>
        private void DrawArrowCount(DrawingContext graphics, Rect rc, int count)
        {

        }

        /// <summary>
        /// 绘制双向箭头。
        /// Draw double-headed arrow.
        /// </summary>
        private void DrawBothwayArrow(DrawingContext graphics, Rect rc, DataRelation[] drs)
        {
            bool allSameValue = true;
            for (int i = 0; i < drs.Length - 1; i++)
            {
                if (drs[i].RelationType != drs[i + 1].RelationType)
                {
                    allSameValue = false;
                    break;
                }
            }
            // With a shared type, the pen is that type's dashed-or-solid pen. With mixed types,
            // pen stays null and the blue m_notEqual pen is used.
            Pen pen = null;
            if (allSameValue) pen = GetPen(drs[0].RelationType, false);
            if (pen == null) pen = m_notEqual;

            //正向箭头 Positive arrow
            Point point1 = new Point(rc.X + m_arrowToEdge, rc.Bottom - m_arrowToEdge);
            Point point2 = new Point(rc.Right - m_arrowToEdge, rc.Y + m_arrowToEdge);
            graphics.DrawLine(pen, point1, point2);
            Point pt1 = new Point(point2.X - m_arrowSize, point2.Y);
            Point pt2 = new Point(point2.X, point2.Y + m_arrowSize);

            ExtendClass.DrawLines(graphics, pen, new[] { pt1, point2, pt2 });

            //反向箭头 reverse arrow
            Point pt3 = new Point(point1.X, point1.Y - m_arrowSize);
            Point pt4 = new Point(point1.X + m_arrowSize, point1.Y);

            ExtendClass.DrawLines(graphics, pen, new[] { pt3, point1, pt4 });
        }

        /// <summary>
        /// 绘制双向箭头。
        /// Draw double-headed arrow.
        /// </summary>
        private void DrawBothwayArrow(DrawingContext graphics, Rect rc, int count, DataRelation[] drs)
        {
            // Draws the double-headed arrow first, then hands the relation count to
            // DrawArrowCount.
            DrawBothwayArrow(graphics, rc, drs);
            DrawArrowCount(graphics, rc, count);
        }

        /// <summary>
        /// 获取画笔。
        /// Get the pen.
        /// </summary>
        public Pen GetPen(string relationType, bool soild)
        {
            // Null or empty types are mapped to the same fallback key that FormPen uses, so
            // unnamed types share one set of pens.
            if (String.IsNullOrEmpty(relationType)) relationType = "关系";
            // soild = true returns the solid pen used for arrowheads; false returns the dashed pen
            // when the type was registered as dashed, and the solid pen otherwise.
            if (soild)
            {
                return GetSoildPen(relationType);
            }
            else
            {
                if (m_relatoinDashPens.ContainsKey(relationType)) return m_relatoinDashPens[relationType];
                else
                {
                    return GetSoildPen(relationType);
                }
            }
        }

        private Pen GetSoildPen(string relationType)
        {
            Pen soildPen = null;
            if (m_relatoinSoildPens.ContainsKey(relationType)) soildPen = m_relatoinSoildPens[relationType];
            else soildPen = new Avalonia.Media.Pen(Colors.Blue.ToUInt32());
            return soildPen;
        }

        /// <summary>
        /// 画格子数据。
        /// Draw grid data.
        /// </summary>
        private void DrawCellText(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            // Each direction runs two passes: collapsed or virtual rows against the columns, then
            // collapsed or virtual columns against the rows.
            if (DirectionType == DirectioinType.RowToCol)
            {
                DrawRowCellTextRowRowToCol(graphics, verTreeNodes, horTreeNodes);
                DrawRowCellTextColRowToCol(graphics, verTreeNodes, horTreeNodes);
            }
            else if (DirectionType == DirectioinType.ColtoRow)
            {
                DrawRowCellTextRowColToRow(graphics, verTreeNodes, horTreeNodes);
                DrawRowCellTextColColToRow(graphics, verTreeNodes, horTreeNodes);
            }
            else if (DirectionType == DirectioinType.Both)
            {
                DrawRowCellTextRowBoth(graphics, verTreeNodes, horTreeNodes);
                DrawRowCellTextColBoth(graphics, verTreeNodes, horTreeNodes);
            }
        }

        /// <summary>
        /// 画格子数据行的关系个数,指向列的箭头。
        /// Draw the number of relationships in the grid data rows, pointing to the arrow of the column.
        /// </summary>
        private void DrawRowCellTextRowRowToCol(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            // Only virtual rows and collapsed parent rows are counted here; their cells summarise
            // the relations of their subtree.
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => !s.IsVirtualNode);
            foreach (MatrixTreeNode verNode in verNodes)
            {
                // Collects the IDs from the row's GetChildNodes(true) result; the cell's count is
                // built from relations of these nodes.
                string[] rowIDs = verNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                // A row with no child IDs has nothing to count and is skipped.
                if (rowIDs == null || rowIDs.Length == 0) continue;
                // Relations are filtered once per row to those whose source lies in its subtree,
                // so the inner loop only has to match targets.
                DataRelation[] drs = DataRelations.Where(s => rowIDs.Contains(s.SrcID)).ToArray();

                foreach (MatrixTreeNode horNode in horNodes)
                {
                    // Example: a collapsed row with children r1 and r2, and relations r1→c, r2→c
                    // and r2→d, shows 2 in column c and 1 in column d.
                    int count = drs.Count(s => s.TrgID == horNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        // The count text is centred in the cell, and nothing is drawn when no
                        // formatted text is returned.
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 画格子数据列的关系个数,指向列的箭头。
        /// Draw the number of relationships in the column of the grid data, pointing to the arrow of the column.
        /// </summary>
        private void DrawRowCellTextColRowToCol(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            // The column pass mirrors the row pass: collapsed or virtual columns aggregate
            // relations that target their subtree.
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => !s.IsVirtualNode);

            foreach (MatrixTreeNode horNode in horNodes)
            {
                string[] colIDs = horNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                if (colIDs == null || colIDs.Length == 0) continue;
                DataRelation[] drs = DataRelations.Where(s => colIDs.Contains(s.TrgID)).ToArray();

                foreach (MatrixTreeNode verNode in verNodes)
                {
                    // Counts the relations from this row into the column's subtree.
                    int count = drs.Count(s => s.SrcID == verNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 画格子数据行的关系个数,指向行的箭头。
        /// Draw the number of relationships in the grid data rows, pointing to the arrow of the row.
        /// </summary>
        private void DrawRowCellTextRowColToRow(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => !s.IsVirtualNode);

            foreach (MatrixTreeNode verNode in verNodes)
            {
                string[] rowIDs = verNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                if (rowIDs == null || rowIDs.Length == 0) continue;
                // In ColtoRow mode the roles swap: relations are kept when their target lies in
                // the row's subtree.
                DataRelation[] drs = DataRelations.Where(s => rowIDs.Contains(s.TrgID)).ToArray();

                foreach (MatrixTreeNode horNode in horNodes)
                {

                    // Counts the relations whose source is this column.
                    int count = drs.Count(s => s.SrcID == horNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 画格子数据列的关系个数,指向行的箭头。
        /// Draw the number of relationships in the column of the grid data, pointing to the arrow of the line.
        /// </summary>
        private void DrawRowCellTextColColToRow(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => !s.IsVirtualNode);

            foreach (MatrixTreeNode horNode in horNodes)
            {
                string[] colIDs = horNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                if (colIDs == null || colIDs.Length == 0) continue;
                // Keeps relations whose source lies in the column's subtree; the inner loop then
                // counts those that target each row.
                DataRelation[] drs = DataRelations.Where(s => colIDs.Contains(s.SrcID)).ToArray();

                foreach (MatrixTreeNode verNode in verNodes)
                {
                    int count = drs.Count(s => s.TrgID == verNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 画格子数据行的关系个数，都是箭头。
        /// Draw the number of relationships in the grid data rows, all of which are arrows.
        /// </summary>
        private void DrawRowCellTextRowBoth(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => !s.IsVirtualNode);

            foreach (MatrixTreeNode verNode in verNodes)
            {
                string[] rowIDs = verNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                if (rowIDs == null || rowIDs.Length == 0) continue;
                // In Both mode, a relation is kept when either end lies in the row's subtree.
                DataRelation[] drs = DataRelations.Where(s => rowIDs.Contains(s.SrcID) || rowIDs.Contains(s.TrgID)).ToArray();

                foreach (MatrixTreeNode horNode in horNodes)
                {
                    // Counts a relation when the column is at either end. Example: c→r1 and r2→c
                    // both count for column c, giving 2.
                    int count = drs.Count(s => s.SrcID == horNode.ID || s.TrgID == horNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 画格子数据列的关系个数，都是箭头。
        /// Draw the number of relationships in the grid data column, all of which are arrows.
        /// </summary>
        private void DrawRowCellTextColBoth(DrawingContext graphics, List<MatrixTreeNode> verTreeNodes, List<MatrixTreeNode> horTreeNodes)
        {
            if (VerTree == null || HorTree == null) return;
            IEnumerable<MatrixTreeNode> horNodes = horTreeNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            IEnumerable<MatrixTreeNode> verNodes = verTreeNodes.Where(s => !s.IsVirtualNode);

            foreach (MatrixTreeNode horNode in horNodes)
            {
                string[] colIDs = horNode.GetChildNodes(true).Select(s => s.ID).ToArray();
                if (colIDs == null || colIDs.Length == 0) continue;
                // Keeps relations with either end in the column's subtree; each row then counts
                // those with the row at either end.
                DataRelation[] drs = DataRelations.Where(s => colIDs.Contains(s.SrcID) || colIDs.Contains(s.TrgID)).ToArray();

                foreach (MatrixTreeNode verNode in verNodes)
                {
                    int count = drs.Count(s => s.SrcID == verNode.ID || s.TrgID == verNode.ID);
                    if (count > 0)
                    {
                        Rect rc = new Rect(horNode.Rect.X, verNode.Rect.Y, horNode.Rect.Width, verNode.Rect.Height);
                        FormattedText fr = GetFormattedText(verNode, horNode, count.ToString());
                        if (fr != null) graphics.DrawText(fr, GetTextDrawPosition(fr, rc));
                    }
                }
            }
        }

        /// <summary>
        /// 获取格式化对象。
        /// Get a formatted object.
        /// </summary>
        private FormattedText GetFormattedText(MatrixTreeNode rd, MatrixTreeNode cd, string text)
        {
            // A cached parameter for the same row and column pair is reused if present; otherwise
            // a new one is built from the given text.
            FormattedTextParam param = m_formattedParams.FirstOrDefault(s => s.RowNode == rd && s.ColNode == cd);
            if (param == null) param = new FormattedTextParam(rd, cd, text);
            if (param == null) return null;
            return param.FormattedText;
        }

        /// <summary>
        /// 获取格式化文本的绘制位置。
        /// Gets the drawing position of the formatted text.
        /// </summary>
        private Point GetTextDrawPosition(FormattedText fr, Rect rc)
        {
            // Centres the text in the cell. Example: a cell at X 0 and 30 wide with text 10 wide
            // puts the text at x = 10.
            double x = rc.X + (rc.Width - fr.Width) / 2;
            double y = rc.Y + (rc.Height - fr.Height) / 2;
            return new Point(x, y);
        }

        /// <summary>
        /// 获取单元格的单击信息。
        /// Gets the click information for the cell.
        /// </summary>
        internal HitTest GetDataCellHitTest(Point mousePt)
        {
            // Returns null when the point is outside either tree's nodes, and a Cell hit with
            // default cursors otherwise.
            DataCell dataCell = GetDataCell(mousePt);
            if (dataCell != null)
            {
                return new HitTest(mousePt, HitTestCode.Cell, dataCell, Cursor.Default, Cursor.Default);
            }
            else return null;
        }

        /// <summary>
        /// 获取鼠标坐标下的单元格。
        /// Get the cell at the mouse coordinate.
        /// </summary>
        private DataCell GetDataCell(Point mousePt)
        {
            if (VerTree == null || HorTree == null) return null;
            // The pointer's Y selects the row node and its X selects the column node.
            MatrixTreeNode vNode = VerTree.GetNodeAt(mousePt.Y);
            if (vNode == null) return null;
            MatrixTreeNode hNode = HorTree.GetNodeAt(mousePt.X);
            if (hNode == null) return null;

            return new DataCell(vNode, hNode);
        }

        #region  鼠标事件 Mouse events

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // This region is marked as the main control's selected control before anything else is
            // handled.
            if (MainControl != null) MainControl.SelectedControl = this;
            Point mousePt = ExtendClass.GetMousePos(e, this, 1);

            m_mouseButton = ExtendClass.GetMouseButton(e, this);
            m_downPoint = mousePt;

            // A new press drops any leftover drag rectangle.
            m_selectedRect = ExtendClass.EmptyRect;
            // Stored for OnPointerMoved, which only starts a drag selection when the press landed
            // on a cell.
            m_downHitTest = GetDataCellHitTest(mousePt);

            if (m_downHitTest != null)
            {
                if (m_downHitTest.Code == HitTestCode.Cell)
                {
                    DataCell dataCell = m_downHitTest.Tag as DataCell;
                    if (dataCell != null)
                    {
                        // The selection is updated before the click is reported, so handlers of
                        // OnClickedMatrix see the new selection.
                        SelectedDataCell(dataCell, mousePt);

                        HitTarget ht = new HitTarget(dataCell.RowNode, dataCell.ColNode, dataCell, mousePt);
                        MainControl?.OnClickedMatrix(ht);
                    }
                    // Called for every Cell hit, including when the tag is not a DataCell.
                    AddDoubleClickedEvent(dataCell, mousePt);
                }
            }
            else
            {
                // A press outside every cell passes no node, which clears the selection in the
                // no-Ctrl branch, and is reported with an empty hit target.
                SelectedTreeNode(null, mousePt);
                MainControl?.OnClickedMatrix(new HitTarget(null, null, null, mousePt));
            }
        }

        /// <summary>
        /// 选中单元格，包括行树、列树的选中状态。
        /// Selects a cell, including the selected state of row trees and column trees.
        /// </summary>
        private void SelectedDataCell(DataCell dataCell, Point point)
        {
            if (dataCell == null || VerTree == null || HorTree == null) return;
            // Reads the selections that existed before this click.
            List<MatrixTreeNode> verSelectedNodes = VerTree.GetSelectedNodes();            //以前选择的树节点
            List<MatrixTreeNode> horSelectedNodes = HorTree.GetSelectedNodes();

            // If the cell's row and column are both already selected, the selection is kept, so a
            // click inside a multi-selection does not collapse it. Otherwise the cell's row and
            // column become the selection.
            if (!(verSelectedNodes.Count != 0 && verSelectedNodes.Contains(dataCell.RowNode) &&
                  horSelectedNodes.Count != 0 && horSelectedNodes.Contains(dataCell.ColNode)))        //如果行列的选择中没有单元格的行列
            {
                VerTree.SelectedTreeNode(dataCell.RowNode);
                HorTree.SelectedTreeNode(dataCell.ColNode);
            }

            // An empty hit target is reported unless the cell has a virtual node and both of its
            // nodes are leaves or expanded.
            if (dataCell != null && !((dataCell.RowNode.IsVirtualNode || dataCell.ColNode.IsVirtualNode) &&
                (dataCell.RowNode.IsLeaf || dataCell.RowNode.IsExpand) && (dataCell.ColNode.IsLeaf || dataCell.ColNode.IsExpand)))
            {
                MainControl?.InvokeClickedMatrix(new HitTarget(null, null, null, point));
            }
            // Repaints so the new selection is drawn.
            InvalidateVisual();
        }

        /// <summary>
        /// 选中树节点。
        /// Selected tree node.
        /// </summary>
        private void SelectedTreeNode(MatrixTreeNode node, Point point)
        {
            if (VerTree == null || HorTree == null) return;

            // Without Ctrl, both trees are cleared. With Ctrl, the clicked node's own tree keeps
            // its selection and only the other tree is cleared.
            if (!m_ctrlDown)            //控制键没按下
            {
                VerTree.RemoveSelectedNodes();
                HorTree.RemoveSelectedNodes();
            }
            else
            {
                if (node != null)
                {
                    if (node.Tree == VerTree) HorTree.RemoveSelectedNodes(); else VerTree.RemoveSelectedNodes();
                }
            }

            if (node != null)
            {
                node.IsSelected = true;

                // The node is reported in the row slot or the column slot depending on which tree
                // owns it.
                MainControl?.InvokeClickedMatrix(new HitTarget(
                   node.Tree == VerTree ? node : null,
                   node.Tree == HorTree ? node : null,
                   null, point));
            }
        }

        /// <summary>
        /// Only requests a repaint, so the current selection state is drawn again.
        /// </summary>
        public void SelectedCell()
        {
            InvalidateVisual();

        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            // Focuses the main control's matrixLegend, then this region, and opens the region's
            // tooltip.
            MainControl?.matrixLegend.Focus();
            Focus();
            ToolTip.SetIsOpen(this, true);
            // A drag only runs while the left button, recorded on press, is held, and only when
            // the press started on a cell.
            if (m_mouseButton == MouseButton.Left)
            {
                Point point = ExtendClass.GetMousePos(e, this, 1);
                if (IsValid(point) && m_downHitTest != null)
                {
                    DragSelectRectangle(point);
                }
            }
        }

       
        /// <summary>
        /// 按下和当前鼠标的坐标是否有效。
        /// Are the pressed and current mouse coordinates valid?
        /// </summary>
        private bool IsValid(Point point)
        {
            // The pointer must move more than 2 pixels on either axis. Example: from (10, 10),
            // (12, 11) does not count, but (13, 10) does.
            return (Math.Abs(m_downPoint.X - point.X) > 2 || Math.Abs(m_downPoint.Y - point.Y) > 2);
        }

        /// <summary>
        /// 鼠标拖动，选择矩形内的行，列。
        /// 鼠标没拖动,选择指定项
        /// Mouse drag, select the row, column within the rectangle.
        /// If the mouse does not drag, select the specified item.
        /// </summary>
        /// <param name="point"></param>
        private void DragSelectRectangle(Point point)
        {
            double x1 = m_downPoint.X; double x2 = point.X;
            double y1 = m_downPoint.Y; double y2 = point.Y;

            // Sorting the corners gives a rectangle with non-negative size in any drag direction.
            // Example: from (50, 40) to (20, 70) gives (20, 40, 30, 30).
            double left = Math.Min(x1, x2), right = Math.Max(x1, x2);
            double top = Math.Min(y1, y2), bottom = Math.Max(y1, y2);
            m_selectedRect = new Rect(left, top, right - left, bottom - top);
            // The tree selection is replaced by the nodes under the rectangle each time the
            // pointer moves.
            SelectedTreeNode(m_selectedRect);

            InvalidateVisual();
        }

        /// <summary>
        /// 重置矩形坐标,以释放蓝色虚影框。
        /// Reset rectangular coordinates to release the blue ghost box.
        /// </summary>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            // Clearing the rectangle, the down point and the button ends the drag, so later moves
            // do nothing until the next press.
            m_selectedRect = ExtendClass.EmptyRect;
            m_downPoint =ExtendClass.EmptyPoint;

            m_mouseButton = MouseButton.None;
            MainControl?.OnMouseReleased(this, e);
        }

        /// <summary>
        /// 双击增加节点和删除节点。
        /// Double-click to add a node and delete a node.
        /// </summary>
        private bool AddDoubleClickedEvent(DataCell cell, Point point)
        {
            bool result = false;
            DateTime now = DateTime.Now;
            // Compares with the previous press anywhere in this region, not just on the same cell.
            // Example: presses 250 ms apart count as a double-click. The first press is compared
            // with DateTime.MinValue, so it never counts.
            if ((now - m_lastPointerPressedTime).TotalMilliseconds < m_timeInterval)        // PointerPressed
            {
                MainControl?.InvokeDoubleClicked(null, null, cell, point);
                result = true;
            }

            // The time is updated even after a double-click, so a third quick press counts again.
            m_lastPointerPressedTime = now;
            return result;
        }

        /// <summary>
        /// 通过矩形范围选中树节点。
        /// Select the tree node by rectangle range.
        /// </summary>
        private void SelectedTreeNode(Rect rc)
        {
            if (VerTree == null || HorTree == null) return;

            // Rectangle selection replaces any earlier selection in both trees.
            VerTree.RemoveSelectedNodes();
            HorTree.RemoveSelectedNodes();

            MatrixTreeNode[] rowNodes = VerTree.GetTeeNodes(rc.Top, rc.Bottom);
            foreach (MatrixTreeNode node in rowNodes)
            {
                node.IsSelected = true;
            }

            MatrixTreeNode[] colNodes = HorTree.GetTeeNodes(rc.Left, rc.Right);
            foreach (MatrixTreeNode node in colNodes)
            {
                node.IsSelected = true;
            }

            // Both trees are invalidated so their node headers show the new selection.
            VerTree.InvalidateVisual();
            HorTree.InvalidateVisual();
        }
        #endregion

        /// <summary>
        /// 增加关系的画笔。
        /// Increase the pen of the relationship.
        /// </summary>
        public void AddRelationColor(string relationType, Color color, bool solid = true)
        {
            //关系图例 Relationship legend
            if (!m_relationTypeDicts.TryAdd(relationType, color)) //关系画笔  Relationship pen
            {
                // A type that is already registered has its color replaced. A null type throws
                // here, because dictionary keys cannot be null, before FormPen's fallback can
                // apply.
                m_relationTypeDicts[relationType] = color;
            }

            //关系样式 relation style
            if (!m_relationTypeStyles.TryAdd(relationType, solid))
            {
                m_relationTypeStyles[relationType] = solid;
            }
            // Pens are rebuilt each time, so GetPen returns the latest color and style.
            FormPen(relationType, color, solid);
        }

        /// <summary>
        /// 创建画笔。
        /// Create a brush.
        /// </summary>
        private void FormPen(string relationType, Color color, bool solid = true)
        {
            // Uses the same fallback key as GetPen, so a type registered here is found again when
            // drawing; a type registered again (the legend, then a relation created in a cell) gets the new pens.
            if (System.String.IsNullOrEmpty(relationType)) relationType = "关系";
            // The dashed pen is built as its own object, separate from the solid pen stored below.
            Pen solidPen = new Pen(new Avalonia.Media.SolidColorBrush(color));

            if (!solid)
            {
                solidPen.DashStyle = DashStyle.Dash;
                // Registering a solid type removes any old dashed entry, so GetPen then falls back
                // to the solid pen.
                m_relatoinDashPens[relationType] = solidPen;
            }
            else m_relatoinDashPens.Remove(relationType);
            
            // A solid pen is always stored, because arrowheads and non-dashed lines use it.
            m_relatoinSoildPens[relationType] = new Avalonia.Media.Pen(new Avalonia.Media.SolidColorBrush(color));
        }

        /// <summary>
        /// 获取当前屏幕的图片对象。
        /// Get an image object of the current screen.
        /// </summary>
        public IImage GetImage(bool currScreen = true)
        {
            if (MainControl == null) return null;
            Rect rc;
            
            // For the current screen, the size comes from the main control's TreeWidth and
            // TreeHeight; otherwise it comes from DesiredSize. The int cast drops fractions, so
            // 300.7 becomes 300 pixels.
            if (currScreen) rc = new Rect(0, 0, MainControl.horTree.TreeWidth, MainControl.verTree.TreeHeight);
            else rc = new Rect(0, 0, DesiredSize.Width, DesiredSize.Height);

            Avalonia.Media.Imaging.RenderTargetBitmap bitmap =
                new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize((int)rc.Width, (int)rc.Height));
            // The drawing context is disposed by the using block before the bitmap is returned.
            using (DrawingContext context = bitmap.CreateDrawingContext())
            {
                Draw(context, currScreen);
            }
            return bitmap;
        }
        /// <summary>
        /// 绘制当前屏幕的图像。
        /// Draw an image of the current screen.
        /// </summary>
        private void Draw(DrawingContext context, bool currentScreen)
        {
            // The white background covers the control's Bounds, not the bitmap size.
            Rect bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
            context.FillRectangle(Brushes.White, bounds,0f);

            // Shading is always based on all visible nodes; grid lines and data depend on
            // currentScreen.
            DrawAllVirtualRowColumn(context);
            if (currentScreen) DrawCell(context);
            else DrawAllCell(context);

            if (currentScreen) DrawCellData(context);   // 不可见的关系也被绘图出来
            else DrawAllCellData(context);
        }

        /// <summary>
        /// 天蓝色虚影节点（虚影行列）。
        /// Sky blue shadow node (shadow row column).
        /// </summary>
        private void DrawAllVirtualRowColumn(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;
            //区域右侧天蓝色单元格 Area right side sky blue cell
            double startX = GetStartX();
            double startY = GetStartY();

            IEnumerable<MatrixTreeNode> verTreeNodes = VerTree.VisibleNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            foreach (MatrixTreeNode node in verTreeNodes)
            {
                // The width spans from the first to the last visible column. First and Last need
                // at least one visible column whenever a matching row exists.
                var width = HorTree.VisibleNodes.Last().Rect.Right - HorTree.VisibleNodes.First().Rect.Left;
                Rect lastRowRect = new Rect(startX, node.Rect.Top, width, node.Rect.Height);  // 区域右侧天蓝色 Sky blue on the right side of the region
                graphics.FillRectangle(MatrixControl.Param.VirtualCellBrush, lastRowRect,0f);
            }

            //右侧天蓝色单元格 Sky blue cell on the right
            IEnumerable<MatrixTreeNode> horTreeNodes = HorTree.VisibleNodes.Where(s => s.IsVirtualNode || (!s.IsLeaf && !s.IsExpand));
            foreach (MatrixTreeNode node in horTreeNodes)
            {
                // The height spans from the first to the last visible row.
                var height = VerTree.VisibleNodes.Last().Rect.Bottom - VerTree.VisibleNodes.First().Rect.Top;
                Rect lastRowRect = new Rect(node.Rect.X, startY, node.Rect.Width, height);  //右侧天蓝色 Sky-blue on the right
                graphics.FillRectangle(MatrixControl.Param.VirtualCellBrush, lastRowRect, 0f);
            }
        }

        /// <summary>
        /// 画格子分割线。
        /// Cell dividing line.
        /// </summary>
        private void DrawAllCell(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;
            if (VerTree.VisibleNodes.Count == 0 || HorTree.VisibleNodes.Count == 0) return;

            // 画行 Draw lines
            MatrixTreeNode lastHorizontalNode = HorTree.VisibleNodes[HorTree.VisibleNodes.Count - 1];

            // Same bounds as DrawCell, applied to all visible nodes rather than only the on-screen
            // nodes.
            double width = Math.Min(lastHorizontalNode.Rect.Right, Width);
            foreach (MatrixTreeNode node in VerTree.VisibleNodes)
            {
                Point startPost = new Point(0, node.Rect.Bottom);
                Point endPost = new Point(width, startPost.Y);
                graphics.DrawLine(MatrixControl.Param.CellPen, startPost, endPost);
            }

            // 画列 Draw column
            MatrixTreeNode lastVerticalNode = VerTree.VisibleNodes[VerTree.VisibleNodes.Count - 1];
            double height = Math.Min(lastVerticalNode.Rect.Bottom, Height - 2);
            foreach (MatrixTreeNode node in HorTree.VisibleNodes)
            {
                Point startPost = new Point(node.Rect.Right, 0);
                Point endPost = new Point(startPost.X, height);
                graphics.DrawLine(MatrixControl.Param.CellPen, startPost, endPost);
            }
        }

        private void DrawAllCellData(DrawingContext graphics)
        {
            if (VerTree == null || HorTree == null) return;
            // Same as DrawCellData, but over all visible nodes.
            DrawCellArrow(graphics, VerTree.VisibleNodes, HorTree.VisibleNodes);
            if (VisibleDigit) DrawCellText(graphics, VerTree.VisibleNodes, HorTree.VisibleNodes);
        }
    }
}
