/*
 * Renders and drives one tree header of a matrix control, and MatrixVerTree and MatrixHorTree are
 * told apart by type tests. AddMatrixNode turns a flat node array into a hierarchy by matching PID
 * to ID and keeps every node in AllNodes. VisibleNodes and ScreenNodes are lazy caches: an empty
 * list is rebuilt from the expand flags or from GetScreenNodes on the next read, so changes to the
 * tree structure clear them. Drawing, hit testing, layout and screen lookup are virtual hooks that
 * are empty or return nothing here. Pointer handlers use GetHitTest to fold or select nodes, clear
 * the other tree's selection, report clicks and double clicks to MainControl, and select by
 * rectangle while the left button is dragged.
 */
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Controls.Matrix.Views
{
    public partial class MatrixTree : UserControl, IConvertToImage
    {
        /// <summary>
        /// Expanded nodes in depth-first order; an empty list is rebuilt from Nodes on the next
        /// VisibleNodes read.
        /// </summary>
        List<MatrixTreeNode> m_visibleNodes = new List<MatrixTreeNode>();
        protected ScrollBar m_scroll = null;
        /// <summary>
        /// On-screen subset filled lazily by ScreenNodes; ExpandOrShrinkTreeNode and AddMatrixNode
        /// empty it so it is fetched again.
        /// </summary>
        List<MatrixTreeNode> m_sceenNodes = new List<MatrixTreeNode>();
        /// <summary>
        /// Flat list of every node given to AddMatrixNode, expanded or not; RemoveSelectedNodes
        /// walks it so hidden nodes are cleared too.
        /// </summary>
        List<MatrixTreeNode> m_allNodes = new List<MatrixTreeNode>();
        double m_zoomLevel = 1;
        bool m_ctrlDown = false;
        DateTime m_lastPointerPressedTime = DateTime.MinValue;
        /// <summary>
        /// Two presses less than this many milliseconds apart count as a double click.
        /// </summary>
        int m_timeInterval = 300;
        /// <summary>
        /// Press position, used as the drag-rectangle corner and for the 2-pixel drag threshold in
        /// IsValid.
        /// </summary>
        Point m_downPoint = ExtendClass.EmptyPoint;
        Rect m_selectedRect = ExtendClass.EmptyRect;
        /// <summary>
        /// Button of the last press; OnPointerReleased resets it to None, so drag selection only
        /// runs while the left button is held.
        /// </summary>
        MouseButton m_mouseButton = MouseButton.None;
        internal static int Interval = 2;

        public double ZoomLevel
        {
            get => m_zoomLevel;
            set
            {
                // The clamp only runs when the value differs from the current one, and then limits
                // it to 0.3..3: setting 5 stores 3 and setting 0.1 stores 0.3.
                if (m_zoomLevel != value)
                {
                    if (value < 0.3f) value = 0.3f;
                    else if (value > 3) value = 3;
                    m_zoomLevel = value;
                }
            }
        }

        MatrixTreeNode.Collection m_nodes;
        internal int NodeToLeft { get; set; } = 0;
        internal int NodeToTop { get; set; } = 0;
        public MatrixTreeNode.Collection Nodes
        {
            get
            {
                // The root collection is created on first use with a null owner.
                if (m_nodes == null) m_nodes = new MatrixTreeNode.Collection(null);
                return m_nodes;
            }
        }

        public List<MatrixTreeNode> AllNodes
        {
            get
            {
                if (m_allNodes == null) m_allNodes = new List<MatrixTreeNode>();
                return m_allNodes;
            }
        }

        Rect m_rect;
        public Rect Rect
        {
            get => m_rect;
            set
            {
                if (m_rect != value)
                {
                    m_rect = value;
                }
            }
        }

        internal List<MatrixTreeNode> VisibleNodes
        {
            get
            {
                // A null or empty cache is recomputed, so a tree with no root nodes rebuilds an
                // empty list on every read.
                if (m_visibleNodes == null || m_visibleNodes.Count == 0)
                    m_visibleNodes = GetExpandTreeNodes();
                return m_visibleNodes;
            }
        }

        internal List<MatrixTreeNode> ScreenNodes
        {
            get
            {
                // Only refilled while empty and nodes exist; if GetScreenNodes returns none, the
                // list stays empty and is requested again on the next read.
                if (m_sceenNodes.Count == 0 && AllNodes.Count > 0)
                {
                    var nodes = GetScreenNodes();
                    if (nodes.Length > 0)
                        m_sceenNodes.AddRange(nodes);
                }
                return m_sceenNodes;
            }
        }

        internal double TreeNodeMaxValue { get; set; } = 0;

        internal virtual double ScreenNodeLength => 0;
        internal virtual double VisibleNodeLength => 0;
        public MatrixControl? MainControl
        {
            get;
            set;
        }

        public virtual double TreeWidth
        {
            get => MainControl != null ? MainControl.GetTreeWith(this) : Width;
        }

        public virtual double TreeHeight
        {
            get => MainControl != null ? MainControl.GetTreeHeight(this) : Height;
        }

        public MatrixTree()
        {
            InitializeComponent();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);
            DrawTree(context, true);
        }

        void DrawTree(DrawingContext graphics, bool isCurrScreen)
        {
            var size = this.Bounds;
            // The white background covers the whole bounds before any cell is drawn, so the draw
            // hooks paint over it.
            graphics.FillRectangle(Brushes.White, size);
            if (isCurrScreen)
            {
                foreach (var node in ScreenNodes)
                {
                    if (node.IsSelected)
                    {
                        graphics.FillRectangle(MatrixControl.Param.SelectedCellBrush, node.Rect);
                        // In the horizontal tree a selected parent's highlight stretches to the
                        // right edge of its last child: parent at X=10 with last child Right=90
                        // gives an 80-wide band.
                        if (this is MatrixHorTree)
                        {
                            if (!node.IsLeaf)
                            {
                                var nd = node.Nodes[node.Nodes.Count - 1];
                                var expand = new Rect(node.Rect.X, node.Rect.Y, nd.Rect.Right - node.Rect.X, node.Rect.Height);
                                graphics.FillRectangle(MatrixControl.Param.SelectedCellBrush, expand);
                            }
                        }
                    }
                    DrawTreeImage(graphics, node);
                    DrawTreeText(graphics, node);
                }
            }
            else
            {
                // Image export of the whole tree draws every expanded node, not only the on-screen
                // ones, and skips the parent band stretch.
                foreach (var node in VisibleNodes)
                {
                    if (node.IsSelected)
                        graphics.FillRectangle(MatrixControl.Param.SelectedCellBrush, node.Rect);
                    DrawTreeImage(graphics, node);
                    DrawTreeText(graphics, node);
                }
            }

            // Lines are drawn after all fills and text in both modes so that cell backgrounds do
            // not cover them.
            foreach (var node in VisibleNodes)
            {
                DrawTreeLine(graphics, node, isCurrScreen);
            }
        }

        protected virtual void DrawTreeImage(DrawingContext graphics, MatrixTreeNode node)
        {

        }

        protected virtual void DrawTreeText(DrawingContext graphics, MatrixTreeNode node)
        {

        }

        protected virtual void DrawTreeLine(DrawingContext graphics, MatrixTreeNode node, bool isCurrScreen)
        {

        }

        internal virtual HitTest? GetHitTest(Point mousePt)
        {
            return null;
        }

        public virtual void CalcuNodeRect()
        {

        }

        /// <summary>
        /// Stretches each visible node to the far edge of the tree: in the vertical tree a node at
        /// X=20 with a tree width of 150 becomes 130 wide; otherwise heights are stretched the same
        /// way from Y.
        /// </summary>
        public void ChangeNodeRect()
        {
            if (MainControl == null)
                return;
            if (this is MatrixVerTree)
            {
                var width = MainControl.GetVerTreeWidth();
                foreach (var node in VisibleNodes)
                {
                    node.Rect = node.Rect.WithWidth(width - node.Rect.X);
                }
            }
            else
            {
                var height = MainControl.GetHorTreeHeight();
                foreach (var node in VisibleNodes)
                {
                    node.Rect = node.Rect.WithHeight(height - node.Rect.Y);
                }
            }
        }

        /// <summary>
        /// Pre-order walk: a node's children are added only if it is expanded, so anything under a
        /// collapsed ancestor is left out even when it is expanded itself.
        /// </summary>
        internal List<MatrixTreeNode> GetExpandTreeNodes()
        {
            var list = new List<MatrixTreeNode>();
            foreach (var node in Nodes)
            {
                list.Add(node);
                if (node.IsExpand)
                    FillTreeNodeList(node, list);
            }
            return list;
        }

        void FillTreeNodeList(MatrixTreeNode node, List<MatrixTreeNode> list)
        {
            foreach (var nd in node.Nodes)
            {
                list.Add(nd);
                if (nd.IsExpand)
                    FillTreeNodeList(nd, list);
            }
        }

        /// <summary>
        /// Returns the previous sibling, or the parent when the node is its first child; a first
        /// root returns null.
        /// </summary>
        internal MatrixTreeNode? GetPrevNode(MatrixTreeNode node)
        {
            if (node.Parent == null)
            {
                var index = Nodes.IndexOf(node);
                if (index == 0)
                    return null;
                return Nodes[index - 1];
            }
            else
            {
                var index = node.Parent.Nodes.IndexOf(node);
                if (index == 0)
                    return node.Parent;
                return node.Parent.Nodes[index - 1];
            }
        }

        public virtual MatrixTreeNode? GetNodeAt(Point point)
        {
            return null;
        }

        internal virtual MatrixTreeNode? GetNodeAt(double coord)
        {
            return null;
        }

        public virtual MatrixTreeNode[] GetScreenNodes()
        {
            return [];
        }

        /// <summary>
        /// Follows the last child down while nodes are expanded and returns the deepest last node
        /// that is shown: root(expanded) → last child B(collapsed) returns B.
        /// </summary>
        internal MatrixTreeNode? GetExpandLastNode(MatrixTreeNode node)
        {
            if (node.IsLeaf || !node.IsExpand)
                return node;
            return GetExpandLastNode(node.Nodes[node.Nodes.Count - 1]);
        }

        internal virtual void SetHorTeeNodeRectWhenMoveVerSplit(int width)
        {

        }

        internal virtual void SetHorTeeNodeRectWhenMoveHorSplit(int width)
        {

        }

        internal void CalcuTreeNodeNameLength()
        {
            CalcuTreeNodeNameLength(Nodes);
        }

        /// <summary>
        /// Measures every node of one level before descending; NameLength is the text width plus
        /// one, rounded up, so 37.2 gives 39, and nodes without FormattedText keep their old value.
        /// </summary>
        void CalcuTreeNodeNameLength(MatrixTreeNode.Collection nodes)
        {
            foreach (var nd in nodes)
            {
                if (nd.FormattedText != null)
                {
                    var width = nd.FormattedText.Width;
                    nd.NameLength = (int)(Math.Ceiling(width + 1));
                }
            }

            foreach (var node in nodes)
            {
                if (node.Nodes.Count > 0)
                    CalcuTreeNodeNameLength(node.Nodes);
            }
        }

        /// <summary>
        /// Sorts every level recursively, then lets MainControl rebuild the tree layout and
        /// scrolling.
        /// </summary>
        public void Sort(bool ascending)
        {
            SortChild(Nodes, ascending);
            MainControl?.ResetTreeAndScroll(this);
        }

        void SortChild(MatrixTreeNode.Collection nodes, bool ascending)
        {
            if (ascending)
            {
                nodes.Sort(ascending);
            }
            else
            {
                nodes.Sort(ascending);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Nodes.Count > 0)
                    SortChild(nodes[i].Nodes, ascending);
            }
        }

        public virtual MatrixTreeNode[] GetTeeNodes(double logicv1, double logicv2)
        {
            return [];
        }

        public void RemoveSelectedNodes()
        {
            // Clears selection on every node, including nodes hidden under collapsed parents.
            for (int i = 0; i < AllNodes.Count; i++)
            {
                if (AllNodes[i].IsSelected)
                {
                    AllNodes[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Only expanded nodes are checked, so a selected node under a collapsed parent is not
        /// returned.
        /// </summary>
        public List<MatrixTreeNode> GetSelectedNodes()
        {
            List<MatrixTreeNode> selectedNodes = new List<MatrixTreeNode>();
            for (int i = 0; i < VisibleNodes.Count; i++)
            {
                if (VisibleNodes[i].IsSelected)
                {
                    selectedNodes.Add(VisibleNodes[i]);
                }
            }
            return selectedNodes;
        }

        /// <summary>
        /// Order matters: link the nodes, measure names, lay out rects, then empty both caches so
        /// the next reads rebuild them from the new hierarchy.
        /// </summary>
        public virtual void AddMatrixNode(MatrixTreeNode[] nodes)
        {
            AddRootNode(nodes);
            CalcuTreeNodeNameLength();
            CalcuNodeRect();
            m_sceenNodes = new List<MatrixTreeNode>();
            m_visibleNodes = new List<MatrixTreeNode>();
        }

        /// <summary>
        /// Rebuilds from scratch: a node whose PID matches the ID of a node in the same array
        /// becomes that node's child in array order; an empty or unmatched PID makes it a root.
        /// </summary>
        void AddRootNode(MatrixTreeNode[] nodes)
        {
            Nodes.Clear();
            AllNodes.Clear();
            List<MatrixTreeNode> nds = new List<MatrixTreeNode>();
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].Tree = this;
                if (!string.IsNullOrEmpty(nodes[i].PID))
                {
                    // The first node with a matching ID wins when IDs repeat.
                    var root = nodes.FirstOrDefault(s => s.ID == nodes[i].PID);
                    if (root != null)
                        root.Nodes.Add(nodes[i]);
                    else
                        nds.Add(nodes[i]);
                }
                else
                {
                    nds.Add(nodes[i]);
                }
                AllNodes.Add(nodes[i]);
            }
            Nodes.AddRange(nds);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // Marks this tree as the control's active one before any hit handling.
            if (MainControl != null)
                MainControl.SelectedControl = this;
            Point point = ExtendClass.GetMousePos(e, this);
            m_downPoint = point;
            m_mouseButton = ExtendClass.GetMouseButton(e, this);
            HitTest? hitTest = GetHitTest(point);
            if (hitTest != null)
            {
                // A fold glyph toggles expansion only; it neither selects nor counts toward a
                // double click.
                if (hitTest.Code == HitTestCode.VerFold || hitTest.Code == HitTestCode.HorFold)
                {
                    if (hitTest.Tag is MatrixTreeNode node)
                        ExpandOrShrinkTreeNode(node);
                }
                else if (hitTest.Code == HitTestCode.VerNode || hitTest.Code == HitTestCode.HorNode)
                {
                    if (hitTest.Tag is MatrixTreeNode node)
                    {
                        SelectedTreeNode(node);
                        // Selecting a node clears the other tree: a vertical-node hit clears the
                        // horizontal tree and a horizontal-node hit clears the vertical tree.
                        MatrixTree? matrixTree = hitTest.Code == HitTestCode.VerNode ? MainControl?.horTree : MainControl?.verTree;
                        matrixTree?.RemoveSelectedNodes();
                        matrixTree?.InvalidateVisual();
                        MainControl?.MatrixRegion?.SelectedCell();
                        MatrixTreeNode? verNode = this is MatrixVerTree ? node : null;
                        MatrixTreeNode? horNode = this is MatrixHorTree ? node : null;
                        // The clicked node goes into the vertical or horizontal slot of HitTarget
                        // according to this tree's type; the other slots stay null.
                        HitTarget eevn = new HitTarget(verNode, horNode, null, point);
                        MainControl?.OnClickedMatrix(eevn);
                        AddDoubleClickedEvent(node, point);
                    }
                }
            }
            else
            {
                // A press on empty space can still complete a double click, which is reported with
                // a null node.
                AddDoubleClickedEvent(null, point);
            }
        }

        /// <summary>
        /// Returns true when this press comes within m_timeInterval of the previous recorded press;
        /// the timestamp is updated each time, so a third quick press also counts as a double
        /// click.
        /// </summary>
        private bool AddDoubleClickedEvent(MatrixTreeNode? node, Point point)
        {
            var ret = false;
            var now = DateTime.Now;
            if ((now - m_lastPointerPressedTime).TotalMilliseconds < m_timeInterval)
            {
                if (this is MatrixVerTree)
                    MainControl?.InvokeDoubleClicked(node, null, null, point);
                else if (this is MatrixHorTree)
                    MainControl?.InvokeDoubleClicked(null, node, null, point);
                else
                    MainControl?.InvokeDoubleClicked(null, null, null, point);
                ret = true;
            }
            m_lastPointerPressedTime = now;
            return ret;
        }

        void ExpandOrShrinkTreeNode(MatrixTreeNode node)
        {
            // Flipping the flag changes which nodes appear, so both caches are emptied and rects
            // recalculated before both this tree and the matrix region are redrawn.
            node.IsExpand = !node.IsExpand;
            VisibleNodes.Clear();
            ScreenNodes.Clear();
            CalcuNodeRect();
            InvalidateVisual();
            MainControl?.MatrixRegion.InvalidateVisual();
        }

        internal void SelectedTreeNode(MatrixTreeNode node)
        {
            // Both branches clear the current selection when a node is given, so the result is
            // single selection; only a null node with Ctrl held keeps the existing selection.
            if (!m_ctrlDown)
            {
                RemoveSelectedNodes();
            }
            else
            {
                if (node != null)
                {
                    RemoveSelectedNodes();
                }
            }
            if (node != null)
            {
                node.IsSelected = true;
            }
            InvalidateVisual();
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            var point = ExtendClass.GetMousePos(e, this);
            // Dragging only starts once the pointer has left the press point by more than 2 pixels
            // on either axis.
            if (m_mouseButton == MouseButton.Left)
            {
                if (IsValid(point))
                {
                    DragSelectRectangle(point);
                }
            }
        }

        bool IsValid(Point point)
        {
            // A press at (10,10) and a move to (12,13) gives a Y distance of 3, so this returns
            // true.
            return (Math.Abs(m_downPoint.X - point.X) > 2 || Math.Abs(m_downPoint.Y - point.Y) > 2);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            // Releasing ends drag selection; MainControl receives the event for its own handling.
            m_mouseButton = MouseButton.None;
            MainControl?.OnMouseReleased(this, e);
        }

        internal void SetZoom(double zoom)
        {
            // Compares with the unclamped request, so asking for 5 while ZoomLevel is already 3
            // assigns 3 again and redraws again.
            if (ZoomLevel != zoom)
            {
                ZoomLevel = zoom;
                this.InvalidateVisual();
            }
        }

        public IImage? GetImage(bool currScreen = true)
        {
            if (MainControl == null)
                return null;
            Rect rect;
            // The screen image uses the tree's start offsets and visible size; the full image uses
            // Bounds and draws every expanded node.
            if (currScreen)
                rect = new Rect(MainControl.GetTreeStartX(this), MainControl.GetTreeStartY(this), TreeWidth, TreeHeight);
            else
                rect = this.Bounds;
            // The pixel size is truncated to whole pixels, so a 120.7-wide area gives a 120-pixel
            // bitmap.
            var bitmap = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize((int)(rect.Width), (int)(rect.Height)));
            using (DrawingContext g = bitmap.CreateDrawingContext())
            {
                DrawTree(g, currScreen);
            }
            return bitmap;
        }

        void DragSelectRectangle(Point point)
        {
            double x1 = m_downPoint.X;
            double x2 = point.X;
            double y1 = m_downPoint.Y;
            double y2 = point.Y;

            // Corners are normalised so dragging in any direction gives a valid rect: a press at
            // (50,40) and a move to (20,60) give x=20, y=40, width 30, height 20.
            double left = Math.Min(x1, x2);
            double right = Math.Max(x1, x2);
            double top = Math.Min(y1, y2);
            double bottom = Math.Max(y1, y2);

            m_selectedRect = new Rect(left, top, right - left, bottom - top);
            // Selection among screen nodes is replaced by intersection with the rect, whatever the
            // Ctrl state.
            foreach (var node in ScreenNodes)
            {
                if (node.Rect.Intersects(m_selectedRect))
                    node.IsSelected = true;
                else
                    node.IsSelected = false;
            }

            this.InvalidateVisual();
            MainControl?.MatrixRegion.InvalidateVisual();
        }

        void SetTreeToolTip(HitTest hitTest, Point point)
        {

        }
    }
}
