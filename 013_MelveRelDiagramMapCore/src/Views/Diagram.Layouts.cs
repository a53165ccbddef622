/*
 * Implements keyboard nudging of the selected elements and several automatic layouts that
 * reposition shapes around a main shape and reroute the relation lines between them. The
 * horizontal "organization" layout, the vertical "tree" layout and the generalization layout
 * follow the same pattern: collect related shapes or lines, move the shapes, then clear and
 * rebuild each line's bend points, end anchors and label position. Their edits are wrapped between
 * BeginCommandSet and EndCommandSet so that one layout forms a single command set. The code reads
 * scene corner arrays as X extents at indices 0 and 1 and the bottom at index 2, and MoveTo takes
 * a shape's center point. Command logging appends to the file named by fileName.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Algorithm;
using Avalonia;
using MelveRel.DiagramMap.Core.Algorithm.Layout;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram
    {
        #region Method

        #region 操作
        /// <summary>
        /// Moves every selected element by one unit in the key's direction, or does nothing if
        /// update permission is missing or any element refuses the move; the refusal check runs
        /// before OnTriggerBusinessOperStart, so a refused move leaves no half-open business
        /// operation.
        /// </summary>
        private void MoveElementByKey(KeyType type)
        {
            if (!IsAllowOperationDgm(PermissionType.Update))
                return;
            var detaPoint = GetDeltaPointByKeyMove(type);
            //图元是否允许移动
            foreach (var ele in Selections)
            {
                if (!ele.AllowMoveByKey(Selections, type))
                    return;
            }

            // From here the start and end triggers are always paired, and the end reports the
            // Moving operation type.
            OnTriggerBusinessOperStart();
            //图元移动前预先保存信息
            List<MovedElement> ls = new List<MovedElement>();
            // Snapshots are built before MoveElement runs, so each MovedElement can record the
            // element's position before the move.
            foreach (var ele in Selections)
            {
                MovedElement me = new MovedElement(ele)
                {
                    HitTest = new HitTest(ExtendClass.EmptyPoint, ele, HitTestCode.Element, ele, Cursor.Default, Cursor.Default),
                    IsKeyMove = true //键盘移动标记
                };
                ls.Add(me);
            }
            //图元移动
            MoveElement(Selections, detaPoint);
            //图元移动后更新信息
            foreach (var me in ls)
            {
                // NewPoints is derived from the snapshot by adding the same delta, so the
                // element's position after the move is not read back; for example, an original
                // point (10,10) moved Up becomes (10,9).
                me.NewPoints.Clear();
                me.NewPoints.AddRange(GeoToolkit.GetOffsetPoint(me.OrignalPoints, detaPoint).ToArray());
            }
            //移动图元完成后事件处理
            foreach (var me in ls)
            {
                // MoveComplete is called only after every element has moved and every NewPoints
                // list is filled, so each handler sees the final state of the whole group.
                me.Element.MoveComplete(me);
            }
            OnTriggerBusinessOperEnd(TriggerBusinessOperType.Moving);
        }
        /// <summary>
        /// Maps a key to a one-unit step in scene coordinates, where Y grows downward, so Up gives
        /// (0,-1) and Right gives (1,0); any other key gives (0,0).
        /// </summary>
        private Point GetDeltaPointByKeyMove(KeyType type)
        {
            int x = 0; int y = 0;
            switch (type)
            {
                case KeyType.Up:
                    x = 0; y = -1 * 1;
                    break;
                case KeyType.Down:
                    x = 0; y = 1;
                    break;
                case KeyType.Left:
                    x = -1;
                    y = 0;
                    break;
                case KeyType.Right:
                    x = 1;
                    y = 0;
                    break;
                default:
                    x = 0; y = 0;
                    break;
            }
            return new Point(x, y);
        }
        #endregion

        #region 布局

        #region 组织结构布局
        /// <summary>
        /// Places the shapes directly related to mainShape in one row centered under it, then
        /// reroutes the connecting lines; returns without opening a command set when there are no
        /// related shapes.
        /// </summary>
        private void OrganizationLayout1(IShape mainShape, string? lineTypeID = null)
        {
            List<IShape> oneLevelShapes = GetOneLevelRelationShape(mainShape, lineTypeID);
            if (oneLevelShapes.Count == 0)
                return;
            Point[] mainPs = mainShape.GetScenePos();
            BeginCommandSet();
            // The start point must be computed before any shape moves, because it depends on the
            // current sizes of the children.
            Point startPt = GetOrganizationStartPoint(oneLevelShapes, mainPs);
            OrganizationLayoutShape(oneLevelShapes, startPt);
            AdjustOrganizationLine(mainShape, oneLevelShapes, mainPs, lineTypeID);
            EndCommandSet();
        }
        /// <summary>
        /// Returns the top-left corner of the child row: its total width is centered on the main
        /// shape's center X. For example, children 100, 80 and 120 wide with m_interval 20 give a
        /// total of 340, so a main center of 500 gives X 330; a negative X is clamped to 0, which
        /// shifts the row right instead of centering it.
        /// </summary>
        private Point GetOrganizationStartPoint(List<IShape> list, Point[] mainPs)
        {
            double totalWidth = GetTotalWidthOrHeight(list, true);
            double mainCenterX = (mainPs[0].X + mainPs[1].X) / 2;
            double halfTotalX = totalWidth / 2;
            var newX = mainCenterX - halfTotalX;
            if (newX < 0)
            {
                newX = 0;
            }
            // The Y offset is measured from the main shape's bottom edge, mainPs[2], not its top.
            var newY = mainPs[2].Y + (m_interval * 2);

            // The row's top lies two intervals below the main shape.
            return new Point(newX, newY);
        }

        /// <summary>
        /// Walks a left-edge cursor across the row: each shape is centered at the cursor plus half
        /// its width, and the next cursor is the moved shape's right edge plus m_interval. For
        /// example, a start X of 330 and a width of 100 give center 380, right edge 430 and next
        /// cursor 450.
        /// </summary>
        private void OrganizationLayoutShape(List<IShape> list, Point startPt)
        {
            double childX = startPt.X;
            double childY;
            foreach (IShape shape in list)
            {
                var childPoints = shape.GetScenePos();
                var childW = childPoints[1].X - childPoints[0].X;
                var childH = childPoints[2].Y - childPoints[1].Y;
                // MoveTo expects a center, hence the half-width and half-height offsets from the
                // row's top-left cursor.
                childX = childX + (childW / 2);
                childY = startPt.Y + (childH / 2);
                shape.MoveTo(new Point(childX, childY));
                // The right edge is read again after the move, so the spacing follows the shape's
                // actual scene position.
                childX = shape.GetScenePos()[1].X + m_interval;
            }
        }

        /// <summary>
        /// Rebuilds every line between mainShape and each child, or only those whose TypeID matches
        /// lineTypeID when one is given.
        /// </summary>
        private void AdjustOrganizationLine(IShape mainShape, List<IShape> list, Point[] mainPs, string? lineTypeID)
        {
            foreach (IShape shape in list)
            {
                ILine[] lines;
                var oldLines = mainShape.GetLines(shape);
                if (string.IsNullOrEmpty(lineTypeID))
                {
                    lines = oldLines.ToArray();
                }
                else
                {
                    lines = oldLines.Where(s => s.TypeID == lineTypeID).ToArray();
                }
                Point[] shapePs = shape.GetScenePos();
                foreach (var line in lines)
                {
                    // Existing bend points and end positions are cleared first so that the routing
                    // below starts from scratch; the three steps must run in this order because
                    // the label step reads the line's rebuilt scene points.
                    line.LineType = LineType.Rectangular;
                    line.ClearPoints();
                    line.ClearEndPointPosition();
                    ModifyOrganizationLayoutLine(mainShape, shape, line, mainPs);
                    // The last argument tells whether the line runs from the main shape down to
                    // the child, which decides which end goes on which shape.
                    ModifyOrganizationLayoutLineEndPoint(line, mainPs, shapePs, line.GetSourceElement() == mainShape);
                    ModifyOrganizationLayoutLineTextPos(shape, line);
                }
            }
        }
        /// <summary>
        /// Creates a right-angled route with a horizontal run at main bottom plus m_interval*2/5,
        /// between the main bottom and the child row at two intervals below. The points are listed
        /// in source-to-target order, so their order flips when the child is the source.
        /// </summary>
        private void ModifyOrganizationLayoutLine(IShape mainShape, IShape shape, ILine line, Point[] mainPs)
        {
            double mainCneX = (mainPs[0].X + mainPs[1].X) / 2;
            var dstCenterPoints = shape.GetScenePos();
            double dstCneX = (dstCenterPoints[0].X + dstCenterPoints[1].X) / 2;
            Point mp, dp;
            if (line.GetSourceElement() == mainShape)
            {
                mp = new Point(mainCneX, mainPs[2].Y + (m_interval * 2 / 5));
                dp = new Point(dstCneX, mp.Y);
            }
            else
            {
                dp = new Point(mainCneX, mainPs[2].Y + (m_interval * 2 / 5));
                mp = new Point(dstCneX, dp.Y);
            }
            UpdateBorderPoints(line, new Point[] { mp, dp });
        }
        /// <summary>
        /// Anchors the line to the middle of border 2 on the main shape and of border 0 on the
        /// child, using half of each shape's width as the distance along the border. Each end is
        /// updated only when its border or distance differs, so ends that already match are not
        /// rewritten.
        /// </summary>
        private void ModifyOrganizationLayoutLineEndPoint(ILine line, Point[] mainPs, Point[] dstPs, bool startIsUp)
        {
            double mainEndPtDis = (mainPs[1].X - mainPs[0].X) / 2;
            double dstEnePtDis = (dstPs[1].X - dstPs[0].X) / 2;
            if (startIsUp)
            {
                if (line.Start.BorderNo != 2 || line.Start.Distance != mainEndPtDis)
                {
                    UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { 2, mainEndPtDis }, false);
                }
                if (line.End.BorderNo != 0 || line.End.Distance != dstEnePtDis)
                {
                    UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { 0, dstEnePtDis }, false);
                }
            }
            else
            {
                if (line.Start.BorderNo != 0 || line.Start.Distance != dstEnePtDis)
                {
                    UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" },
                        new object[] { 0, dstEnePtDis }, false);
                }
                if (line.End.BorderNo != 2 || line.End.Distance != mainEndPtDis)
                {
                    UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" },
                        new object[] { 2, mainEndPtDis }, false);
                }
            }
        }
        /// <summary>
        /// Moves the label of a visible text-bearing LineMeta next to the line point nearest the
        /// child; any other line is left alone.
        /// </summary>
        private void ModifyOrganizationLayoutLineTextPos(IShape shape, ILine line)
        {
            LineMeta? linemeta = line as LineMeta;
            if (linemeta == null || linemeta == null || string.IsNullOrEmpty(linemeta.Text) || !linemeta.Visible)
            {
                return;
            }

            Point[]? pts = line.GetScenePos();
            // When the child is the target, the child-side point is the second to last; otherwise
            // it is index 1, the first point after the start.
            Point pt = line.GetTargetElement() == shape ? pts[pts.Length - 2] : pts[1];
            Size sizelabel = linemeta.TextMeta.GetAreaSize();
            // The label center is placed 1 unit plus half the label width to the right and one
            // label height below the point; for example, point (400,150) with a 60x20 label gives
            // (431,170).
            double? xlabel = (pt.X + (1 + sizelabel.Width / 2));
            double? ylabel = pt.Y + sizelabel.Height;
            (linemeta.TextMeta as IShape)?.MoveTo(new Point(xlabel.Value, ylabel.Value));
        }
        #endregion

        /// <summary>
        /// 组织结构布局
        /// </summary>
        /// <param name="mainShape">主图斑</param>
        public void OrganizationLayout(IShape mainShape)
        {
        }
        /// <summary>
        /// 组织结构布局
        /// </summary>
        /// <param name="type">布局方式: 横向/纵向</param>
        public void OrganizationLayout(LayoutDirectionType type)
        {
            // ClassLayouter is used when GetLineAcessType is set, so that shapes with the same
            // kind of relation are laid out together; otherwise TreeLayouter arranges all
            // elements. The direction is set through a property because ClassLayouter is not
            // constructed with it.
            TreeLayouter? layouter = null;

            //传入了边的访问方式,则具有同类关系的布局在一起，否则所有图元布局在一起
            if (GetLineAcessType != null)
            {
                layouter = new ClassLayouter(this);
                layouter.DirectionType = type;
            }
            else
            {
                layouter = new TreeLayouter(this, type);
            }

            layouter.Layout();

            LayoutDgmInfo();
        }

        /// <summary>
        /// 布局图名
        /// </summary>
        private void LayoutDgmInfo()
        {
        }
        #region 树状布局
        /// <summary>
        /// Stacks the related shapes in one column that starts at the main shape's right edge, then
        /// reroutes the connecting lines; only one level is handled here, unlike the recursive
        /// TreeLayout.
        /// </summary>
        private void TreeLayout1(IShape mainShape, string? lineTypeID = null)
        {
            List<IShape> oneLevelShapes = GetOneLevelRelationShape(mainShape, lineTypeID);
            if (oneLevelShapes.Count == 0)
                return;
            Point[] mainPs = mainShape.GetScenePos();
            BeginCommandSet();
            Point startPt = GetTreeLayoutStartPoint(oneLevelShapes, mainPs);
            TreeLayoutShape(oneLevelShapes, startPt);
            AdjustTreeLayoutLine(mainShape, oneLevelShapes, mainPs, lineTypeID);
            EndCommandSet();
        }
        private Point GetTreeLayoutStartPoint(List<IShape> list, Point[] mainPs)
        {
            // The column's left edge is the main shape's right X, and its top is two intervals
            // below the main shape's top.
            return new Point(mainPs[1].X, mainPs[0].Y + (m_interval * 2));
        }

        /// <summary>
        /// Keeps a vertical cursor: each shape's left edge is aligned to startPt.X and centered
        /// half its height below the cursor, and the next cursor is the moved bottom plus
        /// m_interval.
        /// </summary>
        private void TreeLayoutShape(List<IShape> list, Point startPt)
        {
            double childX;
            double childY = startPt.Y;
            foreach (IShape shape in list)
            {
                var childPoints = shape.GetScenePos();
                var childW = childPoints[1].X - childPoints[0].X;
                var childH = childPoints[2].Y - childPoints[1].Y;
                childX = startPt.X + (childW / 2);
                childY = childY + (childH / 2);
                shape.MoveTo(new Point(childX, childY));
                childY = shape.GetScenePos()[2].Y + m_interval;
            }
        }

        /// <summary>
        /// Follows the same clear-then-rebuild sequence as the organization version, but with a
        /// route that drops down and turns right.
        /// </summary>
        private void AdjustTreeLayoutLine(IShape mainShape, List<IShape> list, Point[] mainPs, string? lineTypeID)
        {
            foreach (IShape shape in list)
            {
                ILine[] lines;
                var oldLines = mainShape.GetLines(shape);
                if (string.IsNullOrEmpty(lineTypeID))
                {
                    lines = oldLines.ToArray();
                }
                else
                {
                    lines = oldLines.Where(s => s.TypeID == lineTypeID).ToArray();
                }
                Point[] shapePs = shape.GetScenePos();
                foreach (var line in lines)
                {
                    line.LineType = LineType.Rectangular;
                    line.ClearPoints();
                    line.ClearEndPointPosition();
                    ModifyTreenLayoutLine(shape, line, mainPs);
                    ModifyTreeLayoutLineEndPoint(line, mainPs, shapePs, line.GetSourceElement() == mainShape);
                    ModifyTreeLayoutLineTextPos(shape, line);
                }
            }
        }
        /// <summary>
        /// Adds one bend at the main shape's center X and the child's vertical middle, so the line
        /// drops from the main shape and then runs horizontally to the child. For example, a child
        /// with top 200 and height 40 gives a bend Y of 220.
        /// </summary>
        private void ModifyTreenLayoutLine(IShape shape, ILine line, Point[] mainPs)
        {
            double mainPtX = (mainPs[0].X + mainPs[1].X) / 2;
            var childPoints = shape.GetScenePos();
            double childPtY = (childPoints[0].Y + childPoints[3].Y) / 2;
            Point mainEndPt = new Point(mainPtX, childPtY);

            UpdateBorderPoints(line, new Point[] { mainEndPt });
        }
        /// <summary>
        /// The main end sits mid-width on border 2 and the child end sits at half the child's
        /// height on border 3; as in the organization layout, unchanged ends are not rewritten.
        /// </summary>
        private void ModifyTreeLayoutLineEndPoint(ILine line, Point[] mainPs, Point[] dstPs, bool startIsUp)
        {
            double mainEndPtDis = (mainPs[1].X - mainPs[0].X) / 2;
            double dstEnePtDis = (dstPs[3].Y - dstPs[0].Y) / 2;
            if (startIsUp)
            {
                if (line.Start.BorderNo != 2 || line.Start.Distance != mainEndPtDis)
                {
                    UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { 2, mainEndPtDis }, false);
                }
                if (line.End.BorderNo != 3 || line.End.Distance != dstEnePtDis)
                {
                    UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { 3, dstEnePtDis }, false);
                }
            }
            else
            {
                if (line.Start.BorderNo != 3 || line.Start.Distance != dstEnePtDis)
                {
                    UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { 3, dstEnePtDis }, false);
                }
                if (line.End.BorderNo != 2 || line.End.Distance != mainEndPtDis)
                {
                    UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { 2, mainEndPtDis }, false);
                }
            }
        }
        private void ModifyTreeLayoutLineTextPos(IShape shape, ILine line)
        {
            LineMeta? linemeta = line as LineMeta;
            if (linemeta == null || linemeta == null || string.IsNullOrEmpty(linemeta.Text) || !linemeta.Visible)
            {
                return;
            }

            Point[]? pts = line.GetScenePos();
            Point pt = line.GetTargetElement() == shape ? pts[pts.Length - 2] : pts[1];
            Size sizelabel = linemeta.TextMeta.GetAreaSize();
            double? xlabel = (pt.X + (1 + sizelabel.Width / 2));
            // Unlike the organization label, the label's center is raised by half its height, so
            // the label sits just above the horizontal run.
            double? ylabel = pt.Y - sizelabel.Height / 2;
            ((IShape)linemeta.TextMeta).MoveTo(new Point(xlabel.Value, ylabel.Value));
        }
        /// <summary>
        /// 树状布局
        /// </summary>
        /// <param name="mainShape">主图斑</param>
        public void TreeLayout(IShape mainShape, string lineTypeID)
        {
            // The whole recursive layout runs inside one command set; loopShapes records every
            // shape already visited.
            BeginCommandSet();
            List<IShape> loopShapes = new List<IShape>();
            TreeLayoutLoop(mainShape, lineTypeID, loopShapes);
            EndCommandSet();
        }

        /// <summary>
        /// Lays out one subtree: the shape is marked as visited, visited shapes are dropped from
        /// its children so that cycles in the relations end, and the remaining children are stacked
        /// and recursed into. It returns the shape itself when it has no unvisited children,
        /// otherwise its last direct child, whose bottom the caller uses to place the next sibling.
        /// </summary>
        private IShape TreeLayoutLoop(IShape mainShape, string lineTypeID, List<IShape> loopShapes)
        {
            loopShapes.Add(mainShape);
            List<IShape> oneLevelShapes = GetOneLevelRelationShape(mainShape, lineTypeID);

            foreach (var loopShape in loopShapes)
            {
                if (oneLevelShapes.Contains(loopShape))
                {
                    oneLevelShapes.Remove(loopShape);
                }
            }
            if (oneLevelShapes.Count == 0)
                return mainShape;
            Point[] mainPs = mainShape.GetScenePos();
            Point startPt = GetTreeLayoutStartPoint(oneLevelShapes, mainPs);
            // The children are positioned and recursed before the lines are adjusted, so the
            // routes use the final child positions.
            TreeLayoutShapeLoop(oneLevelShapes, startPt, lineTypeID, loopShapes);
            AdjustTreeLayoutLine(mainShape, oneLevelShapes, mainPs, lineTypeID);

            return oneLevelShapes[oneLevelShapes.Count - 1];
        }
        /// <summary>
        /// Each child is moved before recursing into it, so its own children are placed relative to
        /// its new position; the next sibling then starts m_interval below the bottom of the shape
        /// returned by that recursion.
        /// </summary>
        private void TreeLayoutShapeLoop(List<IShape> childShapes, Point startPt, string lineTypeID, List<IShape> loopShapes)
        {
            double childX;
            double childY = startPt.Y;
            foreach (IShape childsp in childShapes)
            {
                var childPoints = childsp.GetScenePos();
                var childW = childPoints[1].X - childPoints[0].X;
                var childH = childPoints[2].Y - childPoints[1].Y;
                childX = startPt.X + (childW / 2);
                childY = childY + (childH / 2);
                childsp.MoveTo(new Point(childX, childY));
                var maxChilShape = TreeLayoutLoop(childsp, lineTypeID, loopShapes);
                childY = maxChilShape.GetScenePos()[2].Y + m_interval;
            }
        }

        #endregion

        #region 泛化布局
        /// <summary>
        /// Only the first line between the two shapes decides the result: under Reverse access the
        /// relation counts when srcShape is that line's target, otherwise when it is the line's
        /// source. Shapes with no lines between them give false.
        /// </summary>
        private bool IsExistRelation(IShape srcShape, IShape trgShape)
        {
            List<ILine> lines = srcShape.GetLines(trgShape);
            foreach (var line in lines)
            {
                if (OnGetLineAcessType(line) == LineAcessType.Reverse)
                    return line.GetTargetElement() == srcShape;
                else
                    return line.GetSourceElement() == srcShape;
            }
            return false;
        }
        /// <summary>
        /// 获取某一图斑图斑的一层关系图斑
        /// </summary>
        /// <param name="shape">父图斑</param>
        /// <returns>返回下一层级关系图斑集合</returns>
        private List<IShape> GetOneLevelRelationShape(IShape shape, string? lineTypeID)
        {
            // With no lineTypeID, every related element is considered; otherwise only those
            // related through that line type are.
            List<IElement> list;
            if (string.IsNullOrEmpty(lineTypeID))
                list = shape.GetRelationElement();
            else
                list = shape.GetRelationElement(lineTypeID);
            List<IShape> shapes = new List<IShape>();
            // Non-shape elements are filtered out before the cast, and only shapes for which
            // IsExistRelation holds in the parent-to-child direction are kept.
            foreach (IShape shp in list.Where(s => s is IShape))
            {
                if (IsExistRelation(shape, shp))
                    shapes.Add(shp);
            }
            return shapes;
        }
        /// <summary>
        /// 获取横向或纵向总大小
        /// </summary>
        private double GetTotalWidthOrHeight(List<IShape> list, bool isWidth)
        {
            // Sums the widths or heights, adding m_interval only between neighbours, so n shapes
            // get n-1 gaps and an empty list gives 0.
            double total = 0;
            for (int i = 0; i < list.Count; i++)
            {
                var points = list[i].GetScenePos();
                var w = points[1].X - points[0].X;
                var h = points[2].Y - points[1].Y;
                total += isWidth ? w : h;
                if (i < list.Count - 1)
                    total += m_interval;
            }
            return total;
        }

        /// <summary>
        /// 泛化布局
        /// </summary>
        /// <param name="shape">主图形元</param>
        /// <param name="typeID">关系线类型id</param>
        public void GeneralizationLayout(IShape shape, string typeID, string genSetName, string genSetID)
        {
            // Takes the lines that end at shape, optionally filtered by TypeID; grouping happens
            // only when more than one line remains, so a single incoming line is left unchanged.
            List<ILine> lines;
            if (string.IsNullOrEmpty(typeID))
                lines = shape.GetLineWhenIsTrgElement();
            else
                lines = shape.GetLineWhenIsTrgElement().Where(s => s.TypeID == typeID).ToList();
            if (lines.Count > 1)
            {
                GeneralizationLayout(shape, lines.ToArray(), genSetName, genSetID);

            }
        }
        /// <summary>
        /// 泛化布局
        /// </summary>
        /// <param name="shape">主图形元</param>
        /// <param name="lineIDs">关系线id集合</param>
        public void GeneralizationLayout(IShape shape, string[] lineIDs, string genSetName, string genSetID)
        {

            // IDs that resolve to no element or to a non-line element are skipped silently.
            List<ILine> lls = new List<ILine>();
            foreach (var id in lineIDs)
            {
                var ele = GetElement(id);
                if (ele is ILine)
                {
                    lls.Add(ele as ILine);
                }
            }
            GeneralizationLayout(shape, lls.ToArray(), genSetName, genSetID);
        }
        /// <summary>
        /// 泛化布局
        /// </summary>
        /// <param name="shape">主图形元</param>
        /// <param name="lines">关系线集合</param>
        public void GeneralizationLayout(IShape shape, ILine[] lines, string genSetName, string genSetID)
        {
            // A missing set ID gets a fresh GUID. genGroupID is new on every call and shared by
            // all lines of this call, which lets UnGeneralizationLayout later find exactly this
            // group.
            if (lines.IsEmpty())
                return;
            if (string.IsNullOrEmpty(genSetID))
                genSetID = Guid.NewGuid().ToString();
            BeginCommandSet();
            Point[] mainPts = shape.GetScenePos();
            // Half of the bottom edge's length, taken from corners 2 and 3, used both as the
            // anchor distance on border 2 and to find the main shape's center X.
            double halfWidth = (mainPts[2].X - mainPts[3].X) / 2;
            string genGroupID = Guid.NewGuid().ToString();
            foreach (var line in lines)
            {
                // Lines whose source is not a shape are skipped and keep their current route.
                var src = line.GetSourceElement() as IShape;
                if (src == null)
                {
                    continue;
                }
                //中间线
                SetGeneralizationLineEndParam(line, halfWidth, genGroupID);
                //添加泛化集名称
                CreateGenSetTextMeta(line, genSetName, genSetID);

                Point[] srcPt = src.GetScenePos();
                // All lines of the group meet at ep1, m_bottomInterval below the main shape's
                // bottom center, and each leaves its source at ep2, level with ep1 above the
                // source's center. The points are passed source-first, matching the line's
                // direction.
                Point ep1 = new Point(mainPts[0].X + halfWidth, mainPts[2].Y + m_bottomInterval);
                Point ep2 = new Point((srcPt[0].X + srcPt[1].X) / 2, ep1.Y);
                //已存在的线，需修改顶部与bottom相同的线起始点
                int otherBorderNo = src.GetBorderNo(ep2);
                SetGeneralizationLineStartParam(line, srcPt, otherBorderNo);
                UpdateBorderPoints(line, new Point[] { ep2, ep1 });
            }
            EndCommandSet();
        }
        /// <summary>
        /// 添加泛化集名称
        /// </summary>
        private void CreateGenSetTextMeta(ILine line, string genSetName, string genSetID)
        {
            //文本图形元素
            var metaContent = new BusinessUpdateContent(BusinessCode.CreateGenSetMetaText, new PropertyItem[]
            {
                new PropertyItem(genSetID,"",genSetName,genSetName)
            });
            line.UpdataElementByBusiness(metaContent);
        }
        /// <summary>
        /// 设置泛化关系线终点参数
        /// </summary>
        private void SetGeneralizationLineEndParam(ILine line, double halfWidth, string genGroupID)
        {
            line.IsGenLine = true;
            int borderNo = line.End.BorderNo;
            double distance = line.End.Distance;
            if (borderNo != 2 || distance != halfWidth)
            {
                UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { 2, halfWidth }, false);
            }

            UpdateValue(line, "GenGroupID", genGroupID, false);
        }
        /// <summary>
        /// 设置泛化关系线起点参数
        /// </summary>
        private void SetGeneralizationLineStartParam(ILine line, Point[] pts, int otherBorderNo)
        {
            // Computes half the source's bottom width and uses it as the distance along whichever
            // border was chosen.
            double halfWidth = (pts[2].X - pts[3].X) / 2;
            if (line.Start.BorderNo != otherBorderNo || line.Start.Distance != halfWidth)
            {
                UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { otherBorderNo, halfWidth }, false);
            }
        }
        /// <summary>
        /// 撤销泛化布局
        /// </summary>
        /// <param name="line">带箭头关系线</param>
        public void UnGeneralizationLayout(ILine line)
        {
            // Only lines that belong to a set can be ungrouped; the match needs both the same
            // GenSetID and the same GenGroupID, so other groups in the same set are left alone.
            if (String.IsNullOrEmpty(line.GenSetID))
                return;
            var retLines = GetAllElement<ILine>().Where(s => s.GenSetID == line.GenSetID && s.GenGroupID == line.GenGroupID).ToArray();
            BeginCommandSet();
            foreach (var retLine in retLines)
            {
                // Only lines still flagged as generalization lines have their flag and group ID
                // reset, but every matched line is rerouted from its start.
                if (retLine.IsGenLine)
                {
                    UpdateValue(retLine, new string[] { "IsGenLine", "GenGroupID" }, new object[] { false, "" }, false);
                }
                retLine.ReviseLine(retLine.Start);
            }
            EndCommandSet();
        }
        #endregion


        #region 日志记录

        /// <summary>
        /// Makes sure the log file exists, then opens it for appending in UTF-8 and lets LogRec
        /// write the command; the writer is flushed and disposed after each record.
        /// </summary>
        public void LogRecording(ICommand cmd)
        {
            if (!System.IO.File.Exists(fileName))
            {
                System.IO.FileStream fs1 = System.IO.File.Create(fileName);
                fs1.Close();
            }

            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true, System.Text.Encoding.UTF8))
            {
                LogRec log = new LogRec(sw);
                log.LogRecord(cmd);
                sw.Flush();
            }
        }
        /// <summary>
        /// Does the same as LogRecording but writes the command through LogRec.UndoRecord, so undo
        /// entries go to the same file.
        /// </summary>
        public void UndoRecording(ICommand cmd)
        {
            if (!System.IO.File.Exists(fileName))
            {
                System.IO.FileStream fs1 = System.IO.File.Create(fileName);
                fs1.Close();
            }

            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true, System.Text.Encoding.UTF8))
            {
                LogRec log = new LogRec(sw);
                log.UndoRecord(cmd);
                sw.Flush();
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
