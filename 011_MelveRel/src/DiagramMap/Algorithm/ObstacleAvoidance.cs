/*
 * Builds an orthogonal polyline from a source point to a target point that steers around
 * rectangular modules, each inflated by a margin. Route first walks straight out of the source
 * side in grid-sized steps. If that walk reaches the target, it returns after light cleanup.
 * Otherwise a breadth-first search runs over a 20-unit grid, starting where the walk was blocked.
 * An L-shaped path or a straight line serves as the fallback. Found grid paths are turned into
 * coordinates, re-anchored on the exact endpoints, thinned, and then bent so that the first and
 * last legs follow the source and target sides.
 */
using MelveRel.Algorithm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Algorithm
{
    public class ObstacleAvoidance
    {
        // 网格大小（建议与 ModuleSize 匹配）
        const int Grid = 20;
        /// <summary>
        /// Tolerance for the endpoint, duplicate and diagonal checks below, separate from the 1e-9
        /// used inside the geometry tests.
        /// </summary>
        const double eps = 1e-6;
        /// <summary>
        /// Returns the polyline as a list of points. The source and target are always its first and
        /// last points, except when the search finds a grid path and later steps move or drop them.
        /// trgSide defaults to None, and the end-leg adjustments then skip the target or reuse
        /// srcSide.
        /// </summary>
        public static List<WPoint> Route(
      List<WARModule> modules,
      WPoint srcPt,
      WPoint trgPt,
      SideType srcSide,
      SideType trgSide = SideType.None)
        {
            // margin widens every module rectangle on all four sides, so a segment passing within
            // 6 units of a module counts as blocked.
            int grid = Grid;
            // Caps the number of visited cells, not queue pops, so the search stops once 20000
            // cells have been discovered.
            int maxSteps = 20000;
            double margin = 6;

            // 1. 转换为网格坐标
            var start = ToGrid(srcPt, grid);
            // The goal cell is the target rounded to the nearest grid node; the search ends when
            // this cell is dequeued.
            var goal = ToGrid(trgPt, grid);

            // 2. 获取源节点的首选方向
            var preferredDir = GetPreferredDir(srcSide);

            // 3. 沿首选方向前进，直到被遮挡
            var followedPath = FollowSideUntilBlock(srcPt, trgPt, preferredDir, grid, modules, margin, out var continuePoint);
            // A non-null result means the straight walk ended at the exact target. A null result
            // covers a blocked walk, a side of None, and the step limit, and in each case
            // continuePoint holds the last clear point.
            if (followedPath != null)
            {
                // 沿首选方向直接到达目标
                RemoveRepeatPoint(followedPath);
                AddPointWhenStartOrEndIsNotVerOrHor(followedPath, srcSide, trgSide);
                return followedPath;
            }
            // 4. 遮挡后的继续点（未必是网格点）
            var continueGrid = ToGrid(continuePoint, grid);

            // 5. 继续 BFS 寻路（或直接返回一个简单的三段路径）
            // 为简化，这里先用 BFS 绕过障碍
            // 如果 BFS 失败，就尝试一个简单的 L 形路径（考虑到墙体的存在）
            var dirs = new (int dx, int dy)[] { (1, 0), (-1, 0), (0, 1), (0, -1) };
            // With a side of None, the walk leaves continuePoint at srcPt, so the search then
            // starts at the source's own grid cell.
            var q = new Queue<(int, int)>();
            var visited = new HashSet<(int, int)>();
            var cameFrom = new Dictionary<(int, int), (int, int)>();


            q.Enqueue(continueGrid);
            visited.Add(continueGrid);
            bool found = false;
            (int, int) finalNode = (0, 0);

            // Plain BFS on 4-neighbours, so the first time the goal is dequeued gives a path with
            // the fewest grid steps.
            while (q.Count > 0 && visited.Count < maxSteps)
            {
                var cur = q.Dequeue();
                // The goal is tested on dequeue rather than on enqueue, so edges into the goal
                // cell are still collision-checked like any other.
                if (cur.Item1 == goal.Item1 && cur.Item2 == goal.Item2)
                {
                    found = true;
                    finalNode = cur;
                    break;
                }

                foreach (var d in dirs)
                {
                    var nb = (cur.Item1 + d.dx, cur.Item2 + d.dy);
                    // A cell is marked visited when it is enqueued, so each cell gets exactly one
                    // predecessor in cameFrom.
                    if (visited.Contains(nb)) continue;

                    var ptA = new WPoint(cur.Item1 * grid, cur.Item2 * grid);
                    var ptB = new WPoint(nb.Item1 * grid, nb.Item2 * grid);
                    // The edge between two neighbouring cells is tested as a real segment in world
                    // coordinates, so a cell is only reachable if the move into it clears every
                    // inflated module.
                    if (SegmentIntersectsAnyModule(ptA, ptB, modules, margin))
                        continue;

                    visited.Add(nb);
                    cameFrom[nb] = cur;
                    q.Enqueue(nb);
                }
            }

            // 6. 如果 BFS 没找到路径，尝试直接的 L 形路径（考虑连接墙体）
            if (!found)
            {
                // TrySimpleLPath returns null when any leg collides; the two-point straight line
                // after it is returned without any collision check.
                List<WPoint> simplePath = TrySimpleLPath(srcPt, trgPt, srcSide, modules, margin);
                if (simplePath != null)
                    return simplePath;
                // 兜底：一条直线连接
                return new List<WPoint> { srcPt, trgPt };
            }

            // 7. 回溯路径并转换为实际坐标
            var gridPath = ReconstructPath(cameFrom, finalNode, continueGrid);
            // Every BFS step changes only one axis, so this yields one point per visited cell, and
            // the collinear runs are removed by the steps that follow.
            var actualPath = MakeRectilinearPath(gridPath, grid);

            // 8. 强制包含原始起点和终点
            actualPath = FixEndpoints(actualPath, srcPt, trgPt, eps);

            // 9. 简化路径（合并共线点、直角化）
            var simplified = SimplifyPath(actualPath, eps);
            // Corner minimisation keeps points where the step direction changes. RemoveRepeatPoint
            // then drops any remaining middle point that shares X or Y with both of its
            // neighbours.
            var cornerMinimizedPath = MinimizeRectilinearCorners(simplified);
            RemoveRepeatPoint(cornerMinimizedPath);
            // RevisePath edits the point objects in the list in place, snapping the coordinates
            // next to each end so the end legs match the given sides.
            RevisePath(cornerMinimizedPath, srcSide, trgSide);
            // Any end segment that is still diagonal gets an elbow point here. A two-point path
            // gets a Z-shaped detour through the horizontal or vertical midpoint instead.
            AddPointWhenStartOrEndIsNotVerOrHor(cornerMinimizedPath, srcSide, trgSide);
            return cornerMinimizedPath;
        }

        // ------------------ 辅助方法 ------------------

        // 将坐标转为网格索引
        static (int gx, int gy) ToGrid(WPoint p, int grid)
        {
            // Math.Round uses banker's rounding. With grid 20, (47, 13) maps to (2, 1) since 2.35
            // rounds to 2 and 0.65 to 1, while x = 50 gives 2.5 and rounds to 2, not 3.
            int gx = (int)Math.Round(p.X / grid);
            int gy = (int)Math.Round(p.Y / grid);
            return (gx, gy);
        }

        // 根据源连接点推断首选方向（左/右/上/下）
        static (int dx, int dy) GetPreferredDir(SideType side)
        {
            // Screen-style axes are assumed: Top moves toward smaller Y and Bottom toward larger
            // Y. Any other side gives (0, 0), which disables the straight walk.
            switch (side)
            {
                case SideType.Left: return (-1, 0);
                case SideType.Right: return (1, 0);
                case SideType.Top: return (0, -1);
                case SideType.Bottom: return (0, 1);
                default: return (0, 0);
            }
        }

        // 沿指定方向走，直到被遮挡，返回遮挡点（未到达目标）或完整路径（若无遮挡）
        static List<WPoint> FollowSideUntilBlock(
            WPoint start,
            WPoint target,
            (int dx, int dy) dir,
            int grid,
            List<WARModule> modules,
            double margin,
            out WPoint lastPoint)
        {
            // The path starts with the caller's own start object, so the snap below writes into
            // that object when the target is reached on the first step.
            var path = new List<WPoint> { start };
            var cur = start;
            const int maxSteps = 1000;
            int steps = 0;

            // A zero direction cannot advance, so the walk is skipped and the search starts at the
            // start point.
            if (dir.dx == 0 && dir.dy == 0)
            {
                lastPoint = cur;
                return null;
            }

            // The walk is bounded at 1000 grid steps, which is 20000 units at grid 20; hitting the
            // limit returns null with the last reached point.
            while (steps < maxSteps)
            {
                var next = new WPoint(cur.X + dir.dx * grid, cur.Y + dir.dy * grid);
                // 检查下一个网格点是否与自身相同（不可能，但防止无限循环）
                if (Math.Abs(next.X - cur.X) < 1e-9 && Math.Abs(next.Y - cur.Y) < 1e-9)
                    break;

                // 检查线段 cur->next 是否与任何模块相交
                if (SegmentIntersectsAnyModule(cur, next, modules, margin))
                {
                    // 被遮挡，返回遮挡点（即 cur）
                    lastPoint = cur;
                    return null; // 返回 null 表示未直接到达目标
                }

                // 检查是否越过目标点（简单判断：距离增加且未相交）
                double distCur = Math.Sqrt(Math.Pow(cur.X - target.X, 2) + Math.Pow(cur.Y - target.Y, 2));
                // The walk keeps going while the next point is no farther from the target, and
                // only tests for arrival once it has passed its closest approach.
                double distNext = Math.Sqrt(Math.Pow(next.X - target.X, 2) + Math.Pow(next.Y - target.Y, 2));
                if (distNext > distCur)
                {
                    // Arrival means the current point lies within one grid cell of the target on X
                    // or on Y. For example, start (0,0) going right with target (95,8): the walk
                    // passes 20 to 100, and at 100 the next point 120 is farther away. Since
                    // |100-95| = 5 < 20, the last point becomes (95,0), then (95,8) is appended.
                    bool isSame = Math.Abs(cur.X - target.X) < grid || Math.Abs(cur.Y - target.Y) < grid;
                    if (isSame)
                    {
                        // 对齐到目标的坐标
                        if (Math.Abs(cur.X - target.X) < grid)
                        {
                            // When both axes are within a grid cell, X is the one snapped, which
                            // gives a vertical final leg into the target.
                            path[path.Count - 1].X = target.X;
                        }
                        else
                        {
                            path[path.Count - 1].Y = target.Y;
                        }
                        path.Add(target);
                        lastPoint = target;
                        return path;
                    }

                    // Having overshot without being close on either axis, the walk still continues
                    // in the same direction until it is blocked or hits the step limit.
                    path.Add(next);
                    cur = next;
                    steps++;
                }
                else
                {
                    path.Add(next);
                    cur = next;
                    steps++;
                }
            }

            // Reached only when the step limit runs out without a collision or an arrival.
            lastPoint = cur;
            return null; // 走不动，但未撞墙（理论上不会）
        }

        // 判断线段是否与任何模块矩形相交（有间距）
        static bool SegmentIntersectsAnyModule(WPoint a, WPoint b, List<WARModule> modules, double margin)
        {
            // The result is true as soon as one module blocks the segment; an empty module list
            // never blocks.
            foreach (var m in modules)
                if (LineIntersectsModuleRect(a, b, m, margin))
                    return true;
            return false;
        }

        /// <summary>
        /// A segment counts as blocked if either endpoint lies inside the inflated rectangle or the
        /// segment touches any of its four edges. Contact on a boundary counts as a hit, so a route
        /// may not run exactly along an edge of the inflated rectangle.
        /// </summary>
        static bool LineIntersectsModuleRect(WPoint a, WPoint b, WARModule m, double margin)
        {
            // Example: a module at (100,50) sized 40x20 with margin 6 gives the rectangle left 94,
            // top 44, right 146, bottom 76.
            double left = m.X - margin;
            double top = m.Y - margin;
            double right = m.X + m.Width + margin;
            double bottom = m.Y + m.Height + margin;

            // This endpoint test catches segments lying wholly inside the rectangle, which cross
            // none of its edges.
            if (PointInRect(a, left, top, right, bottom) || PointInRect(b, left, top, right, bottom))
                return true;

            var tl = new WPoint(left, top);
            var tr = new WPoint(right, top);
            var br = new WPoint(right, bottom);
            var bl = new WPoint(left, bottom);

            return LinesIntersect(a, b, tl, tr) || LinesIntersect(a, b, tr, br) ||
                   LinesIntersect(a, b, br, bl) || LinesIntersect(a, b, bl, tl);
        }

        /// <summary>
        /// The bounds are inclusive, so a point exactly on the border is inside.
        /// </summary>
        static bool PointInRect(WPoint p, double left, double top, double right, double bottom)
        {
            return p.X >= left && p.X <= right && p.Y >= top && p.Y <= bottom;
        }

        // 线段相交检测（考虑端点）
        static bool LinesIntersect(WPoint a1, WPoint a2, WPoint b1, WPoint b2)
        {
            // Each value is the sign of a cross product and tells on which side of one segment's
            // line an endpoint of the other falls.
            double d1 = Direction(b1, b2, a1);
            double d2 = Direction(b1, b2, a2);
            double d3 = Direction(a1, a2, b1);
            double d4 = Direction(a1, a2, b2);

            const double eps = 1e-9;

            // A proper crossing has strictly opposite signs for both pairs, meaning each segment
            // straddles the other's line.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) &&
                ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;

            // The collinear or touching cases report a hit when an endpoint lies on the other
            // segment within tolerance, so shared endpoints and overlaps count.
            if (Math.Abs(d1) < eps && OnSegment(b1, b2, a1)) return true;
            if (Math.Abs(d2) < eps && OnSegment(b1, b2, a2)) return true;
            if (Math.Abs(d3) < eps && OnSegment(a1, a2, b1)) return true;
            if (Math.Abs(d4) < eps && OnSegment(a1, a2, b2)) return true;

            return false;
        }

        static double Direction(WPoint pi, WPoint pj, WPoint pk)
        {
            // The 2D cross product of (pk - pi) and (pj - pi). Zero means the three points are
            // collinear; the sign gives the orientation.
            return (pk.X - pi.X) * (pj.Y - pi.Y) - (pj.X - pi.X) * (pk.Y - pi.Y);
        }

        /// <summary>
        /// A bounding-box test only; callers first check collinearity via Direction, which makes it
        /// a true on-segment test.
        /// </summary>
        static bool OnSegment(WPoint pi, WPoint pj, WPoint pk)
        {
            return Math.Min(pi.X, pj.X) <= pk.X + 1e-9 && pk.X <= Math.Max(pi.X, pj.X) + 1e-9 &&
                   Math.Min(pi.Y, pj.Y) <= pk.Y + 1e-9 && pk.Y <= Math.Max(pi.Y, pj.Y) + 1e-9;
        }

        // 重建路径（网格）
        static List<(int, int)> ReconstructPath(
            Dictionary<(int, int), (int, int)> cameFrom,
            (int, int) end,
            (int, int) start)
        {
            // Walks the predecessors back from end and inserts each one at the front, so the
            // result runs start to end.
            var path = new List<(int, int)>();
            var cur = end;
            path.Add(cur);

            while (!cur.Equals(start))
            {
                // The walk stops early if a node has no predecessor, which returns the partial
                // path rather than throwing.
                if (!cameFrom.TryGetValue(cur, out var prev))
                    break;
                cur = prev;
                path.Insert(0, cur);
            }
            return path;
        }

        // 将网格路径转换为实际坐标，并拆分为“拐弯点”形式（垂直/水平移动段）
        static List<WPoint> MakeRectilinearPath(List<(int, int)> gridPath, int grid)
        {
            // Grid indices are scaled by grid to get world coordinates; an empty input gives an
            // empty list.
            if (gridPath.Count == 0) return new List<WPoint>();

            var result = new List<WPoint>();
            result.Add(new WPoint(gridPath[0].Item1 * grid, gridPath[0].Item2 * grid));

            // If two consecutive cells differ on both axes, a corner at (cur.X, prev.Y) is
            // inserted, so the move goes horizontal first and then vertical.
            for (int i = 1; i < gridPath.Count; i++)
            {
                var prev = gridPath[i - 1];
                var cur = gridPath[i];

                // 如果 prev 和 cur 不在同一行或列，中间必须有一个拐点
                if (prev.Item1 != cur.Item1 && prev.Item2 != cur.Item2)
                {
                    // 取中间点（直角转折）
                    result.Add(new WPoint(cur.Item1 * grid, prev.Item2 * grid));
                }
                result.Add(new WPoint(cur.Item1 * grid, cur.Item2 * grid));
            }
            return result;
        }

        // 修正路径的起点和终点为原始坐标（如果原始坐标不在网格点上）
        static List<WPoint> FixEndpoints(List<WPoint> path, WPoint source, WPoint target, double eps)
        {
            // The grid path is anchored on the exact source and target points, which may not lie
            // on grid nodes.
            if (path.Count >= 1)
            {
                var first = path[0];
                // An elbow is added only when both coordinates differ. Example: source (47,13) and
                // first node (40,20) give (47,13), (47,20), (40,20). If only one axis differs, the
                // first point is just replaced by the source, and that can leave a diagonal first
                // segment for the later elbow steps to bend.
                if (Math.Abs(first.X - source.X) > eps && Math.Abs(first.Y - source.Y) > eps)
                {
                    // 插入原始源点（可能需要添加额外拐点）
                    path.Insert(0, new WPoint(source.X, first.Y)); // 水平直接相连
                    path.Insert(0, source);
                }
                else
                {
                    path[0] = source;
                }
            }
            // The target is handled only when at least two points exist. The elbow is (target.X,
            // last.Y), giving a horizontal move and then a vertical one into the target.
            if (path.Count >= 2)
            {
                var last = path[path.Count - 1];
                if (Math.Abs(last.X - target.X) > eps && Math.Abs(last.Y - target.Y) > eps)
                {
                    path.Add(new WPoint(target.X, last.Y));
                    path.Add(target);
                }
                else
                {
                    path[path.Count - 1] = target;
                }
            }
            return path;
        }

        // 简化路径：合并共线点，移除短的重复段
        static List<WPoint> SimplifyPath(List<WPoint> path, double eps)
        {
            // A null input becomes an empty list, and a single point is returned as is.
            if (path == null || path.Count <= 1) return path ?? new List<WPoint>();

            var simplified = new List<WPoint> { path[0] };
            for (int i = 1; i < path.Count; i++)
            {
                var cur = path[i];
                var last = simplified.Last();
                // Only consecutive points that coincide within eps are dropped; collinear points
                // are kept here and removed by later steps.
                if (Math.Abs(last.X - cur.X) > eps || Math.Abs(last.Y - cur.Y) > eps)
                    simplified.Add(cur);
            }
            return simplified;
        }

        // 尝试一个简单的 L 形路径（与墙体碰撞则放弃）
        static List<WPoint> TrySimpleLPath(WPoint p1, WPoint p2, SideType sourceSide, List<WARModule> modules, double margin)
        {
            // The path always has three points; when p1 and p2 share an axis, the corner coincides
            // with one end.
            List<WPoint> path;
            // 根据源端口的方向决定先横后竖还是先竖后横
            // 若端口是左右，则先横后竖；若端口是上下，则先竖后横
            if (sourceSide == SideType.Left || sourceSide == SideType.Right)
            {
                // A left or right source goes horizontal first, so the corner is (p2.X, p1.Y);
                // other sides use (p1.X, p2.Y) and go vertical first.
                path = new List<WPoint> { p1, new WPoint(p2.X, p1.Y), p2 };
            }
            else
            {
                path = new List<WPoint> { p1, new WPoint(p1.X, p2.Y), p2 };
            }

            // 检查是否碰撞（如果碰撞，则放弃）
            for (int i = 0; i < path.Count - 1; i++)
            {
                // A collision on either leg rejects the whole L. There is no attempt with the
                // other corner.
                if (SegmentIntersectsAnyModule(path[i], path[i + 1], modules, margin))
                    return null;
            }
            return path;
        }

        /// <summary>
        /// Paths of two points or fewer, and null, are returned unchanged.
        /// </summary>
        static List<WPoint> MinimizeRectilinearCorners(List<WPoint> path)
        {
            if (path == null || path.Count <= 2)
                return path;

            var simplified = new List<WPoint> { path[0] };

            WPoint prev = path[0];

            int prevDx = 0;
            int prevDy = 0;

            for (int i = 1; i < path.Count; i++)
            {
                var cur = path[i];

                // Math.Sign reduces each step to a unit direction, so steps of different lengths
                // in the same direction compare equal.
                int dx = Math.Sign(cur.X - prev.X);
                int dy = Math.Sign(cur.Y - prev.Y);

                // prevDx and prevDy start at 0, so the first step always counts as a change of
                // direction.
                if (dx != prevDx || dy != prevDy)
                {
                    // The direction is only recorded when the point is actually added. Whether a
                    // point counts as already present depends on WPoint's equality.
                    if (!simplified.Contains(prev))
                    {
                        simplified.Add(prev);
                        prevDx = dx;
                        prevDy = dy;
                    }
                }

                prev = cur;
            }

            // The final point is always appended, whether or not it is a corner.
            simplified.Add(path.Last());

            return simplified;
        }

        /// <summary>
        /// Removes a middle point when it has the same X, or the same Y, as both its neighbours,
        /// and steps i back so the new neighbour triple is checked. Exact equality is used, with no
        /// eps.
        /// </summary>
        static void RemoveRepeatPoint(List<WPoint> list)
        {
            for (int i = 1; i < list.Count - 1; i++)
            {
                var prev = list[i - 1];
                var cur = list[i];
                var next = list[i + 1];

                bool hSame = cur.X == prev.X && cur.X == next.X;
                bool vSame = cur.Y == prev.Y && cur.Y == next.Y;

                if (hSame || vSame)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Two-point paths get an inserted elbow; longer paths have their existing neighbours moved
        /// instead, so the point count is unchanged.
        /// </summary>
        static void RevisePath(List<WPoint> path, SideType srcSide, SideType trgSide)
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
        /// Only a diagonal pair is changed. A left or right source gets a horizontal first leg;
        /// other sides get the corner (p0.X, p1.Y) and a vertical first leg.
        /// </summary>
        static void RevisePathWhenTwoPoints(List<WPoint> path, SideType srcSide, SideType trgSide)
        {
            if (path[0].X != path[1].X && path[0].Y != path[1].Y)
            {
                //如果是横向的，上下取中
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    // Left or Right source: the corner (p1.X, p0.Y) makes the first leg horizontal.
                    path.Insert(1, new WPoint(path[1].X, path[0].Y));
                }
                else
                {
                    path.Insert(1, new WPoint(path[0].X, path[1].Y));
                }
            }
        }

        /// <summary>
        /// Needs at least three points. It changes the second and third point objects themselves,
        /// so the segments on both sides of each moved point change too.
        /// </summary>
        static void ReviseStartAndEndPoint(List<WPoint> path, SideType srcSide, SideType trgSide)
        {
            if (path.Count == 1) return;
            WPoint first = path[0];
            WPoint second = path[1];
            WPoint third = path[2];
            // For a left or right source, the second point takes the first point's Y, making the
            // first leg horizontal, and the third takes the second's X, making the next leg
            // vertical. Other sides swap the axes.
            if (srcSide == SideType.Left || srcSide == SideType.Right)
            {
                if (first.Y != second.Y)
                {
                    second.Y = first.Y;
                }
                if (second.X != third.X)
                {
                    third.X = second.X;
                }
            }
            else
            {
                if (first.X != second.X)
                {
                    second.X = first.X;
                }
                if (second.Y != third.Y)
                {
                    third.Y = second.Y;
                }
            }

            // With no target side, only the start is revised and the end is left alone.
            if (trgSide == SideType.None) return;

            // The same rule is applied from the end: first is the target, second and third are the
            // points before it, walking backwards.
            first = path[path.Count-1];
                    second = path[path.Count - 2];
                        third = path[path.Count - 3];
            if (trgSide == SideType.Left || trgSide == SideType.Right)
            {
                if (first.Y != second.Y)
                {
                    second.Y = first.Y;
                }
                if (second.X != third.X)
                {
                    third.X = second.X;
                }
            }
            else
            {
                if (first.X != second.X)
                {
                    second.X = first.X;
                }
                if (second.Y != third.Y)
                {
                    third.Y = second.Y;
                }
            }
        }
        /// <summary>
        /// Adds elbows only where an end segment is diagonal, meaning both coordinates differ by
        /// more than eps; single-point and empty lists are untouched.
        /// </summary>
        static void AddPointWhenStartOrEndIsNotVerOrHor(List<WPoint> points, SideType srcSide, SideType trgSide)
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

        static void AddPointWhenHaveTwoPoints(List<WPoint> points, SideType srcSide)
        {
            var first = points[0];
            var second = points[1];
            if (Math.Abs(first.X - second.X) > eps && Math.Abs(first.Y - second.Y) > eps)
            {
                // Example: (0,0) to (100,40) with a Left source gives (0,0), (50,0), (50,40),
                // (100,40); other sides split at the Y midpoint instead.
                double midx = (first.X + second.X) / 2;
                double midy = (first.Y + second.Y) / 2;
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    points.Insert(1, new WPoint(midx, first.Y));
                    points.Insert(2, new WPoint(midx, second.Y));
                }
                else
                {
                    points.Insert(1, new WPoint(first.X, midy));
                    points.Insert(2, new WPoint(second.X, midy));
                }

            }
        }

        static void AddStartOrEndPoint(List<WPoint> points, SideType srcSide, SideType trgSide)
        {
            AddStartPoint(points, srcSide);
            // A target side of None falls back to the source side for the last leg.
            var side = (trgSide == SideType.None) ? srcSide : trgSide;
            AddEndPoint(points, side);
        }

        static void AddStartPoint(List<WPoint> points, SideType srcSide)
        {
            var first = points[0];
            var second = points[1];
            // In both branches the inserted elbow is (first.X, second.Y), so the path leaves the
            // start vertically and then turns horizontal.
            if (Math.Abs(first.X - second.X) > eps && Math.Abs(first.Y - second.Y) > eps)
            {
                if (srcSide == SideType.Left || srcSide == SideType.Right)
                {
                    points.Insert(1, new WPoint(first.X, second.Y));
                }
                else
                {
                    points.Insert(1, new WPoint(first.X, second.Y));
                }
            }
        }

        static void AddEndPoint(List<WPoint> points, SideType trgSide)
        {
            var second = points[points.Count - 2];
            var first = points[points.Count - 1];
            if (Math.Abs(first.X - second.X) > eps && Math.Abs(first.Y - second.Y) > eps)
            {
                // For a left or right target, the elbow (end.X, prev.Y) makes a horizontal move
                // followed by a vertical leg into the end. Other sides use (prev.X, end.Y), which
                // makes a vertical move followed by a horizontal final leg.
                if (trgSide == SideType.Left || trgSide == SideType.Right)
                {
                    points.Insert(points.Count - 1, new WPoint(first.X, second.Y));
                }
                else
                {
                    points.Insert(points.Count - 1, new WPoint(second.X, first.Y));
                }
            }
        }
    }
}
