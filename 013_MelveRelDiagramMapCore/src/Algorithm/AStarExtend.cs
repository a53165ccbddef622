/*
 * Routes a connector line around the shapes of a page. The shapes are rasterized into a grid of
 * step-sized cells, an AStar search finds a cell path, and the path is turned back into pixel
 * points. AStarSearch(ILine) drives the work: DoProcessEndPoint may first move the line's ends to
 * the borders that face the other shape, and GetEndPoint pushes each end 1.5 steps out of its
 * shape. The point-based AStarSearch then builds the grid with FormGrid, runs the search and snaps
 * the ends with DoProcessStartAndEndPoint, and the trimmed result is written back to the line
 * through its Diagram. DisplayWidth, DisplayHeight and ShapeElements, set in the constructor, fix
 * the grid size and the obstacles for every search.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;

namespace MelveRel.DiagramMap.Core.Algorithm
{
    public class AStarExtend
    {
        /// <summary>
        /// With the step of a search this gives the number of grid columns; integer division drops
        /// any partial cell at the right edge.
        /// </summary>
        public int DisplayWidth { get; set; }

        public int DisplayHeight { get; set; }

        private List<IShape> m_shapes = null;

        /// <summary>
        /// FormGrid marks every shape in this list as an obstacle; the list is created on first
        /// access, so it is never null.
        /// </summary>
        public List<IShape> ShapeElements
        {
            get
            {
                if (m_shapes == null)
                    m_shapes = new List<IShape>();
                return m_shapes;
            }
        }

        /// <summary>
        /// Created by the constructor; the point-based search returns an empty list when it is
        /// null.
        /// </summary>
        private AStar m_star = null;

        /// <summary>
        /// 类初始化
        /// </summary>
        /// <param name="displayWidth">网格宽度，像素</param>
        /// <param name="displayHeight">网格高度，像素</param>
        /// <param name="shapeElements">需要分析的形状对象类表</param>
        public AStarExtend(int displayWidth, int displayHeight, IShape[] shapeElements)
        {
            DisplayWidth = displayWidth;
            DisplayHeight = displayHeight;

            // Clear followed by AddRange replaces any earlier contents; AddRange throws if
            // shapeElements is null.
            ShapeElements.Clear();
            ShapeElements.AddRange(shapeElements);

            m_star = new AStar();
        }

        /// <summary>
        /// 页面点对点搜索连接线
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>像素点集合包括起点和终点</returns>
        public List<Avalonia.Point> AStarSearch(Avalonia.Point p1, Avalonia.Point p2, bool firstHorMove, int step = 10)
        {
            //1.扫瞄页面所有的形状，所有形状的范围设为1（障碍），其他为0
            int[,] grid = FormGrid(step);
            //2.开始节点
            AGraphNode start = new AGraphNode((int)(p1.Y / step), (int)(p1.X / step));
            //3.目标节点
            AGraphNode end = new AGraphNode((int)(p2.Y / step), (int)(p2.X / step));
            // The start and end cells above come from truncating division, with Y giving the row
            // and X the column: at step 10 the point (47,125) is row 12, column 4.
            if (m_star == null) return new List<Avalonia.Point>();
            //4.AStarSearch搜索
            List<AGraphNode> points = m_star.AStarSearch(grid, start, end, firstHorMove);
            if (points != null)
            {
                // The node list is passed to DoMergeAndRevisePoint together with the obstacle grid
                // while it is still in cell units.
                m_star.DoMergeAndRevisePoint(points, grid);
                List<Avalonia.Point> ps = new List<Avalonia.Point>();
                foreach (AGraphNode node in points)
                {
                    // Each cell maps back to its top-left pixel: row 12, column 4 at step 10 gives
                    // (40,120). Every point therefore sits on the step lattice rather than on p1
                    // or p2.
                    ps.Add(new Avalonia.Point(node.Column * step, node.Row * step));
                }
                // Puts the exact p1 and p2 back as the first and last points and shifts their
                // neighbours so the end segments stay axis-aligned.
                DoProcessStartAndEndPoint(ps, p1, p2);
                return ps;
            }
            else
                return new List<Avalonia.Point>(0);
        }

        /// <summary>
        /// 搜索连线路径
        /// </summary>
        /// <param name="line"></param>
        public void AStarSearch(ILine line, int step = 10)
        {
            // Must run before GetEndPoint, because it may rewrite the BorderNo and Distance that
            // the offsets and cross points are read from.
            DoProcessEndPoint(line);
            // Each search end is pushed 1.5 steps out of its shape, which is 15 pixels at step 10.
            // This starts the search outside the cells that FormGrid marks for that shape.
            Avalonia.Point ep1 = GetEndPoint(line.Start, Convert.ToInt32(step * 1.5f));
            Avalonia.Point ep2 = GetEndPoint(line.End, Convert.ToInt32(step * 1.5f));
            // Borders 1 and 3 are the right and left sides (see GetEndPoint), so a line leaving a
            // side starts with a horizontal move.
            bool first = line.Start.BorderNo == 1 || line.Start.BorderNo == 3;
            List<Avalonia.Point> ps = AStarSearch(ep1, ep2, first, step);
            // A path of two points or fewer leaves the line unchanged.
            if (ps.Count > 2)
            {
                // If the start cross point and the first two path points lie on one vertical or
                // horizontal line, the first point adds no bend and is dropped. For example,
                // (100,50), (115,50) and (200,50) all share Y 50.
                Avalonia.Point p = line.Start.GetCrossPoint(false, false);
                if (p.X == ps[0].X && ps[0].X == ps[1].X || p.Y == ps[0].Y && ps[0].Y == ps[1].Y)
                {
                    ps.RemoveAt(0);
                }
                // The same check runs at the end side; after one removal at least two points
                // remain, so index Count - 2 is still valid.
                p = line.End.GetCrossPoint(false, false);
                if (p.X == ps[ps.Count - 1].X && ps[ps.Count - 1].X == ps[ps.Count - 2].X || p.Y == ps[ps.Count - 1].Y && ps[ps.Count - 1].Y == ps[ps.Count - 2].Y)
                {
                    ps.RemoveAt(ps.Count - 1);
                }

                // The old bend points are cleared before the new ones are written through the
                // diagram.
                line.ClearPoints(false);
                line.Diagram.UpdateBorderPoints(line, ps.ToArray());
            }
        }

        /// <summary>
        /// 开始和结束都是形状的端点时需要预先处理
        /// </summary>
        /// <param name="line"></param>
        private void DoProcessEndPoint(ILine line)
        {
            // Only lines whose two ends are both attached to shapes that are not children of a
            // line are adjusted.
            IShape sp1 = line.Start.AttachElem as IShape;
            IShape sp2 = line.End.AttachElem as IShape;
            if (!(sp1 != null && !(sp1.Parent is ILine) && sp2 != null && !(sp2.Parent is ILine)))
                return;

            Port p1 = sp1 as Port;
            Port p2 = sp2 as Port;

            bool reset1, reset2;
            IShape parent1, parent2;
            // Each center comes from the attached shape or from the shape a port sits on; the out
            // flags tell whether that end is rewritten.
            Avalonia.Point center1 = GetShapeCenterPoint(line.Start, out reset1, out parent1);
            Avalonia.Point center2 = GetShapeCenterPoint(line.End, out reset2, out parent2);
            if (parent1 == null || parent2 == null) return;

            // GeoToolkit.GetCrossPoint gets each parent's scene polygon and the center-to-center
            // segment; an ExtendClass.EmptyPoint result for either end stops the adjustment.
            Avalonia.Point pc1 = MelveRel.DiagramMap.Core.Common.GeoToolkit.GetCrossPoint(parent1.GetScenePos(false), center1, center2);
            Avalonia.Point pc2 = MelveRel.DiagramMap.Core.Common.GeoToolkit.GetCrossPoint(parent2.GetScenePos(false), center1, center2);
            if (pc1 == ExtendClass.EmptyPoint || pc2 == ExtendClass.EmptyPoint)
                return;

            if (reset1)
                ResetParam(parent1, pc1, line.Start);
            if (reset2)
                ResetParam(parent2, pc2, line.End);
        }

        private void ResetParam(IShape parentShape, Avalonia.Point crsPt, IEndPoint ep)
        {
            // parentShape equals the attached element when the end is fixed directly to a shape;
            // otherwise the end is attached to a port on parentShape.
            if (parentShape == ep.AttachElem)//Start
            {
                Port port = parentShape as Port;
                if (port != null)
                    return;
                else
                {
                    int bNo = parentShape.GetBorderNo(crsPt);
                    int dis = parentShape.GetPointDistance(bNo, crsPt);
                    Avalonia.Point[] polygon = parentShape.GetScenePos(false);
                    // Polygon points 0, 1 and 2 give the width and height. Borders 0 and 2 take
                    // half the width and other borders half the height, so an 80×40 shape crossed
                    // on border 0 gets Distance 40, the middle of that edge.
                    double value = bNo == 0 || bNo == 2 ? (polygon[1].X - polygon[0].X) / 2 : (polygon[2].Y - polygon[1].Y) / 2;
                    parentShape.Diagram.UpdateValue(ep.Line, ep, new string[] { nameof(ep.BorderNo), nameof(ep.Distance) }, new object[] { bNo, value }, false);
                }
            }
            else//End
            {
                // The port is first moved to the crossing border and offset on parentShape. The
                // line end is then set to that border, with half the port's height for borders 0
                // and 2 and half its width otherwise.
                Port port = ep.AttachElem as Port;
                if (port != null)
                {
                    int bNo = parentShape.GetBorderNo(crsPt);
                    int dis = parentShape.GetPointDistance(bNo, crsPt);

                    port.Diagram.UpdateValue(port, new string[] { nameof(ep.BorderNo), nameof(ep.Distance) }, new object[] { bNo, dis }, false);

                    Avalonia.Point[] polygonPort = port.GetScenePos(false);
                    double w = polygonPort[1].X - polygonPort[0].X;
                    double h = polygonPort[2].Y - polygonPort[1].Y;
                    double val = bNo == 0 || bNo == 2 ? h / 2 : w / 2;
                    port.Diagram.UpdateValue(ep.Line, ep, new string[] { nameof(ep.BorderNo), nameof(ep.Distance) }, new object[] { bNo, val }, false);
                }
            }
        }

        /// <summary>
        /// 获取端头所在形状的中心点
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        private Avalonia.Point GetShapeCenterPoint(IEndPoint ep, out bool reSetCompute, out IShape parentShape)
        {
            // These defaults mean no center, no parent and no recompute; a non-shape attachment
            // returns them, and DoProcessEndPoint stops on the null parent.
            reSetCompute = false;
            parentShape = null;
            IShape sp1 = ep.AttachElem as IShape;
            if (sp1 == null) return ExtendClass.EmptyPoint;
            Port port = ep.AttachElem as Port;
            Avalonia.Point pointCenter = ExtendClass.EmptyPoint;
            // A direct shape, or a port sitting on a Canvas, uses the attached element's own
            // center, and only the direct shape is marked for recompute.
            if (port == null || port.AttachElem is Canvas)
            {
                if (port == null)
                    reSetCompute = true;
                else
                    reSetCompute = false;
                pointCenter = sp1.GetCenterPoint();
                parentShape = sp1;
            }
            else
            {
                // A port on a shape uses that shape's center and is marked for recompute; with no
                // owner the center stays empty and the parent null.
                reSetCompute = true;
                if (port.AttachElem != null)
                {
                    pointCenter = (port.AttachElem as IShape).GetCenterPoint();
                    parentShape = port.AttachElem as IShape;
                }
            }
            return pointCenter;
        }

        /// <summary>
        /// 形成排布网格（0表示空格子，1表示障碍物）
        /// 将有效网格转换为step的倍数
        /// </summary>
        /// <returns></returns>
        private int[,] FormGrid(int step)
        {
            // Rows come from the height and columns from the width: 600×1000 pixels at step 10
            // give 60 rows and 100 columns, all 0 until marked.
            int[,] grid = new int[DisplayHeight / step, DisplayWidth / step];//行数，列数
            foreach (IShape sp in ShapeElements)
            {
                Avalonia.Rect rect = sp.GetSceneRectangle();
                // Convert.ToInt32 rounds to the nearest integer, with ties to even, and an edge
                // lying exactly on a multiple of step moves back one cell. At step 10, X from 40
                // to 120 marks columns 3 to 11, while X 47 rounds to column 5.
                int left = rect.X % step == 0 ? Convert.ToInt32(rect.X / step) - 1 : Convert.ToInt32(rect.X / step);
                int right = rect.Right % step == 0 ? Convert.ToInt32(rect.Right / step) - 1 : Convert.ToInt32(rect.Right / step);
                int top = rect.Top % step == 0 ? Convert.ToInt32(rect.Top / step) - 1 : Convert.ToInt32(rect.Top / step);
                int bottom = rect.Bottom % step == 0 ? Convert.ToInt32(rect.Bottom / step) - 1 : Convert.ToInt32(rect.Bottom / step);
                if (rect != ExtendClass.EmptyRect)
                {
                    // The bounds are clamped to the grid, so a shape partly off the page marks
                    // only its cells inside the page.
                    for (int i = Math.Max(top, 0); i <= Math.Min(bottom, grid.GetLength(0) - 1); i++)//行
                    {
                        // Rows and columns are kept inside the grid; -1 arises from a shape edge at 0.
                        if (i == -1)
                            i = 0;
                        for (int j = Math.Max(left, 0); j <= Math.Min(right, grid.GetLength(1) - 1); j++)//列
                        {
                            if (j == -1)
                                j = 0;
                            grid[i, j] = 1;
                        }
                    }
                }
            }
            return grid;
        }

        /// <summary>
        /// 处理起点和终点
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private void DoProcessStartAndEndPoint(List<Avalonia.Point> ps, Avalonia.Point start, Avalonia.Point end)
        {
            if (ps.Count < 2)
                return;
            // A vertical first segment keeps the start's X on the second point, and a horizontal
            // one keeps its Y. With start (115,53), the path (110,50),(110,200) becomes
            // (115,53),(115,200).
            if (ps[0].X == ps[1].X)
            {
                ps[0] = start;
                ps[1] = new Avalonia.Point(start.X, ps[1].Y);
            }
            else
            {
                ps[0] = start;
                ps[1] = new Avalonia.Point(ps[1].X, start.Y);
            }

            // The same is done for the end. With exactly two points, ps[Count - 2] is ps[0], so
            // this realigns the start point that was just set.
            if (ps[ps.Count - 1].X == ps[ps.Count - 2].X)
            {
                ps[ps.Count - 1] = end;
                ps[ps.Count - 2] = new Avalonia.Point(end.X, ps[ps.Count - 2].Y);
            }
            else
            {
                ps[ps.Count - 1] = end;
                ps[ps.Count - 2] = new Avalonia.Point(ps[ps.Count - 2].X, end.Y);
            }
        }

        /// <summary>
        /// 获取线端点的位置，向外偏移10个像素点
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        private Avalonia.Point GetEndPoint(IEndPoint ep, int distance = 10)
        {
            // The cross point on the shape border is moved outward by distance according to
            // BorderNo: 0 up, 1 right, 2 down, and any other value left.
            Avalonia.Point p = ep.GetCrossPoint(false, false);
            if (ep.BorderNo == 0)//上
                p = new Avalonia.Point(p.X, p.Y - distance);
            else if (ep.BorderNo == 1)//右
                p = new Avalonia.Point(p.X + distance, p.Y);
            else if (ep.BorderNo == 2)//下
                p = new Avalonia.Point(p.X, p.Y + distance);
            else//左
                p = new Avalonia.Point(p.X - distance, p.Y);
            return p;
        }//end
    }
}
