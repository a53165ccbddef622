/*
 * Arranges the top-level shapes in rows and then reroutes every line as a right-angled path. The
 * constructor gathers all shape elements. Layout picks the spacing, sizes the shapes, derives a
 * row width from the total width and the shape count, and places shapes left to right, wrapping
 * into new rows. DoProcessLine then takes each distinct line once, moves line ends and ports to
 * where the segment between the owning shapes' centers crosses their outlines, and asks an A*
 * search for the route. When that search returns two points or fewer, it revises both ends
 * instead. All edits sit between BeginCommandSet and EndCommandSet.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    /// <summary>
    /// 矩阵布局
    /// </summary>
    public class GridLayout
    {
        /// <summary>
        /// Gaps between shapes, overwritten by Layout: 60 when the diagram holds any Port, 36
        /// otherwise.
        /// </summary>
        private int m_horInterval = 36;
        private int m_verInterval = 36;
        private List<IShape> m_shapes;
        private List<IShape> m_allShapes;
        IDiagram m_dgm;


        public string Name { get { return "矩阵布局"; } }

        public string Description { get; }


        /// <summary>
        /// 当前画布中的所有图形
        /// </summary>
        public List<IShape> AllShapes
        {
            get
            {
                // Created on first read, so AllShapes is never null.
                if (m_allShapes == null)
                    m_allShapes = new List<IShape>();
                return m_allShapes;
            }
        }

        /// <summary>
        /// 当前画布中的一级图形
        /// </summary>
        private List<IShape> Shapes
        {
            get
            {
                if (m_shapes == null)
                {
                    m_shapes = new List<IShape>();
                    // Filled once from AllShapes and then cached, so shapes added to AllShapes
                    // later are not seen here.
                    m_shapes.AddRange(AllShapes.Where(s => string.IsNullOrEmpty(s.AttachID)));
                }
                return m_shapes;
            }
        }

        public GridLayout(IDiagram dgm)
        {
            m_dgm = dgm;

            // Every ShapeMeta is collected, attached ones included; DoProcessLine uses this full
            // set, while placement uses only Shapes.
            foreach (var ele in (m_dgm as IDiagramFun).GetAllElement().Where(s => s is ShapeMeta))
            {
                AllShapes.Add(ele as IShape);
            }
        }

        public void Layout()
        {
            // With no shapes, nothing is changed and no command set is opened.
            if (AllShapes.Count == 0)
                return;

            if ((m_dgm as IDiagramFun).GetAllElement<ShapeMeta>().FirstOrDefault(s => s is Port) != null)
            {
                m_horInterval = m_verInterval = 60;
            }
            else
            {
                m_horInterval = m_verInterval = 36;
            }

            m_dgm.BeginCommandSet();
            CommonFun.SetShapeOptimalSize(m_dgm);
            var totalWidth = GetTotalWidth();
            // Example: 9 shapes, each 100 wide, with 36 spacing give a total width of 9×100 + 9×36
            // = 1224, which GetWidthPerRow divides by 3 + 1 = 4, giving rows about 306 wide.
            var rowWidth = GetWidthPerRow(totalWidth);
            int startX = m_horInterval;
            double startY = m_verInterval;
            double maxHeight = 0;
            double x = startX;

            foreach (var shape in Shapes)
            {
                var pts = shape.GetScenePos();
                var shapeWidth = pts[1].X - pts[0].X; // 宽度
                var shapeHeight = pts[2].Y - pts[1].Y; // 高度

                // 重新计算位置，每个图元的坐标略有差别，看似排的很正，其实不是
                x += shapeWidth / 2;
                // After half the width is added, x is the shape's center X, and y centers the
                // shape below the current row top; MoveTo receives that point.
                var y = startY + shapeHeight / 2;
                shape.MoveTo(new Point(x, y), false);
                // The next shape starts one interval past this shape's right edge, as read back
                // after the move.
                x = shape.GetScenePos()[1].X + m_horInterval;
                if (maxHeight < shapeHeight)
                    maxHeight = shapeHeight;

                // A row wraps after the shape whose right side passes the row width, and the next
                // row starts below the tallest shape of the finished row.
                if (x + shapeWidth / 2 >= rowWidth)
                {
                    shapeHeight = 0;
                    // maxHeight is reset per row, so each row drops only by its own tallest shape.
                    startY += maxHeight + m_verInterval;
                    maxHeight = 0;
                    x = startX;
                }
            }

            // Lines are handled only after every shape is placed, because their routes depend on
            // the final positions.
            DoProcessLine(); // 连线处理
            m_dgm.EndCommandSet();
        }

        private double GetTotalWidth()
        {
            double totalWidth = 0;
            foreach (var shape in Shapes)
            {
                var pts = shape.GetScenePos();
                totalWidth += pts[1].X - pts[0].X;
            }
            // One interval is counted for each shape, so the total includes a trailing gap.
            totalWidth += Shapes.Count * m_horInterval;
            return totalWidth;
        }

        private double GetWidthPerRow(double width)
        {
            // The divisor is the whole part of the square root plus one: 10 shapes give 3 + 1 = 4,
            // so each row gets a quarter of the total width.
            var len = (int)Math.Sqrt(Shapes.Count) + 1;
            return width / len;
        }

        /// <summary>
        /// 连线处理
        /// </summary>
        private void DoProcessLine()
        {
            var allPoints = new List<Point>();
            var lines = new List<ILine>();
            foreach (var shape in AllShapes)
            {
                // A line joining two shapes is listed under both of them, so duplicates are
                // skipped.
                foreach (var line in shape.GetLines())
                {
                    if (!lines.Contains(line))
                    {
                        lines.Add(line);
                    }
                }
                allPoints.AddRange(shape.GetScenePos());
            }

            var rect = GeoToolkit.GetRect(allPoints.ToArray());
            // The A* grid is sized to 20 units past the right and bottom of all shapes, and only
            // the top-level shapes are handed to it.
            var astar = new AStarExtend(Convert.ToInt32(rect.Right + 20), Convert.ToInt32(rect.Bottom + 20), Shapes.ToArray());

            foreach (var line in lines)
            {
                if (line == null)
                    continue;

                // Every line is switched to the Rectangular type before it is rerouted.
                if (line.LineType != LineType.Rectangular)
                    (m_dgm as IDiagramFun).UpdateValue(line, "LineType", LineType.Rectangular, false);

                var sShape = line.GetSourceElement() as IShape;
                var tShape = line.GetTargetElement() as IShape;

                // 不能连接的替换连接点
                if (sShape == null || tShape == null)
                {
                    // A line with an end not on a shape loses its bend points, and only its
                    // non-empty ends are revised.
                    line.ClearPoints(false);
                    if (!line.Start.IsEmpty)
                        line.ReviseLine(line.Start);
                    if (!line.End.IsEmpty)
                        line.ReviseLine(line.End);
                    continue;
                }

                IShape parentShape1;
                var port = sShape as Port;
                // An end on a port is measured against the port's parent shape; if that parent is
                // not a shape, the line is skipped with only its type changed.
                if (port != null)
                    parentShape1 = port.Parent as IShape;
                else
                    parentShape1 = sShape;

                IShape parentShape2;
                var port1 = tShape as Port;
                if (port1 != null)
                    parentShape2 = port1.Parent as IShape;
                else
                    parentShape2 = tShape;

                if (parentShape1 == null || parentShape2 == null)
                    continue;

                var pt1 = parentShape1.GetCenterPoint();
                var pt2 = parentShape2.GetCenterPoint();

                // Both ends use the same center-to-center segment pt1–pt2, so each end lands where
                // that segment leaves its own shape.
                UpdateCrossPoint(parentShape1, sShape, line.Start, pt1, pt2);
                UpdateCrossPoint(parentShape2, tShape, line.End, pt1, pt2);

                // 更新图元的连接端点
                line.ClearEndPointPosition();
                // If A* returns two points or fewer, the bend points are dropped and both ends are
                // revised instead.
                if (!UpdateBorderPointByAStar(astar, line))
                {
                    // 如果更新失败再更新
                    line.ClearPoints(false);
                    line.ReviseLine(line.Start);
                    line.ReviseLine(line.End);
                }
            }
        }

        // 统一点的包盒算法，以中点算
        private void UpdateCrossPoint(IShape parentshape, IShape childShape, IEndPoint ep, Point p1, Point p2)
        {
            // An empty crossing leaves both the port and the endpoint unchanged.
            var crossPt1 = GeoToolkit.GetCrossPoint(parentshape.GetScenePos(), p1, p2);

            if (crossPt1 != ExtendClass.EmptyPoint)
            {
                // 记录父结点的连接点的位置，用于计算包盒的时候的包含根节点的位置点
                var border = parentshape.GetBorderNo(crossPt1);
                double distance = parentshape.GetPointDistance(border, crossPt1);
                var childPort = childShape as Port;
                if (childPort != null)
                {
                    (childPort.Diagram as IDiagramFun).UpdateValue(childPort, new[] { "BorderNo", "Distance" }, new object[] { border, distance }, false);
                    // 重新计算中心点，按四段线处理
                    var pts = childPort.GetScenePos();
                    // BorderNo is read after the update above, so the line end goes to the middle
                    // of the port's side on the new border: a port 20 wide on border 0 gives
                    // Distance 10.
                    if (childPort.BorderNo == 0 || childPort.BorderNo == 2)
                        distance = (pts[1].X - pts[0].X) / 2;
                    else
                        distance = (pts[2].Y - pts[1].Y) / 2;
                }
                // The endpoint is written only when its border or distance changed, which avoids
                // an extra update for ends already in place.
                if (ep.BorderNo != border || ep.Distance != distance)
                    (ep.Line.Diagram as IDiagramFun).UpdateValue(ep.Line, ep, new[] { "BorderNo", "Distance" }, new object[] { border, distance }, false);
            }
        }

        /// <summary>
        /// 用A*算法更新图元连接端点，返回true：更新成功，false：失败
        /// </summary>
        /// <param name="astar">A*算法实例</param>
        /// <param name="line">当前连线</param>
        /// <returns></returns>
        private bool UpdateBorderPointByAStar(AStarExtend astar, ILine line)
        {
            var start = GetEndPoint(line.Start);
            var end = GetEndPoint(line.End);
            var diagonal = (line.Start.BorderNo == 1 || line.Start.BorderNo == 3); // 斜线
            var points = astar.AStarSearch(start, end, diagonal, 10);

            // 把冗余的坐标点剔除掉
            if (points.Count > 2)
            {
                var crspt1 = line.Start.GetCrossPoint(false, false);
                // The first path point is dropped when it shares X, or shares Y, with both the
                // start crossing and the second point, so it lies in line with them; the last
                // point is tested the same way against the end crossing.
                if (crspt1.X == points[0].X && points[0].X == points[1].X || crspt1.Y == points[0].Y && points[0].Y == points[1].Y)
                {
                    points.RemoveAt(0);
                }
                var crspt2 = line.End.GetCrossPoint(false, false);
                if (crspt2.X == points[points.Count - 1].X && points[points.Count - 1].X == points[points.Count - 2].X
                    || crspt2.Y == points[points.Count - 1].Y && points[points.Count - 1].Y == points[points.Count - 2].Y)
                {
                    points.RemoveAt(points.Count - 1);
                }
                // The found route replaces all earlier points of the line.
                line.ClearPoints(false);
                (line.Diagram as IDiagramFun).UpdateBorderPoints(line, points.ToArray());
                return true;
            }
            return false;
        }

        // 如果是矩形，则在方向上加一个偏量作为下个节点的位置，否则直接用交点位置
        private Point GetEndPoint(IEndPoint ep)
        {
            // Searches begin 10 units outside the border. Border 0 moves the point up (Y minus
            // 10), 1 moves it right, 2 moves it down and any other border moves it left; for
            // example, a crossing at (200, 150) on border 2 gives (200, 160).
            var space = 10;
            var crpt = ep.GetCrossPoint(false, false);
            if (ep.BorderNo == 0)
                crpt = new Point(crpt.X, crpt.Y - space);
            else if (ep.BorderNo == 1)
                crpt = new Point(crpt.X + space, crpt.Y);
            else if (ep.BorderNo == 2)
                crpt = new Point(crpt.X, crpt.Y + space);
            else
                crpt = new Point(crpt.X - space, crpt.Y);
            return crpt;
        }
    }
}
