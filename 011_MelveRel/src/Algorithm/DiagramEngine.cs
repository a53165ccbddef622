/*
 * Lays out module ports and routes the connection lines between them. LayoutAndRoute runs the
 * steps in a fixed order, and each step reads state the earlier steps wrote onto the shared port
 * and module objects: first each port's side, then module sizes, then port positions, then line
 * paths. Sides come from the port's BorderNo when an end is open or a module is fixed, and
 * otherwise from where the two module centres lie relative to each other. Lines that run between
 * the same ordered pair of modules then have their middle segments spread apart in steps of
 * LineMinDis.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Algorithm
{
    public class DiagramEngine
    {
        /// <summary>
        /// Port slot geometry: slot i on a side starts at WARPortOffset + i * (WARPortSize +
        /// WARPortSpacing) from the module's leading edge, so neighbouring slots are 26 units
        /// apart.
        /// </summary>
        const int WARPortSize = 16;
        const int WARPortSpacing = 10;
        const int WARPortOffset = 5;
        const int Margin = 15;
        /// <summary>
        /// Gap between the port and the point where its line starts, so every line leaves its port
        /// with a short straight run.
        /// </summary>
        const int ToPortDistance = 20;
        const double Eps = 1e-6;
        const int Grid = 20;
        /// <summary>
        /// Step by which the middle segments of parallel lines between the same two modules are
        /// pushed apart.
        /// </summary>
        const int LineMinDis = 10;

        /// <summary>
        /// Given to ports of non-fixed modules that still have no side after every connection has
        /// been read.
        /// </summary>
        SideType DefaultSideForUnconnected = SideType.Bottom;
        /// <summary>
        /// The order matters: sizing groups ports by side, port positions depend on the final size
        /// (Right and Bottom), routing reads the positions, and the adjustment needs the paths.
        /// Modules and ports are changed in place, and only the routed lines are returned.
        /// </summary>
        public List<RoutedLine> LayoutAndRoute(List<WARModule> modules, List<WARLine> connections)
        {
            SetPortSideByLine(connections);

            SetSideForUnspecifiedSidePort(modules);

            SetModuleSize(modules);

            SetPortPosition(modules);

            var routedConnections = SetLinePath(modules, connections);

            AdjustLinePath(modules, routedConnections);

            return routedConnections;
        }

        /// <summary>
        /// Also registers each line on its end ports. Because a port's side is written once per
        /// connection, a port with several lines keeps the side set by the last one in the list.
        /// </summary>
        void SetPortSideByLine(List<WARLine> connections)
        {
            foreach (var conn in connections)
            {
                // A line with no ends is skipped entirely; it is neither registered nor given
                // sides.
                if (conn.Source == null && conn.Target == null)
                    continue;
                if (conn.Source != null && !conn.Source.Lines.Contains(conn))
                    conn.Source.Lines.Add(conn);
                if (conn.Target != null && !conn.Target.Lines.Contains(conn))
                    conn.Target.Lines.Add(conn);

                // With one open end, only the existing port gets a side, taken from its own
                // BorderNo.
                if (conn.Source == null || conn.Target == null)
                {
                    if (conn.Source != null)
                        conn.Source.Side = GetSideTypeByPoint(conn.Source);
                    else
                        conn.Target.Side = GetSideTypeByPoint(conn.Target);
                    continue;
                }

                var src = conn.Source.Parent;
                var trg = conn.Target.Parent;

                if (src.IsFixedPosition || (trg.IsFixedPosition))
                {
                    SetFixedShapeSideByLine(conn, src, trg);
                }
                else
                    SetPortSideByDistance(conn, src, trg);
            }
        }



        /// <summary>
        /// Both branches set both ends from their BorderNo, so a fixed module on either side makes
        /// the whole line use the ports' own border sides instead of the centre comparison.
        /// </summary>
        void SetFixedShapeSideByLine(WARLine conn, WARModule src, WARModule trg)
        {
            if (src.IsFixedPosition)
            {
                conn.Source.Side = GetSideTypeByPoint(conn.Source);
                conn.Target.Side = GetSideTypeByPoint(conn.Target);
            }
            else
            {
                conn.Source.Side = GetSideTypeByPoint(conn.Source);
                conn.Target.Side = GetSideTypeByPoint(conn.Target);
            }

        }

        /// <summary>
        /// Compares the two module centres. The axis with the larger offset decides the sides, and
        /// a tie goes to the vertical branch. For example, centres (50,50) and (200,80) give dx=150
        /// and dy=30, so the source gets Right and the target gets Left.
        /// </summary>
        void SetPortSideByDistance(WARLine conn, WARModule src, WARModule trg)
        {
            var srcCenter = new WPoint(src.X + src.Width / 2, src.Y + src.Height / 2);
            var trgCenter = new WPoint(trg.X + trg.Width / 2, trg.Y + trg.Height / 2);

            var dx = trgCenter.X - srcCenter.X;
            var dy = trgCenter.Y - srcCenter.Y;

            if (Math.Abs(dx) > Math.Abs(dy))
            {
                if (dx > 0)
                {
                    conn.Source.Side = SideType.Right;
                    conn.Target.Side = SideType.Left;
                }
                else
                {
                    conn.Source.Side = SideType.Left;
                    conn.Target.Side = SideType.Right;
                }
            }
            else
            {
                // Equal centres (dx=dy=0) also land here and give the source Top and the target
                // Bottom.
                if (dy > 0)
                {
                    conn.Source.Side = SideType.Bottom;
                    conn.Target.Side = SideType.Top;
                }
                else
                {
                    conn.Source.Side = SideType.Top;
                    conn.Target.Side = SideType.Bottom;
                }
            }
        }

        /// <summary>
        /// BorderNo 0 to 3 maps clockwise from Top. Any other number, and any shape that is not a
        /// WARPort, gives None.
        /// </summary>
        SideType GetSideTypeByPoint(WARShape shape)
        {
            var port = shape as WARPort;
            if (port != null)
            {
                switch (port.BorderNo)
                {
                    case 0: return SideType.Top;
                    case 1: return SideType.Right;
                    case 2: return SideType.Bottom;
                    case 3: return SideType.Left;
                    default: return SideType.None;
                }
            }
            return SideType.None;
        }

        void SetSideForUnspecifiedSidePort(List<WARModule> modules)
        {
            foreach (var module in modules)
            {
                // 如果是定值的，则不用管了。直接用它自带的就可以了
                if (module.IsFixedPosition)
                    continue;
                // Ports of fixed modules never reach this line, so they keep None if BorderNo did
                // not give them a side.
                module.Ports.Where(s => s.Side == SideType.None && !s.Parent.IsFixedPosition).ToList().ForEach(s => s.Side = DefaultSideForUnconnected);
            }
        }

        void SetModuleSize(List<WARModule> modules)
        {
            foreach (var module in modules)
            {
                // 如果是钉值的，则大小不用修改
                if (module.IsFixedPosition)
                    continue;
                // Groups this module's ports by their side so the resize can count ports per side.
                var dict = module.Ports.GroupBy(p => p.Side).ToDictionary(g => g.Key, g => g.ToList());

                module.ResizeIfNeeded(dict, WARPortSize, WARPortSpacing, WARPortOffset);
            }
        }

        void SetPortPosition(List<WARModule> modules)
        {
            foreach (var module in modules)
            {
                // Ports still on None are grouped here too, but the loop below visits only the
                // four real sides, so they get no Position.
                var dict = module.Ports.GroupBy(p => p.Side).ToDictionary(g => g.Key, g => g.ToList());

                foreach (var side in new[] { SideType.Top, SideType.Bottom, SideType.Left, SideType.Right })
                {
                    if (!dict.ContainsKey(side))
                        continue;
                    var ports = dict[side];
                    // Reorders the grouped list in place, so index i below is the port's slot
                    // after sorting.
                    SetPortsequence(side, ports);
                    for (int i = 0; i < ports.Count; i++)
                    {
                        // Ports without a parent are left unpositioned.
                        if (ports[i].Parent != null)
                        {
                            if (ports[i].Parent.IsFixedPosition)
                            {
                                SetCanvasPortPosition(ports[i], side);
                            }
                            else
                            {
                                SetSimplePortPosition(module, ports[i], side, i);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The point lies outside the module, centred on slot i and pushed out by WARPortSize +
        /// ToPortDistance. For example, with module.X=100 and i=2 on Top, X = 100+5+52+8 = 165 and
        /// Y = module.Y-36.
        /// </summary>
        void SetSimplePortPosition(WARModule module, WARPort port, SideType side, int i)
        {
            switch (side)
            {
                case SideType.Top:
                    port.Position = new WPoint(module.X + WARPortOffset + i * (WARPortSize + WARPortSpacing) + WARPortSize / 2, module.Y - WARPortSize - ToPortDistance);
                    break;
                case SideType.Bottom:
                    port.Position = new WPoint(module.X + WARPortOffset + i * (WARPortSize + WARPortSpacing) + WARPortSize / 2, module.Bottom + WARPortSize + ToPortDistance);
                    break;
                case SideType.Left:
                    port.Position = new WPoint(module.X - WARPortSize - ToPortDistance, module.Y + WARPortOffset + i * (WARPortSize + WARPortSpacing) + WARPortSize / 2);
                    break;
                case SideType.Right:
                    port.Position = new WPoint(module.Right + WARPortSize + ToPortDistance, module.Y + WARPortOffset + i * (WARPortSize + WARPortSpacing) + WARPortSize / 2);
                    break;
            }
        }

        /// <summary>
        /// On fixed modules the port's own bounds are used: the point is the centre of the edge on
        /// that side, moved ToPortDistance outward.
        /// </summary>
        void SetCanvasPortPosition(WARPort port, SideType side)
        {
            double centerX = port.X + port.Width / 2;
            double centerY = port.Y + port.Height / 2;

            switch (side)
            {
                case SideType.Top:
                    port.Position = new WPoint(centerX, port.Y - ToPortDistance);
                    break;
                case SideType.Bottom:
                    port.Position = new WPoint(centerX, port.Bottom + ToPortDistance);
                    break;
                case SideType.Left:
                    port.Position = new WPoint(port.X - ToPortDistance, centerY);
                    break;
                case SideType.Right:
                    port.Position = new WPoint(port.Right + ToPortDistance, centerY);
                    break;
            }
        }

        /// <summary>
        /// Sorts the ports of one side by the coordinate of the shape at the other end of each
        /// port's first line. That is X for Top and Bottom and Y for Left and Right, so lines cross
        /// less. Any further lines on a port are ignored.
        /// </summary>
        void SetPortsequence(SideType side, List<WARPort> ports)
        {
            var list = new List<WARPortParam>();

            foreach (var port in ports)
            {
                // 未连线的端口，排到最后
                WARLine line = port.Lines.Count < 1 ? null : port.Lines.First();

                var portValue = 0.0;
                // An unconnected port, or one whose first line has an open end, gets 10000 so it
                // sorts after every connected port.
                if (line == null || line.Source == null || line.Target == null)
                {
                    portValue = 10000;
                }
                else
                {
                    // This uses the other shape's X or Y, not its computed Position.
                    if (side == SideType.Top || side == SideType.Bottom)
                        portValue = line.Source == port ? line.Target.X : line.Source.X;
                    else
                        portValue = line.Source == port ? line.Target.Y : line.Source.Y;
                }

                list.Add(new WARPortParam() { Port = port, Value = portValue });
            }

            // 根据portValue的值进行排序
            list.Sort(new WARPortParamComparer());
            // The caller's list is refilled rather than replaced, so the same list object held in
            // SetPortPosition's dictionary sees the new order.
            ports.Clear();
            ports.AddRange(from p in list select p.Port);
        }

        /// <summary>
        /// 设置 line 从起始端口 到 结束端口之间的连线路径
        /// </summary>
        List<RoutedLine> SetLinePath(List<WARModule> modules, List<WARLine> connections)
        {
            // 添加障碍物
            var blockers = new List<WRect>();
            // Only non-fixed modules count as obstacles for routing; fixed modules do not block
            // lines.
            foreach (var module in modules)
            {
                if (!module.IsFixedPosition)
                    blockers.Add(new WRect(module.X, module.Y, module.Width, module.Height));
            }

            var routedConnections = new List<RoutedLine>();

            foreach (var conn in connections)
            {
                // Open-ended connections produce no RoutedLine, so the result can be shorter than
                // the input.
                if (conn.Source == null || conn.Target == null)
                    continue;
                var srcPortSide = conn.Source.Side;
                var targetPortSide = conn.Target.Side;
                RoutedLine routedLine = new RoutedLine()
                {
                    Id = conn.Id,
                    Name = conn.Name,
                    Source = conn.Source,
                    Target = conn.Target,
                    Path = PathInferrer.Route(blockers, conn.Source.Position, conn.Target.Position, srcPortSide, targetPortSide)
                };
                routedConnections.Add(routedLine);
            }

            return routedConnections;
        }

        /// <summary>
        /// Exact, case-sensitive names map to sides; any other string gives None.
        /// </summary>
        SideType GetSideType(string side)
        {
            switch (side)
            {
                case "Top":
                    return SideType.Top;
                case "Bottom":
                    return SideType.Bottom;
                case "Left":
                    return SideType.Left;
                case "Right":
                    return SideType.Right;
                default:
                    return SideType.None;
            }
        }

        /// <summary>
        /// Visits every ordered pair of distinct modules, so lines from A to B and lines from B to
        /// A are adjusted as separate groups. A pair is adjusted only when it has at least two
        /// qualifying lines.
        /// </summary>
        void AdjustLinePath(List<WARModule> modules, List<RoutedLine> connections)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                for (int j = 0; j < modules.Count; j++)
                {
                    if (i == j)
                        continue;
                    if (connections.FirstOrDefault(s => modules[i].Ports.Contains<WARShape>(s.Source) && modules[j].Ports.Contains<WARShape>(s.Target)) == null)
                        continue;
                    var lines = GetRoutedLine(modules[i], modules[j], connections);
                    if (lines.Length <= 1)
                        continue;

                    AdjustLinePath(lines);
                }
            }
        }

        RoutedLine[] GetRoutedLine(WARModule srcModule, WARModule targetModule, List<RoutedLine> connections)
        {
            // Only paths with 3 or 4 points are kept, which guarantees that Path[1] and Path[2]
            // exist for the shifting below.
            return connections.Where(s => srcModule.Ports.Contains<WARShape>(s.Source) && targetModule.Ports.Contains<WARShape>(s.Target) && (s.Path.Count == 3 || s.Path.Count == 4)).ToArray();
        }

        void AdjustLinePath(RoutedLine[] lines)
        {
            // The first line's source side picks the direction for the whole group. A None side
            // leaves the paths unchanged.
            switch (lines[0].Source.Side)
            {
                case SideType.Left:
                    AdjustLinePathWhenSrcLocLeft(lines);
                    break;
                case SideType.Right:
                    AdjustLinePathWhenSrcLocRight(lines);
                    break;
                case SideType.Top:
                    AdjustLinePathWhenSrcLocTop(lines);
                    break;
                case SideType.Bottom:
                    AdjustLinePathWhenSrcLocBottom(lines);
                    break;
            }
        }

        void AdjustLinePathWhenSrcLocLeft(RoutedLine[] lines)
        {
            // 如果是多条线，那么调整中间线段的路径，避免线重合

            List<WARShape> ports = lines.Select(s => s.Source).ToList();

            // Sorts the group's source ports so that loop index i gives each line a stable offset.
            ports.Sort(new WARPortComparer(false));


            // 是垂直方向，那么一路从小调到大，垂直方向更长
            RoutedLine firstLine = lines.FirstOrDefault(s => s.Source == ports[0]);
            // Shifts Path[1] and Path[2] by the same amount, which moves the middle segment
            // between them as a whole. When going down, the first port stays put and later ones
            // move by 10*i; otherwise offsets count down to zero. With 3 lines that gives 0, 10,
            // 20 or 20, 10, 0.
            bool toBottom = firstLine.Source.Position.Y < firstLine.Target.Position.Y;
            if (toBottom)
            {
                for (int i = 1; i < ports.Count; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].X += LineMinDis * i;
                    line.Path[2].X += LineMinDis * i;
                }
            }
            else
            {
                for (int i = 0; i < ports.Count - 1; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].X += LineMinDis * (ports.Count - 1 - i);
                    line.Path[2].X += LineMinDis * (ports.Count - 1 - i);
                }

            }
        }

        /// <summary>
        /// Same scheme as the Left case, but offsets are subtracted, moving the middle segments
        /// toward smaller X.
        /// </summary>
        void AdjustLinePathWhenSrcLocRight(RoutedLine[] lines)
        {
            // 如果是多条线，那么调整中间线段的路径，避免线重合

            List<WARShape> ports = lines.Select(s => s.Source).ToList();

            ports.Sort(new WARPortComparer(false));


            // 是垂直方向，那么一路从小调到大，垂直方向更长
            RoutedLine firstLine = lines.FirstOrDefault(s => s.Source == ports[0]);
            bool toBottom = firstLine.Source.Position.Y < firstLine.Target.Position.Y;
            if (toBottom)
            {
                for (int i = 1; i < ports.Count; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].X -= LineMinDis * i;
                    line.Path[2].X -= LineMinDis * i;
                }
            }
            else
            {
                for (int i = 0; i < ports.Count - 1; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].X -= LineMinDis * (ports.Count - 1 - i);
                    line.Path[2].X -= LineMinDis * (ports.Count - 1 - i);
                }

            }
        }

        /// <summary>
        /// Top sources are sorted with the other comparer mode, and the middle segments are moved
        /// along Y. The direction is chosen by whether the first line heads right.
        /// </summary>
        void AdjustLinePathWhenSrcLocTop(RoutedLine[] lines)
        {
            // 如果是多条线，那么调整中间线段的路径，避免线重合

            List<WARShape> ports = lines.Select(s => s.Source).ToList();

            ports.Sort(new WARPortComparer(true));


            RoutedLine firstLine = lines.FirstOrDefault(s => s.Source == ports[0]);
            bool toRight = firstLine.Source.Position.X < firstLine.Target.Position.X;
            // With 3 lines, heading right gives Y offsets of 0, 10 and 20; otherwise the offsets
            // are 20, 10 and 0, and the last port's line is not moved.
            if (toRight)
            {
                for (int i = 1; i < ports.Count; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].Y += LineMinDis * i;
                    line.Path[2].Y += LineMinDis * i;
                }
            }
            else
            {
                for (int i = 0; i < ports.Count - 1; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].Y += LineMinDis * (ports.Count - 1 - i);
                    line.Path[2].Y += LineMinDis * (ports.Count - 1 - i);
                }

            }
        }

        /// <summary>
        /// Mirror of the Top case: the same offsets are subtracted, moving the middle segments
        /// toward smaller Y.
        /// </summary>
        void AdjustLinePathWhenSrcLocBottom(RoutedLine[] lines)
        {
            // 如果是多条线，那么调整中间线段的路径，避免线重合

            List<WARShape> ports = lines.Select(s => s.Source).ToList();

            ports.Sort(new WARPortComparer(true));


            RoutedLine firstLine = lines.FirstOrDefault(s => s.Source == ports[0]);
            bool toRight = firstLine.Source.Position.X < firstLine.Target.Position.X;
            if (toRight)
            {
                for (int i = 1; i < ports.Count; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].Y -= LineMinDis * i;
                    line.Path[2].Y -= LineMinDis * i;
                }
            }
            else
            {
                for (int i = 0; i < ports.Count - 1; i++)
                {
                    var line = lines.FirstOrDefault(s => s.Source == ports[i]);
                    if (line == null)
                        continue;
                    line.Path[1].Y -= LineMinDis * (ports.Count - 1 - i);
                    line.Path[2].Y -= LineMinDis * (ports.Count - 1 - i);
                }

            }
        }
    }
}
