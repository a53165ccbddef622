/*
 * Routes a connector between two points as an axis-aligned polyline that keeps clear of a set of
 * rectangles, each enlarged by a margin. Route first walks from the source in the direction its
 * side faces, one grid step at a time, and returns that walk, tidied, when it lands exactly on the
 * target. Otherwise a breadth-first search over a 20-unit grid starts from where the walk stopped.
 * The cell chain it finds is turned back into real coordinates, reattached to the source and
 * target, stripped of duplicates and trimmed of corners. If the search finds nothing, a one-corner
 * route is tried and, failing that, the bare two-point line is returned; all helpers are static
 * and share only the Grid and eps constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// Which face of a module an endpoint sits on; Route turns it into the first walking direction,
    /// and None gives no direction at all.
    /// </summary>
    public enum SideType
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }

    public static class PathInferrer
    {
        // 网格尺寸（小点更精细），如果路由繁忙可调整
        private const int Grid = 20;
        /// <summary>
        /// Tolerance for treating coordinates as equal in the endpoint and corner helpers; the
        /// intersection tests use their own 1e-9 instead.
        /// </summary>
        private const double eps = 1e-6;

        /// <summary>
        /// Builds a new point list from srcPt to trgPt. srcSide steers both the initial walk and
        /// the L-shaped fallback, while trgSide is used only when the initial walk succeeds.
        /// maxNodes caps the number of visited cells, so a large open area can use up the budget
        /// before the target cell is reached, and control then drops to the fallbacks.
        /// </summary>
        public static List<WPoint> Route(List<WRect> modules, WPoint srcPt, WPoint trgPt, SideType srcSide, SideType trgSide = SideType.None)
        {
            // margin enlarges every module rectangle on all four sides before any intersection
            // test, so accepted segments keep that clearance; grid is the node spacing in world
            // units.
            int grid = Grid; int maxNodes = 20000; double margin = 6.0;

            var (si, sj) = ToGrid(srcPt, grid);
            // Target cell is trgPt rounded to the nearest node, e.g. (43, 58) becomes (2, 3); the
            // search ends on this node, not on trgPt itself.
            var (ti, tj) = ToGrid(trgPt, grid);
            var preferred = GetPreferredDir(srcSide);

            WPoint lastPoint;
            // A non-null result is a finished route ending on trgPt. Null means lastPoint holds
            // the point where the walk was blocked, ran out or projected onto the target's
            // coordinate, and that point seeds the search.
            var firstPath = FollowSideUntilBlock(srcPt, trgPt, preferred, grid, modules, margin, out lastPoint);
            if (firstPath != null)
            {
                // Drops points lying on straight runs before corners are added for any leg that is
                // still diagonal.
                RemoveRepeatPoint(firstPath);
                AddPointWhenStartOrEndIsNotVerOrHor(firstPath, srcSide, trgSide);
                return firstPath;
            }

            // The search starts at the walk's stopping point, so the stretch from srcPt to
            // lastPoint is never searched; FixEndpoints reconnects srcPt at the front afterwards.
            var start = ToGrid(lastPoint, grid);
            // Only the four axis moves are allowed, so consecutive cells in any chain found differ
            // by one in exactly one index.
            var dirs = new (int dx, int dy)[] { (1,0), (-1,0), (0,1), (0,-1) };
            var q = new Queue<(int i, int j)>();
            var visited = new HashSet<(int i, int j)>();
            var cameFrom = new Dictionary<(int i, int j), (int i, int j)>();

            q.Enqueue(start); visited.Add(start);
            bool goal = false; (int i, int j) goalNode = default;
            // Breadth-first order means the first chain reaching the target cell has the fewest
            // grid steps among those explored. Cells are marked visited when queued rather than
            // when dequeued, so each cell is queued once and cameFrom keeps its first parent.
            while (q.Count > 0 && visited.Count < maxNodes)
            {
                var cur = q.Dequeue();
                if (cur.i == ti && cur.j == tj) { goal = true; goalNode = cur; break; }
                foreach (var d in dirs)
                {
                    (int i, int j) nxt = (cur.i + d.dx, cur.j + d.dy);
                    if (visited.Contains(nxt)) continue;
                    // Moves are tested between node positions. A step is refused when either node
                    // lies in an enlarged module or when the segment between them crosses one.
                    var a = new WPoint(cur.i * grid, cur.j * grid);
                    var b = new WPoint(nxt.i * grid, nxt.j * grid);
                    if (SegmentIntersectsAnyModule(a, b, modules, margin)) continue;
                    visited.Add(nxt);
                    cameFrom[nxt] = cur;
                    q.Enqueue(nxt);
                }
            }

            // Nothing found within the budget: try a single-corner route, else return the straight
            // line between the endpoints without any obstacle check.
            if (!goal)
            {
                var alt = TrySimpleLPath(srcPt, trgPt, srcSide, modules, margin);
                if (alt != null) return alt;
                return new List<WPoint> { srcPt, trgPt };
            }

            // Order matters here. The conversion starts at lastPoint, FixEndpoints then prepends
            // srcPt and makes trgPt the last point, SimplifyPath removes duplicates these
            // insertions can create, and corner trimming runs on the deduplicated list.
            var gridPath = ReconstructPath(cameFrom, goalNode, start);
            var path = MakeRectilinearPath(gridPath, grid, lastPoint, trgPt);
            path = FixEndpoints(path, srcPt, trgPt, eps);
            var simple = SimplifyPath(path, eps);
            var rect = MinimizeRectilinearCorners(simple);
            return rect;
        }

        /// <summary>
        /// Rounds each axis to the nearest node index. Math.Round defaults to banker's rounding, so
        /// exact halves go to the even index: 30/20 = 1.5 gives 2, and 10/20 = 0.5 gives 0.
        /// </summary>
        private static (int i, int j) ToGrid(WPoint p, int grid)
        {
            return ((int)Math.Round(p.X / grid), (int)Math.Round(p.Y / grid));
        }

        /// <summary>
        /// Unit grid step pointing out of the given side, with Top mapped to negative Y. None gives
        /// (0,0), which makes the initial walk give up at once.
        /// </summary>
        private static (int dx, int dy) GetPreferredDir(SideType side)
        {
            switch (side)
            {
                case SideType.Left: return (-1, 0);
                case SideType.Right: return (1, 0);
                case SideType.Top: return (0, -1);
                case SideType.Bottom: return (0, 1);
                default: return (0, 0);
            }
        }

        /// <summary>
        /// Steps from start one grid spacing at a time along dir, recording each point, for at most
        /// 1000 steps. A non-null result always ends with target. Every other exit returns null,
        /// with lastPoint set to where routing should continue: the last clear point when blocked
        /// or out of steps, or the projection onto the target's coordinate when the next step would
        /// pass it.
        /// </summary>
        private static List<WPoint> FollowSideUntilBlock(WPoint start, WPoint target, (int dx, int dy) dir, int grid, List<WRect> modules, double margin, out WPoint lastPoint)
        {
            var points = new List<WPoint> { start };
            var current = start;
            int maxSteps = 1000; 
            int steps = 0;

            // A zero direction would never move, so it fails straight away and leaves start as the
            // continuation point.
            if (dir.dx == 0 && dir.dy == 0)
            {
                lastPoint = current;
                return null; 
            }

            while (steps < maxSteps)
            {
                var next = new WPoint(current.X + dir.dx * grid, current.Y + dir.dy * grid);

                if (Math.Abs(next.X - current.X) < 1e-9 && Math.Abs(next.Y - current.Y) < 1e-9)
                {
                    break; 
                }

                // Blocked: the walk stops before this step, so lastPoint stays on the clear side
                // of the obstacle.
                if (SegmentIntersectsAnyModule(current, next, modules, margin))
                {
                    break; 
                }

                // Overshoot is judged on the walked axis only. Directions from GetPreferredDir
                // have one non-zero component, so at most one of these flags is set.
                bool passedX = (dir.dx > 0 && next.X > target.X) || (dir.dx < 0 && next.X < target.X);
                bool passedY = (dir.dy > 0 && next.Y > target.Y) || (dir.dy < 0 && next.Y < target.Y);

                // Example: walking right from (0,0) toward (105,200), the step from (100,0) to
                // (120,0) passes X = 105. (105,0) becomes lastPoint, and the search begins at cell
                // (5,0).
                if (passedX || passedY)
                {
                    WPoint potentialLast;
                    if (passedX && !passedY)
                    {
                        potentialLast = new WPoint(target.X, current.Y);
                    }
                    else if (passedY && !passedX)
                    {
                        potentialLast = new WPoint(current.X, target.Y);
                    }
                    else // Both passed
                    {
                        potentialLast = new WPoint(target.X, target.Y);
                    }
                    // Check if potentialLast coincides with current
                    if (Math.Abs(potentialLast.X - current.X) < 1e-9 && Math.Abs(potentialLast.Y - current.Y) < 1e-9)
                    {
                        if (Math.Abs(current.X - target.X) < 1e-9 && Math.Abs(current.Y - target.Y) < 1e-9)
                        {
                            points.Add(target);
                            lastPoint = target;
                            return points;
                        }
                        else
                        {
                            lastPoint = current;
                            return null;
                        }
                    }
                    // The projected point is added to a list that is then discarded by returning
                    // null; only lastPoint carries it on to the search.
                    points.Add(potentialLast);
                    lastPoint = potentialLast;

                    return null;
                }

                double currentDist = Math.Sqrt(Math.Pow(current.X - target.X, 2) + Math.Pow(current.Y - target.Y, 2));
                double nextDist = Math.Sqrt(Math.Pow(next.X - target.X, 2) + Math.Pow(next.Y - target.Y, 2));

                if (nextDist > currentDist)
                {
                    // 检查是否在X或Y轴上对齐
                    bool isAlignedOnX = Math.Abs(current.X - target.X) < grid;
                    bool isAlignedOnY = Math.Abs(current.Y - target.Y) < grid;
                    
                    if (isAlignedOnX || isAlignedOnY)
                    {
                        if (isAlignedOnX)
                        {
                            // X轴对齐，修改最后一个点的X坐标
                            points[points.Count - 1].X = target.X;
                        }
                        else
                        {
                            // Y轴对齐，修改最后一个点的Y坐标
                            points[points.Count - 1].Y = target.Y;
                        }
                        points.Add(target);
                        lastPoint = target;
                        return points;
                    }
                    // 如果没有对齐，继续向前移动
                    points.Add(next);
                    current = next;
                    steps++;
                }
                else
                {
                    // The step approaches the target: record it and continue from there.
                    points.Add(next);
                    current = next;
                    steps++;
                }
            }

            // The step budget is used up, or a step made no progress, so the last point reached
            // becomes the continuation.
            lastPoint = current;
            return null; 
        }

        /// <summary>
        /// True when the segment touches any module's enlarged rectangle; an empty module list
        /// never blocks.
        /// </summary>
        private static bool SegmentIntersectsAnyModule(WPoint a, WPoint b, List<WRect> modules, double margin)
        {
            foreach (var m in modules) if (LineIntersectsModuleRect(a, b, m, margin)) return true;
            return false;
        }

        /// <summary>
        /// A segment counts as blocked when either endpoint lies inside or on the enlarged
        /// rectangle, or when it crosses or touches any of the four edges. A segment lying wholly
        /// inside crosses no edge, so only the endpoint test catches it. Example: a module at
        /// (100,100) sized 50 by 30 with margin 6 spans 94..156 in X and 94..136 in Y.
        /// </summary>
        private static bool LineIntersectsModuleRect(WPoint a, WPoint b, WRect m, double margin)
        {
            double left = m.X - margin, top = m.Y - margin;
            double right = m.X + m.Width + margin, bottom = m.Y + m.Height + margin;
            if (PointInRect(a, left, top, right, bottom) || PointInRect(b, left, top, right, bottom)) return true;
            var r1 = new WPoint(left, top); var r2 = new WPoint(right, top);
            var r3 = new WPoint(right, bottom); var r4 = new WPoint(left, bottom);
            return LinesIntersect(a, b, r1, r2) || LinesIntersect(a, b, r2, r3) || LinesIntersect(a, b, r3, r4) || LinesIntersect(a, b, r4, r1);
        }

        private static bool PointInRect(WPoint p, double left, double top, double right, double bottom)
        {
            return p.X >= left && p.X <= right && p.Y >= top && p.Y <= bottom;
        }

        /// <summary>
        /// Orientation test: a proper crossing needs each segment's endpoints strictly on opposite
        /// sides of the other segment. The four collinear checks that follow accept touching and
        /// overlapping cases within 1e-9.
        /// </summary>
        private static bool LinesIntersect(WPoint a1, WPoint a2, WPoint b1, WPoint b2)
        {
            double d1 = Direction(b1, b2, a1);
            double d2 = Direction(b1, b2, a2);
            double d3 = Direction(a1, a2, b1);
            double d4 = Direction(a1, a2, b2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            if (Math.Abs(d1) < 1e-9 && OnSegment(b1, b2, a1)) return true;
            if (Math.Abs(d2) < 1e-9 && OnSegment(b1, b2, a2)) return true;
            if (Math.Abs(d3) < 1e-9 && OnSegment(a1, a2, b1)) return true;
            if (Math.Abs(d4) < 1e-9 && OnSegment(a1, a2, b2)) return true;
            return false;
        }

        /// <summary>
        /// Cross product of (pk - pi) and (pj - pi). Its sign tells which side of line pi-pj the
        /// point pk lies on, and zero means the three points are collinear.
        /// </summary>
        private static double Direction(WPoint pi, WPoint pj, WPoint pk)
        {
            return (pk.X - pi.X) * (pj.Y - pi.Y) - (pj.X - pi.X) * (pk.Y - pi.Y);
        }

        /// <summary>
        /// Bounding-box test with 1e-9 slack. It shows pk lies on the segment only because
        /// LinesIntersect calls it after finding pk collinear.
        /// </summary>
        private static bool OnSegment(WPoint pi, WPoint pj, WPoint pk)
        {
            return Math.Min(pi.X, pj.X) <= pk.X + 1e-9 && pk.X <= Math.Max(pi.X, pj.X) + 1e-9 &&
                   Math.Min(pi.Y, pj.Y) <= pk.Y + 1e-9 && pk.Y <= Math.Max(pi.Y, pj.Y) + 1e-9;
        }

        /// <summary>
        /// Follows parent links from end back toward start, inserting at the front so the list runs
        /// from start to end. A missing link stops the walk early, and the list then does not begin
        /// at start; when end equals start the result is that single cell.
        /// </summary>
        private static List<(int i, int j)> ReconstructPath(Dictionary<(int i, int j), (int i, int j)> cameFrom, (int i, int j) end, (int i, int j) start)
        {
            var list = new List<(int i, int j)>();
            var cur = end;
            list.Add(cur);
            while (!cur.Equals(start))
            {
                if (!cameFrom.TryGetValue(cur, out var prev)) break;
                cur = prev;
                list.Insert(0, cur);
            }
            return list;
        }

        /// <summary>
        /// Turns the cell chain into world points, beginning at startPoint instead of the first
        /// cell and finishing at endPoint instead of the last cell. A horizontal step adds a point
        /// at the cell's X on the previous point's Y, and a vertical step does the same with the
        /// axes swapped. This keeps those legs axis-aligned even though startPoint is off the grid;
        /// the final step becomes a one- or two-leg join to endPoint.
        /// </summary>
        private static List<WPoint> MakeRectilinearPath(List<(int i, int j)> gridPath, int grid, WPoint startPoint, WPoint endPoint)
        {
            if (gridPath.Count == 0) return new List<WPoint>();

            // isHV means the chain turns at least once; the special handling of the final run
            // below applies only in that case.
            bool hasHorizontal = false, hasVertical = false;
            for (int i = 1; i < gridPath.Count; i++)
            {
                var prev = gridPath[i - 1];
                var curr = gridPath[i];
                if (prev.j == curr.j && prev.i != curr.i) hasHorizontal = true;
                if (prev.i == curr.i && prev.j != curr.j) hasVertical = true;
            }
            bool isHV = hasHorizontal && hasVertical;

            var (lastSegStart, lastSegIsHorizontal) = FindLastSegment(gridPath);

            var path = new List<WPoint>();
            path.Add(new WPoint(startPoint.X, startPoint.Y));

            for (int idx = 1; idx < gridPath.Count; idx++)
            {
                var prev = gridPath[idx - 1];
                var curr = gridPath[idx];
                bool isLastPoint = (idx == gridPath.Count - 1);
                bool isLastSegment = (idx >= lastSegStart);
                bool isFirstPointOfLastSegment = (idx == lastSegStart);

                bool isHorizontal = prev.j == curr.j && prev.i != curr.i;
                bool isVertical = prev.i == curr.i && prev.j != curr.j;
                bool isDiagonal = prev.i != curr.i && prev.j != curr.j;

                WPoint lastPathPoint = path[path.Count - 1];

                if (isDiagonal)
                {
                    AddDiagonalIntermediatePoint(path, curr, grid, lastPathPoint);
                }

                // The last cell is never emitted itself. AddEndPoint joins the previous point to
                // endPoint directly, adding a vertical-then-horizontal corner when they share
                // neither axis.
                if (isLastPoint)
                {
                    AddEndPoint(path, lastPathPoint, endPoint);
                }
                else if (isHorizontal)
                {
                    // A horizontal step that opens the final run while the run flag is false first
                    // drops vertically to endPoint.Y. Later horizontal points inherit that Y, so
                    // the rest of the run travels on the target's row.
                    if (isHV && isFirstPointOfLastSegment && !lastSegIsHorizontal)
                    {
                        path.Add(new WPoint(lastPathPoint.X, endPoint.Y));
                        lastPathPoint = path[path.Count - 1];
                    }

                    // This value is passed in the last parameter slot, so when true it fixes the
                    // new point's X to endPoint.X while Y stays on the previous point. When false,
                    // X comes from the cell, clamped toward endPoint.
                    bool useEndPointY = isHV && isLastSegment && lastSegIsHorizontal;
                    AddHorizontalPoint(path, curr, grid, lastPathPoint, endPoint, false, useEndPointY);
                }
                else if (isVertical)
                {
                    // Mirror case: a vertical step that opens the final run while the flag is true
                    // first moves horizontally to endPoint.X.
                    if (isHV && isFirstPointOfLastSegment && lastSegIsHorizontal)
                    {
                        path.Add(new WPoint(endPoint.X, lastPathPoint.Y));
                        lastPathPoint = path[path.Count - 1];
                    }

                    AddVerticalPoint(path, curr, grid, lastPathPoint, endPoint, false);
                }
                else
                {
                    // Reached after a diagonal corner, where it adds the cell node that completes
                    // the L, and when a cell repeats.
                    path.Add(new WPoint(curr.i * grid, curr.j * grid));
                }
            }

            return path;
        }

        /// <summary>
        /// Returns where the trailing run toward the last cell begins, plus a flag that is true
        /// when the final move keeps the same i index. The scan walks back while cells share either
        /// index with the last cell. For (0,0),(0,1),(0,2),(1,2),(2,2) it stops at (0,1) and
        /// returns start index 2 with the flag false.
        /// </summary>
        private static (int segStart, bool isHorizontal) FindLastSegment(List<(int i, int j)> gridPath)
        {
            // With fewer than two cells there is no move: an empty chain yields -1, and a single
            // cell yields 0.
            if (gridPath.Count < 2) return (gridPath.Count - 1, false);

            var endPoint = gridPath[gridPath.Count - 1];
            int lastNonEndIdx = gridPath.Count - 2;

            // Skips trailing repeats of the last cell so the flag reflects a real move; if every
            // cell equals it, the result is index 0 and false.
            while (lastNonEndIdx >= 0 && gridPath[lastNonEndIdx].i == endPoint.i && gridPath[lastNonEndIdx].j == endPoint.j)
            {
                lastNonEndIdx--;
            }

            if (lastNonEndIdx < 0)
            {
                return (0, false);
            }

            var lastPoint = gridPath[lastNonEndIdx];
            bool isHorizontal = (lastPoint.i == endPoint.i);

            int segStart = gridPath.Count - 1;
            for (int i = gridPath.Count - 2; i >= 0; i--)
            {
                var curr = gridPath[i];
                if (curr.i == endPoint.i || curr.j == endPoint.j)
                {
                    segStart = i;
                }
                else
                {
                    break;
                }
            }
            return (segStart, isHorizontal);
        }

        /// <summary>
        /// Adds the corner of an L toward the cell node, moving first along the axis with the
        /// larger gap. From (0,0) toward node (60,20), the X gap wins and (60,0) is added.
        /// </summary>
        private static void AddDiagonalIntermediatePoint(List<WPoint> path, (int i, int j) curr, int grid, WPoint lastPathPoint)
        {
            if (Math.Abs(lastPathPoint.X - curr.i * grid) > Math.Abs(lastPathPoint.Y - curr.j * grid))
            {
                path.Add(new WPoint(curr.i * grid, lastPathPoint.Y));
            }
            else
            {
                path.Add(new WPoint(lastPathPoint.X, curr.j * grid));
            }
        }

        /// <summary>
        /// From (20,40) to (43,40) the Y values match, so only (43,40) is added. From (20,40) to
        /// (43,55) the corner (20,55) comes first, giving a vertical leg and then a horizontal one.
        /// A point already at endPoint adds nothing.
        /// </summary>
        private static void AddEndPoint(List<WPoint> path, WPoint lastPathPoint, WPoint endPoint)
        {
            bool sameX = Math.Abs(lastPathPoint.X - endPoint.X) < eps;
            bool sameY = Math.Abs(lastPathPoint.Y - endPoint.Y) < eps;
            
            if (sameX && sameY)
            {
                // 同一点，跳过
            }
            else if (sameX || sameY)
            {
                path.Add(new WPoint(endPoint.X, endPoint.Y));
            }
            else
            {
                path.Add(new WPoint(lastPathPoint.X, endPoint.Y));
                path.Add(new WPoint(endPoint.X, endPoint.Y));
            }
        }

        /// <summary>
        /// Adds a point on the previous point's row, or on endPoint's row when useEndPointY is set,
        /// at the cell's X pulled back to endPoint.X if the cell lies past it. With useEndPointX, X
        /// is endPoint.X outright and no clamping happens.
        /// </summary>
        private static void AddHorizontalPoint(List<WPoint> path, (int i, int j) curr, int grid, WPoint lastPathPoint, WPoint endPoint, bool useEndPointY = false, bool useEndPointX = false)
        {
            double px = curr.i * grid;
            if (useEndPointX)
            {
                px = endPoint.X;
            }
            else
            {
                px = ClampCoordinateToTarget(px, lastPathPoint.X, endPoint.X);
            }

            double py = useEndPointY ? endPoint.Y : lastPathPoint.Y;
            path.Add(new WPoint(px, py));
        }

        /// <summary>
        /// Vertical counterpart: Y comes from the cell, clamped toward endPoint.Y, and X from the
        /// previous point unless useEndPointX is set.
        /// </summary>
        private static void AddVerticalPoint(List<WPoint> path, (int i, int j) curr, int grid, WPoint lastPathPoint, WPoint endPoint, bool useEndPointX = false)
        {
            double py = curr.j * grid;
            py = ClampCoordinateToTarget(py, lastPathPoint.Y, endPoint.Y);

            double px = useEndPointX ? endPoint.X : lastPathPoint.X;
            path.Add(new WPoint(px, py));
        }

        /// <summary>
        /// Stops a grid coordinate from passing the target while moving toward it: from 0 toward
        /// 43, a node at 60 returns 43 and a node at 40 is kept. Nothing is clamped when current
        /// already equals the target, or when the grid value lies on the far side of current from
        /// the target.
        /// </summary>
        private static double ClampCoordinateToTarget(double gridCoord, double currentCoord, double targetCoord)
        {
            if (currentCoord < targetCoord && gridCoord > targetCoord)
            {
                return targetCoord;
            }
            else if (currentCoord > targetCoord && gridCoord < targetCoord)
            {
                return targetCoord;
            }
            return gridCoord;
        }

        /// <summary>
        /// Makes the list start at source and end at target without diagonal legs. If the first
        /// point differs from source on both axes, source and the corner (source.X, first.Y) go in
        /// front, so the route leaves source vertically. If it differs on one axis only, source is
        /// simply prepended; within eps, the first point is replaced by source exactly. The end
        /// gets the same treatment with the corner (target.X, last.Y), but only when the list has
        /// at least two points.
        /// </summary>
        private static List<WPoint> FixEndpoints(List<WPoint> path, WPoint source, WPoint target, double eps)
        {
            if (path.Count >= 1)
            {
                var first = path[0];
                if (Math.Abs(first.X - source.X) > eps || Math.Abs(first.Y - source.Y) > eps)
                {
                    if (Math.Abs(first.X - source.X) > eps && Math.Abs(first.Y - source.Y) > eps)
                    {
                        path.Insert(0, new WPoint(source.X, first.Y));
                        path.Insert(0, source);
                    }
                    else if (Math.Abs(first.X - source.X) > eps)
                    {
                        path.Insert(0, source);
                    }
                    else
                    {
                        path.Insert(0, source);
                    }
                }
                else
                {
                    path[0] = source;
                }
            }

            if (path.Count >= 2)
            {
                var last = path[path.Count - 1];
                if (Math.Abs(last.X - target.X) > eps || Math.Abs(last.Y - target.Y) > eps)
                {
                    if (Math.Abs(last.X - target.X) > eps && Math.Abs(last.Y - target.Y) > eps)
                    {
                        path.Add(new WPoint(target.X, last.Y));
                        path.Add(target);
                    }
                    else if (Math.Abs(last.X - target.X) > eps)
                    {
                        path.Add(target);
                    }
                    else
                    {
                        path.Add(target);
                    }
                }
                else
                {
                    path[path.Count - 1] = target;
                }
            }

            return path;
        }

        /// <summary>
        /// Copies the list, skipping any point within eps on both axes of the last kept point, so a
        /// chain of near-duplicates collapses to its first point. A null list becomes an empty one.
        /// </summary>
        private static List<WPoint> SimplifyPath(List<WPoint> path, double eps)
        {
            if (path == null || path.Count <= 1) return path ?? new List<WPoint>();
            var simple = new List<WPoint> { path[0] };
            for (int i = 1; i < path.Count; i++)
            {
                var a = simple.Last();
                var b = path[i];
                if (Math.Abs(a.X - b.X) > eps || Math.Abs(a.Y - b.Y) > eps) simple.Add(b);
            }
            return simple;
        }

        /// <summary>
        /// One-corner fallback: a Left or Right source runs horizontally to p2.X first, and any
        /// other side, None included, runs vertically first. The route is rejected if either leg
        /// touches an enlarged module; the other corner order is not tried.
        /// </summary>
        private static List<WPoint> TrySimpleLPath(WPoint p1, WPoint p2, SideType sourceSide, List<WRect> modules, double margin)
        {
            List<WPoint> route;
            if (sourceSide == SideType.Left || sourceSide == SideType.Right)
            {
                route = new List<WPoint> { p1, new WPoint(p2.X, p1.Y), p2 };
            }
            else
            {
                route = new List<WPoint> { p1, new WPoint(p1.X, p2.Y), p2 };
            }

            for (int i = 0; i < route.Count - 1; i++)
                if (SegmentIntersectsAnyModule(route[i], route[i + 1], modules, margin)) return null;
            return route;
        }

        /// <summary>
        /// Keeps the first and last points and, between them, appends the point where the step
        /// direction, taken as the signs of dx and dy, stops matching the last recorded direction.
        /// The recorded direction changes only when a point is actually appended, and a point
        /// already in the output by Contains is not added again. A null list or one with two or
        /// fewer points comes back unchanged.
        /// </summary>
        private static List<WPoint> MinimizeRectilinearCorners(List<WPoint> path)
        {
            if (path == null || path.Count <= 2) return path;

            var simplified = new List<WPoint> { path[0] };
            var lastPoint = path[0];
            int lastXSign = 0;
            int lastYSign = 0;

            for (int i = 1; i < path.Count; i++)
            {
                var currentPoint = path[i];

                int xSign = Math.Sign(currentPoint.X - lastPoint.X);
                int ySign = Math.Sign(currentPoint.Y - lastPoint.Y);

                if (xSign != lastXSign || ySign != lastYSign)
                {
                    if (!simplified.Contains(lastPoint))
                    {
                        simplified.Add(lastPoint);
                        lastXSign = xSign;
                        lastYSign = ySign;
                    }
                }

                lastPoint = currentPoint;
            }

            simplified.Add(path.Last());

            return simplified;
        }
        /// <summary>
        /// Removes, in place, each middle point whose X exactly equals both neighbours' X or whose
        /// Y equals both neighbours' Y, so straight runs keep only their ends and exact repeats
        /// drop out. Stepping i back after a removal re-checks the new triple. For example,
        /// (0,0),(10,0),(20,0),(20,5) loses (10,0) and keeps (20,0) as the corner.
        /// </summary>
        private static void RemoveRepeatPoint(List<WPoint> list)
        {
            for (int i = 1; i < list.Count - 1; i++)
            {
                var p0 = list[i - 1];
                var p1 = list[i];
                var p2 = list[i + 1];

                if ((p1.X == p0.X && p1.X == p2.X) || (p1.Y == p0.Y && p1.Y == p2.Y))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Uses the two-point corner insertion for a bare line and the end-adjusting version for
        /// longer routes.
        /// </summary>
        private static void RevisePath(List<WPoint> path, SideType srcSide, SideType trgSide)
        {
            if (path.Count == 2)
            {
                RevisePathWhenTwoPoints(path, srcSide, trgSide);
            }
            else
            {
                ReviseStartAndEndPoint(path, srcSide, trgSide);
            }
        }

        /// <summary>
        /// When the two points share neither axis, inserts a corner. For a Left or Right source
        /// that corner is (path[0].X, path[1].Y), a vertical first leg; for other sides it is
        /// (path[1].X, path[0].Y), a horizontal first leg.
        /// </summary>
        private static void RevisePathWhenTwoPoints(List<WPoint> path, SideType srcSide, SideType trgSide)
        {
            if (path[0].X != path[1].X && path[0].Y != path[1].Y)
            {
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    path.Insert(1, new WPoint(path[0].X, path[1].Y));
                }
                else
                {
                    path.Insert(1, new WPoint(path[1].X, path[0].Y));
                }
            }
        }

        /// <summary>
        /// Moves existing points rather than adding new ones. For a Left or Right source, path[1]
        /// takes path[0].Y and path[2] takes path[1].X, making the first leg horizontal and the
        /// second vertical; other sides do the transpose. The same is then done backward from the
        /// last point using trgSide, and the end is left alone when trgSide is None.
        /// </summary>
        private static void ReviseStartAndEndPoint(List<WPoint> path, SideType srcSide, SideType trgSide)
        {
            if (path == null || path.Count < 3) return;

            //Fix srcSide
            var p0 = path[0];
            var p1 = path[1];
            var p2 = path[2];

            if (srcSide == SideType.Left || srcSide == SideType.Right)
            {
                if (p0.Y != p1.Y)
                {
                    p1.Y = p0.Y;
                }
                if (p1.X != p2.X)
                {
                    p2.X = p1.X;
                }
            }
            else
            {
                if (p0.X != p1.X)
                {
                    p1.X = p0.X;
                }
                if (p1.Y != p2.Y)
                {
                    p2.Y = p1.Y;
                }
            }

            if (trgSide == SideType.None) return;
            if (path.Count < 3) return;

            //Fix trgSide
            var pn = path[path.Count - 1];
            var pn_1 = path[path.Count - 2];
            var pn_2 = path[path.Count - 3];

            if (trgSide == SideType.Left || trgSide == SideType.Right)
            {
                if (pn.Y != pn_1.Y)
                {
                    pn_1.Y = pn.Y;
                }
                if (pn_1.X != pn_2.X)
                {
                    pn_2.X = pn_1.X;
                }
            }
            else
            {
                if (pn.X != pn_1.X)
                {
                    pn_1.X = pn.X;
                }
                if (pn_1.Y != pn_2.Y)
                {
                    pn_2.Y = pn_1.Y;
                }
            }
        }

        /// <summary>
        /// Adds corners to a route from the initial walk. A two-point line becomes a Z with two
        /// corners, and longer lists get a corner at whichever end has a diagonal leg; lists with
        /// fewer than two points are left alone.
        /// </summary>
        private static void AddPointWhenStartOrEndIsNotVerOrHor(List<WPoint> points, SideType srcSide, SideType trgSide)
        {
            if (points.Count < 2) return;

            if (points.Count == 2)
            {
                AddPointWhenHaveTwoPoints(points, srcSide);
            }
            else
            {
                AddStartOrEndPoint(points, srcSide, trgSide);
            }
        }

        /// <summary>
        /// A diagonal pair becomes a Z through the midpoint: src (0,0) and trg (100,40) with a
        /// Right source give (0,0),(50,0),(50,40),(100,40). Other sources split at the middle Y
        /// instead, and an axis-aligned pair is left as is.
        /// </summary>
        private static void AddPointWhenHaveTwoPoints(List<WPoint> points, SideType srcSide)
        {
            var src = points[0];
            var trg = points[1];

            if (Math.Abs(src.X - trg.X) > eps && Math.Abs(src.Y - trg.Y) > eps)
            {
                double midX = (src.X + trg.X) / 2;
                double midY = (src.Y + trg.Y) / 2;
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    points.Insert(1, new WPoint(midX, src.Y));
                    points.Insert(2, new WPoint(midX, trg.Y));
                }
                else
                {
                    points.Insert(1, new WPoint(src.X, midY));
                    points.Insert(2, new WPoint(trg.X, midY));
                }
            }

        }

        /// <summary>
        /// Handles the start first, then the end. The end uses trgSide, falling back to srcSide
        /// when the target side is None, and AddEndPoint reads the last two points after any
        /// insertion at the start.
        /// </summary>
        private static void AddStartOrEndPoint(List<WPoint> points, SideType srcSide, SideType trgSide)
        {
            AddStartPoint(points, srcSide);
            var side = trgSide == SideType.None ? srcSide : trgSide;
            AddEndPoint(points, side);
        }

        /// <summary>
        /// When the first leg is diagonal, inserts (src.X, trg.Y) after the source whatever srcSide
        /// is. The route then leaves vertically and runs horizontally into the second point.
        /// </summary>
        private static void AddStartPoint(List<WPoint> points, SideType srcSide)
        {
            var src = points[0];
            var trg = points[1];

            if (Math.Abs(src.X - trg.X) > eps && Math.Abs(src.Y - trg.Y) > eps)
            {
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    points.Insert(1, new WPoint(src.X, trg.Y));
                }
                else
                {
                    points.Insert(1, new WPoint(src.X, trg.Y));
                }
            }
        }

        /// <summary>
        /// When the last leg is diagonal, builds a corner from the target and the second-to-last
        /// point: (target.X, trg.Y) for a Left or Right side and (trg.X, target.Y) otherwise. It
        /// inserts that corner at index Count - 2, ahead of the second-to-last point.
        /// </summary>
        private static void AddEndPoint(List<WPoint> points, SideType trgSide)
        {
            var trg = points[points.Count - 2];
            var target = points[points.Count - 1];

            if (Math.Abs(trg.X - target.X) > eps && Math.Abs(trg.Y - target.Y) > eps)
            {
                if (trgSide == SideType.Left || trgSide == SideType.Right)
                {
                    points.Insert(points.Count - 2, new WPoint(target.X, trg.Y));
                }
                else
                {
                    points.Insert(points.Count - 2, new WPoint(trg.X, target.Y));
                }
            }
        }
    }
}
