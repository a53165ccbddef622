/*
 * Hosts a matrix view built from four parts in a grid: a legend in the top-left cell, a column
 * tree (horTree) to its right, a row tree (verTree) below it, and the relation grid (mainMatrix)
 * in the remaining cell. The constructor cross-links the parts, giving the grid both trees and
 * giving every part this control. Nodes and DataRelation items come in through the public methods.
 * After each change, the trees' Rect, size and node rectangles are recomputed, and the parts that
 * changed are redrawn. ScrollChanged handlers keep three scroll viewers in step so the headers
 * follow the grid. GetImage stitches images of the four parts into one bitmap for export.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;

namespace MelveRel.Controls.Matrix.Views
{
    public partial class MatrixControl : UserControl, IConvertToImage
    {
        /// <summary>
        /// A subscriber maps a node ID to a full name; GetNodeFullName returns null when nobody has
        /// subscribed.
        /// </summary>
        public event Func<string,string> GetExportFullName;

        /// <summary>
        /// Static, so a single MatrixParam is shared by every MatrixControl in the process;
        /// changing it affects all of them.
        /// </summary>
        private static MatrixParam m_param;

        /// <summary>
        /// Created lazily on first read. Its RowHeight is used both as the height of a row and as
        /// the width of a column.
        /// </summary>
        public static MatrixParam Param
        {
            get
            {
                if (m_param == null) m_param = new MatrixParam();
                return m_param;
            }
        }

        public MatrixTree VerTree
        {
            get { return verTree; }
        }

        public MatrixTree HorTree
        {
            get { return horTree; }
        }

        public MatrixRegion MatrixRegion
        {
            get { return mainMatrix; }
        }

        public event Action<HitTarget> ClickedMatrix;
        public event Action<HitTarget> DoubleClickedMatrix;
        public event Action<object, PointerReleasedEventArgs> MouseReleased;
        /// <summary>
        /// GetSelectedTree honours this only when it holds a MatrixTree; any other control, or
        /// null, means no tree is selected.
        /// </summary>
        internal UserControl SelectedControl { get; set; }

        public GridSplitter RowSplitter { get{ return rowSplite; } }

        public GridSplitter ColumnSplitter { get{ return colSplite; } }

        public MatrixControl()
        {
            // Must run first, because the named parts used below (splitters, trees, scroll
            // viewers, grid) are only assigned by it.
            InitializeComponent();

            colSplite.DragCompleted += ColSplite_DragCompleted;
            rowSplite.DragCompleted += RowSplite_DragCompleted;

            mainMatrix.HorTree = horTree;
            mainMatrix.VerTree = verTree;

            horTree.MainControl = this;
            verTree.MainControl = this;
            mainMatrix.MainControl = this;
            matrixLegend.MainControl = this;

            HorScrollView.ScrollChanged += HorScrollView_ScrollChanged;
            verScrollView.ScrollChanged += VerScrollView_ScrollChanged;
            MainScrollView.ScrollChanged += MainScrollView_ScrollChanged;
            this.SizeChanged += MatrixControl_SizeChanged;
        }

        /// <summary>
        /// Both tree rectangles are derived from Bounds, so a resize recomputes them. ScreenNodes
        /// of both trees is emptied so no entries computed for the old size remain.
        /// </summary>
        private void MatrixControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetVerTreeParam();
            SetHorTreeParam();
            horTree.ScreenNodes.Clear();
            verTree.ScreenNodes.Clear();
            mainMatrix.InvalidateVisual();
        }

       

        private void HorScrollView_ScrollChanged(object sender, Avalonia.Controls.ScrollChangedEventArgs e)
        {
            // The column header's horizontal offset drives the grid's, and the grid keeps its own
            // vertical offset.
            MainScrollView.Offset = new Vector(HorScrollView.Offset.X, MainScrollView.Offset.Y);
            horTree.ScreenNodes.Clear();
            horTree.InvalidateVisual();
            mainMatrix.InvalidateVisual();
        }

        private void VerScrollView_ScrollChanged(object sender, Avalonia.Controls.ScrollChangedEventArgs e)
        {
            // The row tree's vertical offset drives the grid's, and the grid keeps its own
            // horizontal offset.
            MainScrollView.Offset = new Vector(MainScrollView.Offset.X, verScrollView.Offset.Y);
            verTree.ScreenNodes.Clear();
            verTree.InvalidateVisual();
            mainMatrix.InvalidateVisual();
        }

        private void MainScrollView_ScrollChanged(object sender, Avalonia.Controls.ScrollChangedEventArgs e)
        {
            // A header is only written when its offset differs. When a header handler sets the
            // same value back on MainScrollView, this check leaves the headers alone instead of
            // rewriting them.
            if (MainScrollView.Offset.X != HorScrollView.Offset.X)
            {
                horTree.ScreenNodes.Clear();
                HorScrollView.Offset = new Vector(MainScrollView.Offset.X, HorScrollView.Offset.Y);
            }
            if (MainScrollView.Offset.Y != verScrollView.Offset.Y)
            {
                verTree.ScreenNodes.Clear();
                verScrollView.Offset = new Vector(verScrollView.Offset.X, MainScrollView.Offset.Y);
                verTree.InvalidateVisual();
            }

            MainScrollView.InvalidateVisual();
        }


        private void RowSplite_DragCompleted(object sender, VectorEventArgs e)
        {
            // The row splitter changes the header row's height, and both GetVerRectangle and
            // GetHorRectangle read that height, so both trees are recomputed.
            SetVerTreeParam();
            SetHorTreeParam();
            verTree.ScreenNodes.Clear();
            mainMatrix.InvalidateVisual();
        }

        private void ColSplite_DragCompleted(object sender, VectorEventArgs e)
        {
            // The column splitter changes the first column's width, which both tree rectangles
            // read.
            SetVerTreeParam();
            SetHorTreeParam();
            horTree.ScreenNodes.Clear();
            mainMatrix.InvalidateVisual();
        }

        /// <summary>
        /// Only the width and node layout change here. verTree.Height keeps the value last set from
        /// its node count, and the grid's height is then copied from it.
        /// </summary>
        private void SetVerTreeParam()
        {
            verTree.Rect = GetVerRectangle();
            verTree.Width = verTree.Rect.Width;
            verTree.CalcuNodeRect();
            verTree.InvalidateVisual();
            mainMatrix.Height = verTree.Height;
        }

        /// <summary>
        /// Mirror of SetVerTreeParam: the height comes from the layout rectangle, and the grid's
        /// width is copied from the tree's width.
        /// </summary>
        private void SetHorTreeParam()
        {
            horTree.Rect = GetHorRectangle();
            horTree.Height = horTree.Rect.Height;
            horTree.CalcuNodeRect();
            horTree.InvalidateVisual();
            mainMatrix.Width = horTree.Width;
        }

        /// <summary>
        /// Existing relations are dropped first, so AddDataRelation has to be called after the
        /// nodes are loaded. The grid is then sized to the column tree's width by the row tree's
        /// height.
        /// </summary>
        public void AddMatrixTreeNode(MatrixTreeNode[] rowNodes, MatrixTreeNode[] colNodes)
        {
            mainMatrix.DataRelations.Clear();
            SetVerTreeParam(rowNodes);
            SetHorTreeParam(colNodes);
            mainMatrix.Width = horTree.Width;
            mainMatrix.Height = verTree.Height;
        }

        private void SetVerTreeParam(MatrixTreeNode[] rowNodes)
        {
            verTree.Rect = GetVerRectangle();
            verTree.AddMatrixNode(rowNodes);
            // Every entry in AllNodes, children included, takes one RowHeight: 12 nodes at 20
            // gives 240. The width is the largest right edge among node rectangles; with no nodes,
            // the previous width is kept.
            verTree.Height = verTree.AllNodes.Count * Param.RowHeight;
            if (verTree.AllNodes.Count > 0) verTree.Width = verTree.AllNodes.Max(s => s.Rect.Right);
            verTree.InvalidateVisual();
        }

        private void SetHorTreeParam(MatrixTreeNode[] colNodes)
        {
            horTree.Rect = GetHorRectangle();
            horTree.AddMatrixNode(colNodes);
            // Columns are laid side by side, one RowHeight wide each: 5 columns at 20 gives 100.
            // The height is the lowest node bottom, and it is only set when there are nodes.
            horTree.Width = horTree.AllNodes.Count * Param.RowHeight;
            if (horTree.AllNodes.Count > 0) horTree.Height = horTree.AllNodes.Max(s => s.Rect.Bottom);
            horTree.InvalidateVisual();
        }

        private Rect GetVerRectangle()
        {
            // X and Y come from the scroll offsets, so the rectangle is the visible window in tree
            // coordinates. Height is the control height minus the header row and splitter: 600 −
            // 120 − 5 = 475. The int casts drop fractions.
            return new Rect(GetTreeStartX(verTree), GetTreeStartY(verTree), (int)grid.ColumnDefinitions[0].Width.Value, (int)(this.Bounds.Height - grid.RowDefinitions[0].Height.Value - rowSplite.Height));
        }

        private Rect GetHorRectangle()
        {
            // Width is the control width minus the first column; unlike GetTreeWith, the splitter
            // width is not subtracted here.
            return new Rect(GetTreeStartX(horTree), GetTreeStartY(horTree), (int)(this.Bounds.Width - grid.ColumnDefinitions[0].Width.Value), (int)grid.RowDefinitions[0].Height.Value);
        }

        public double GetHorTreeHeight()
        {
            return grid.RowDefinitions[0].Height.Value;
        }

        public double GetVerTreeWidth()
        {
            return grid.ColumnDefinitions[0].Width.Value;
        }

        public void SetTreeNodeName(string id,string name)
        {
            // The row tree is searched first, so if an ID exists in both trees only the row node
            // is renamed. NameLength is not remeasured here, unlike in AddMatrixTreeNode.
            var firstNode = VerTree.AllNodes.FirstOrDefault(s => s.ID == id);
            if(firstNode != null)
            {
                firstNode.Name = name;
                firstNode.Tree?.InvalidateVisual();
            }
            else
            {
                var secondNode = HorTree.AllNodes.FirstOrDefault(s => s.ID == id);
                if (secondNode != null)
                {
                    secondNode.Name = name;
                    secondNode.Tree?.InvalidateVisual();
                }
            }
        }

        public void AddRelationColor(string relationType, Color color, bool solid = true)
        {
            mainMatrix.AddRelationColor(relationType, color, solid);
        }

        public void AddDataRelation(DataRelation[] relations)
        {
            // Replaces the whole set; null or an empty array leaves the grid with no relations.
            // The legend is redrawn together with the grid whenever the relation list changes,
            // here and in the other relation methods.
            mainMatrix.DataRelations.Clear();
            if (relations != null && relations.Length > 0)
            {
                foreach (var item in relations)
                    mainMatrix.DataRelations.Add(item);
            }
            mainMatrix.InvalidateVisual();
            matrixLegend.InvalidateVisual();
        }

        public void AddDataRelation(DataRelation relation)
        {
            // Appends without checking whether a relation with the same ID is already present.
            mainMatrix.DataRelations.Add(relation);
            mainMatrix.InvalidateVisual();
            matrixLegend.InvalidateVisual();
        }

        public void ChangeArrowDirection(DirectioinType type)
        {
            mainMatrix.DirectionType = type;
            mainMatrix.InvalidateVisual();
        }

        #region 内部提供方法
        /// <summary>
        /// The row tree's width is the first column's width. The column tree's width is its content
        /// capped at the visible area: 30 columns × 20 = 600, capped at 800 − 200 − 5 = 595, gives
        /// 595.
        /// </summary>
        internal double GetTreeWith(MatrixTree tree)
        {
            if(tree is MatrixVerTree)
            {
                return grid.ColumnDefinitions[0].Width.Value;
            }
            else
            {
                var treeWith = tree.AllNodes.Count * Param.RowHeight;
                var maxWith = this.Bounds.Width - grid.ColumnDefinitions[0].Width.Value - colSplite.Width;
                return Math.Min(treeWith, maxWith);
            }
        }

        /// <summary>
        /// Mirror of GetTreeWith: rows at RowHeight each, capped at the control height minus the
        /// header row and splitter. The column tree's height is the header row height.
        /// </summary>
        internal double GetTreeHeight(MatrixTree tree)
        {
            if (tree is MatrixVerTree)
            {
                var treeHight = tree.AllNodes.Count * Param.RowHeight;
                var maxHeigth = this.Bounds.Height - grid.RowDefinitions[0].Height.Value - rowSplite.Height;
                return Math.Min(treeHight, maxHeigth);
            }
            else
            {
                return grid.RowDefinitions[0].Height.Value;
            }
        }

        /// <summary>
        /// The column tree's X follows the grid's viewer, which the header is kept in step with.
        /// The row tree uses its own viewer's X.
        /// </summary>
        internal double GetTreeStartX(MatrixTree tree)
        {
            if (tree == horTree)
            {
                return MainScrollView.Offset.X;
            }
            else
            {
                return verScrollView.Offset.X;
            }
        }

        /// <summary>
        /// The column tree's Y comes from its own viewer, and the row tree's Y follows the grid's
        /// viewer.
        /// </summary>
        internal double GetTreeStartY(MatrixTree tree)
        {
            if (tree == horTree)
            {
                return HorScrollView.Offset.Y;
            }
            else
            {
                return MainScrollView.Offset.Y;
            }
        }

        internal double GetLegendWidth()
        {
            return grid.ColumnDefinitions[0].Width.Value;
        }

        internal double GetLegendHeight()
        {
            return grid.RowDefinitions[0].Height.Value;
        }

        internal void OnClickedMatrix(HitTarget hitTarget)
        {
            // 当 Matrix 区域单击
            ClickedMatrix?.Invoke(hitTarget);
        }

        internal void OnMouseReleased(object obj, PointerReleasedEventArgs e)
        {
            MouseReleased?.Invoke(obj, e);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
        }

        #endregion

        /// <summary>
        /// 交换行列数据
        /// </summary>
        public void ChangeAxes()
        {
            // Snapshots are taken before anything is reset. The first ResetTreeParam call empties
            // HorTree's lists, and the second call still needs HorTree's old contents.
            var tempVerNodeList = VerTree.Nodes.ToArray();
            var tempVerAllNodeList = VerTree.AllNodes.ToArray();
            var tempHorNodeList = HorTree.Nodes.ToArray();
            var tempHorAllNodeList = HorTree.AllNodes.ToArray();
            //对交换后的行进行设置
            ResetTreeParam(tempVerNodeList, tempVerAllNodeList, HorTree);
            //对交换后的列进行设置
            ResetTreeParam(tempHorNodeList, tempHorAllNodeList, VerTree);
            // Each tree is laid out in its new orientation, and its Width and Height are taken
            // from the fresh node rectangles.
            ResetTreeNodeParam(VerTree);
            ResetTreeNodeParam(HorTree);
            // The grid takes the swapped trees' sizes, as in AddMatrixTreeNode.
            mainMatrix.Width = horTree.Width;
            mainMatrix.Height = verTree.Height;
            //强制重绘
            VerTree.InvalidateVisual();
            HorTree.InvalidateVisual();
            mainMatrix.InvalidateVisual();
        }

        /// <summary>
        /// 设置行列XYList中的数据顺序
        /// </summary>
        /// <param name="firstLevelNodes"></param>
        /// <param name="allNodes"></param>
        /// <param name="tree"></param>
        private void ResetTreeParam(MatrixTreeNode[] firstLevelNodes, MatrixTreeNode[] allNodes, MatrixTree tree)
        {
            // Only list membership changes. Each node keeps its own child Nodes, so the hierarchy
            // moves across intact.
            tree.AllNodes.Clear();
            tree.AllNodes.AddRange(allNodes);
            foreach (var item in allNodes)
            {
                // Positions from the other orientation are dropped. Tree is repointed so that
                // later calls that reach a node's tree, such as DeletedNode and SetTreeNodeName,
                // reach the one now holding it.
                item.Rect = ExtendClass.EmptyRect;
                item.Tree = tree;
            }
            tree.Nodes.Clear();
            tree.Nodes.AddRange(firstLevelNodes);
        }

        /// <summary>
        /// 交换行列数据后，重新计算行列节点矩形的高度，宽度
        /// </summary>
        /// <param name="tree"></param>
        private void ResetTreeNodeParam(MatrixTree tree)
        {
            // The node rects are laid out before the tree size is read from them (ChangeAxes has
            // emptied them).
            tree.Rect = tree is MatrixVerTree ? GetVerRectangle() : GetHorRectangle();
            // Cached visible and on-screen lists belong to the old layout, so they are emptied
            // before CalcuNodeRect lays the nodes out again.
            tree.VisibleNodes.Clear();
            tree.ScreenNodes.Clear();
            tree.CalcuNodeRect();
            if (tree is MatrixVerTree)
            {
                // For example, a row tree with 8 nodes at RowHeight 20 gets a height of 160, and
                // its width becomes the right edge of the widest node.
                tree.Height = tree.AllNodes.Count * Param.RowHeight;
                if (tree.AllNodes.Count > 0) tree.Width = tree.AllNodes.Max(s => s.Rect.Right);
            }
            else
            {
                tree.Width = tree.AllNodes.Count * Param.RowHeight;
                if (tree.AllNodes.Count > 0) tree.Height = tree.AllNodes.Max(s => s.Rect.Bottom);
            }
        }

        public void AddVerMatrixTreeNode(MatrixTreeNode node)
        {
            AddMatrixTreeNode(VerTree, node);
        }

        public void AddHorMatrixTreeNode(MatrixTreeNode node)
        {
            AddMatrixTreeNode(HorTree, node);
        }

        private void AddMatrixTreeNode(MatrixTree tree, MatrixTreeNode node)
        {
            // The name is measured in the shared Param font, and a null name is measured as an
            // empty string. The width is rounded up, so 57.2 becomes 58.
            node.Tree = tree;
            var name = string.IsNullOrEmpty(node.Name) ? "" : node.Name;
            var fontSzie = Res.MeasureString(name, Param.FontName, Param.FontSize, double.PositiveInfinity, Avalonia.Media.FontStyle.Normal);
            node.NameLength = (int)Math.Ceiling(fontSzie.Width);
            tree.AllNodes.Add(node);
            // A node is attached to its parent found among AllNodes. Otherwise it is added to the
            // tree's root Nodes list.
            var parent = tree.AllNodes.FirstOrDefault(s => s != node && s.ID == node.PID);
            if (parent != null) parent.Nodes.Add(node);
            else tree.Nodes.Add(node);
            // The whole tree is laid out again for every single node added.
            ResetTreeNodeParam(tree);
            tree.InvalidateVisual();
        }

        /// <summary>
        /// 当矩阵双击时触发
        /// </summary>
        public void InvokeDoubleClicked(MatrixTreeNode rowNode, MatrixTreeNode colNode, DataCell dataCell, Point point)
        {
            // Packs the row node, column node, cell and point into one HitTarget for subscribers;
            // nothing happens if there are none.
            DoubleClickedMatrix?.Invoke(new HitTarget(rowNode, colNode, dataCell, point));
        }

        public void InvokeClickedMatrix(HitTarget hitTest)
        {
            ClickedMatrix?.Invoke(hitTest);
        }

        internal string GetNodeFullName(string id)
        {
            return GetExportFullName?.Invoke(id);
        }

        public IImage GetImage(bool currScreen = true)
        {
            // Each part renders its own image at the same scope (current screen or full content),
            // and a null from any of them makes the whole export null.
            var legendImage = matrixLegend.GetImage(currScreen);
            var horImage = horTree.GetImage(currScreen);
            var verImage = verTree.GetImage(currScreen);
            var mainImage = mainMatrix.GetImage(currScreen);
            if (legendImage == null || horImage == null || verImage == null || mainImage == null) return null;

            IBrush backBrush = new SolidColorBrush(Color.FromRgb(133, 158, 191));
            Pen backBoder = new Pen(backBrush);
            // The legend sits at the origin, and its size sets every other offset. With a 200×120
            // legend, the column image goes at (200,0), the row image at (0,120) and the grid at
            // (200,120).
            var rect = new Rect(legendImage.Size);

            RenderTargetBitmap image = GetMainImage(currScreen);
            var ectx = image.CreateDrawingContext();
            
            // Each block is filled white, drawn, then outlined with a pen in a fixed RGB colour,
            // so transparent parts of a sub-image come out white.
            ectx.FillRectangle(Brushes.White, rect);
            ectx.DrawImage(legendImage, rect);
            ectx.DrawRectangle(backBoder, rect);

            double left = legendImage.Size.Width;
            double top = 0;
            rect = new Rect(new Point(left, top), horImage.Size);
            ectx.FillRectangle(Brushes.White, rect);
            ectx.DrawImage(horImage, rect);
            ectx.DrawRectangle(backBoder, rect);

            left = 0;
            top = legendImage.Size.Height;
            rect = new Rect(new Point(left, top), verImage.Size);
            ectx.FillRectangle(Brushes.White, rect);
            ectx.DrawImage(verImage, rect);
            ectx.DrawRectangle(backBoder, rect);

            left = legendImage.Size.Width;
            top = legendImage.Size.Height;
            rect = new Rect(new Point(left, top), mainImage.Size);
            ectx.FillRectangle(Brushes.White, rect);
            ectx.DrawImage(mainImage, rect);
            ectx.DrawRectangle(backBoder, rect);
            // The drawing context is disposed before the bitmap is returned to the caller.
            ectx.Dispose();
            return image;
        }

        private RenderTargetBitmap GetMainImage(bool currScreen)
        {
            // The current-screen mode uses the control's DesiredSize. Otherwise the size is the
            // full content: first column plus visible column count × RowHeight, so 200 + 30 × 20 =
            // 800 wide. Pixel sizes are truncated to int.
            var listWith = currScreen ? DesiredSize : new Size(grid.ColumnDefinitions[0].Width.Value + horTree.VisibleNodes.Count * Param.RowHeight, grid.RowDefinitions[0].Height.Value + verTree.VisibleNodes.Count * Param.RowHeight);
            PixelSize piSize = new PixelSize((int)listWith.Width, (int)listWith.Height);
            return new RenderTargetBitmap(piSize);
        }

        internal void ExportControlToImage(string fileName, bool isCurrScreen = true)
        {
            // The file is only written when GetImage yields a RenderTargetBitmap; a null result
            // writes nothing.
            var _mainImage = GetImage(isCurrScreen) as RenderTargetBitmap;
            if (_mainImage != null)
                _mainImage.Save(fileName);
        }

        /// <summary>
        /// 清空矩阵
        /// </summary>
        public void Clear()
        {
            // Empties the grid's relation-type tables first. Unlike ClearRelationType, this also
            // empties m_relationTypeStyles.
            mainMatrix.m_relationTypeDicts.Clear();
            mainMatrix.m_relationTypeStyles.Clear();
            mainMatrix.m_relatoinDashPens.Clear();
            mainMatrix.m_relatoinSoildPens.Clear();

            ClearRelation();
            ClearNodes();
        }

        public void ClearNodes()
        {
            // All four node lists of each tree are emptied. Relations are not touched, and only
            // the two trees are redrawn.
            VerTree.AllNodes.Clear();
            VerTree.Nodes.Clear();
            VerTree.VisibleNodes.Clear();
            VerTree.ScreenNodes.Clear();

            HorTree.AllNodes.Clear();
            HorTree.Nodes.Clear();
            HorTree.VisibleNodes.Clear();
            HorTree.ScreenNodes.Clear();
            HorTree.InvalidateVisual();
            verTree.InvalidateVisual();
        }

        public void ClearRelation()
        {
            mainMatrix.DataRelations.Clear();
            mainMatrix.InvalidateVisual();
            matrixLegend.InvalidateVisual();
        }

        public void ClearRelationType()
        {
            // Nothing is redrawn here, so the grid keeps showing the old styles until something
            // else invalidates it.
            mainMatrix.m_relationTypeDicts.Clear();
            mainMatrix.m_relatoinDashPens.Clear();
            mainMatrix.m_relatoinSoildPens.Clear();
        }

        /// <summary>
        /// 获取所有数据关系
        /// </summary>
        /// <returns></returns>
        public DataRelation[] GetAllDataRelation()
        {
            return mainMatrix.DataRelations.ToArray();
        }

        /// <summary>
        /// 获取列节点
        /// </summary>
        /// <returns></returns>
        public MatrixTreeNode[] GetHorNodes()
        {
            return HorTree.AllNodes.ToArray();
        }

        /// <summary>
        /// 获取行节点
        /// </summary>
        /// <returns></returns>
        public MatrixTreeNode[] GetVerNodes()
        {
            return VerTree.AllNodes.ToArray();
        }

        public List<MatrixTreeNode> GetSelectedNode()
        {
            var tree = GetSelectedTree();
            if (tree != null)
            {
                return tree.GetSelectedNodes();
            }
            return new List<MatrixTreeNode>();
        }

        public List<MatrixTreeNode> GetSelectedRowNodes()
        {
            return verTree.GetSelectedNodes();
        }

        public List<MatrixTreeNode> GetSelectedColumnNodes()
        {
            return HorTree.GetSelectedNodes();
        }
        public DataRelation[] GetSelectedCellsRelations()
        {
            // Collects relations for every selected row × selected column pair: 2 rows and 3
            // columns means 6 lookups. An empty selection on either axis gives an empty array.
            var rowNodes = verTree.GetSelectedNodes();
            if (rowNodes.Count == 0) return new DataRelation[0];
            var colNodes = horTree.GetSelectedNodes();
            if (colNodes == null || colNodes.Count == 0) return new DataRelation[0];
            var relations = new List<DataRelation>();
            foreach (var rowNode in rowNodes)
            {
                foreach (var colNode in colNodes)
                {
                    var tempRelations = GetSelectedCellRelations(rowNode, colNode);
                    relations.AddRange(tempRelations);
                }
            }
            return relations.ToArray();
        }

        public DataRelation[] GetSelectedCellRelations(MatrixTreeNode rowNode, MatrixTreeNode colNode)
        {
            if (rowNode == null || colNode == null) return new DataRelation[0];
            // A relation matches in either direction: source row to target column, or source
            // column to target row.
            return MatrixRegion.DataRelations.Where(s => (s.SrcID == rowNode.ID && s.TrgID == colNode.ID) || s.TrgID== rowNode.ID && s.SrcID == colNode.ID).ToArray();
        }

        private MatrixTree GetSelectedTree()
        {
            if (SelectedControl is MatrixTree selectedTree)
                return selectedTree;
            return null;
        }

        #region 移动节点
        public void MoveTreeNode(bool isUp)
        {
            var tree = GetSelectedTree();
            if (tree != null)
            {
                var nodes = tree.GetSelectedNodes();
                // Moves only when exactly one node is selected; with none or several selected,
                // nothing happens.
                if (nodes.Count == 1)
                {
                    if (isUp)
                        nodes[0].MoveUp();
                    else
                        nodes[0].MoveDown();
                }
            }
        }
        #endregion

        #region 节点排序
        public void SortTreeNode(bool ascending)
        {
            var tree = GetSelectedTree();
            if (tree != null)
            {
                tree.Sort(ascending);
            }
        }
        #endregion

        /// <summary>
        /// 删除关系
        /// </summary>
        /// <param name="id"></param>
        public void DeleteDataRelation(string id)
        {
            // Only the first relation with a matching ID is removed.
            var relation = MatrixRegion.DataRelations.FirstOrDefault(s => s.ID == id);
            if (relation != null)
            {
                DeleteDataRelation(relation);
            }
        }

        private void DeleteDataRelation(DataRelation relation)
        {
            MatrixRegion.DataRelations.Remove(relation);
            MatrixRegion.InvalidateVisual();
            matrixLegend.InvalidateVisual();
        }

        /// <summary>
        /// 删除选中节点
        /// </summary>
        public void DeleteSelectedNode()
        {
            var nodes = GetSelectedNode();
            if (nodes.Count == 0) return;
            DeletedNode(nodes.ToArray());
        }

        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="nodes"></param>
        public void DeletedNode(MatrixTreeNode[] nodes)
        {
            foreach (MatrixTreeNode node in nodes)
            {
                // Nodes without a tree are skipped. A node is unlinked from AllNodes and from its
                // parent's child list, or from the tree's root list when it has no parent.
                // Relations that reference it are left in place.
                if (node.Tree == null) continue;
                node.Tree.AllNodes.Remove(node);
                if (node.Parent == null)
                {
                    MatrixTree tree = node.Tree;
                    tree.Nodes.Remove(node);
                }
                else
                {
                    node.Parent.Nodes.Remove(node);
                }
            }

            if (nodes.Length != 0)
            {
                // Only the tree of the first node in the array is laid out again and redrawn. If
                // that node had no tree, no re-layout happens.
                var tree = nodes[0].Tree;
                if (tree != null) ResetTreeAndScroll(tree);
            }

        }

        internal void ResetTreeAndScroll(MatrixTree tree)
        {
            ResetTreeNodeParam(tree);
            tree.InvalidateVisual();
            mainMatrix.InvalidateVisual();
        }

        public Avalonia.Controls.Control GetControlByPoint(Avalonia.Point point)
        {
            // A quadrant test against the legend's right edge and the column tree's bottom edge.
            // With a legend ending at (200,120), the point (50,300) returns verTree and (300,50)
            // returns horTree.
            if (point.X < matrixLegend.Bounds.Right)
            {
                if (point.Y < matrixLegend.Bounds.Bottom)
                {
                    return matrixLegend;
                }
                return verTree;
            }
            else
            {
                if (point.Y < horTree.Bounds.Bottom)
                {
                    return horTree;
                }
                return mainMatrix;
            }
        }

        public bool HitIsMatrixRegion(Avalonia.Point point)
        {
            // The comparisons are strict, so a point exactly on the legend's right or bottom edge
            // is not in the grid.
            return (point.X > matrixLegend.Bounds.Right && point.Y > matrixLegend.Bounds.Bottom);
        }

        public bool HitIsNull(MatrixRegion region, Avalonia.Point point)
        {
            //以MatrixWidget来说，dataRegion的原点为verTree右上角
            Avalonia.Point dataRegionOrigin = new Avalonia.Point(this.verTree.Bounds.Right, this.horTree.Bounds.Bottom);
            //调整点击点,以dataRegion来说，就是dataRegionOrigin作为坐标原点点
            Avalonia.Point adjustedPoint = new Avalonia.Point(point.X - dataRegionOrigin.X, point.Y - dataRegionOrigin.Y);
            return region.GetDataCellHitTest(adjustedPoint) == null;
        }
    }
}
