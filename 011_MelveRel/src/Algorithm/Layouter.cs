using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// Lays out blocks joined by port-to-port lines in columns from left to right.
    /// </summary>
    public static class Layouter
    {
        const double HorizontalGap = 80;
        const double VerticalGap = 40;

        /// <summary>
        /// Each block goes into a column one right of the furthest block that has a line into it
        /// (lines that close a cycle are not followed). Columns start at the top-left of the
        /// blocks' old bounding box; inside a column blocks keep their old top-to-bottom order.
        /// Then each port with a line to another laid-out block is put on the edge facing the
        /// other end, and the ports on one edge are spread evenly in the order of their far ends.
        /// Ports without such a line keep their edge and distance, and IsLayout stays false.
        /// </summary>
        public static void LayoutSimple(List<WModel> models)
        {
            if (models == null || models.Count == 0)
                return;

            var owner = new Dictionary<WPort, WModel>();
            foreach (var m in models)
                foreach (var p in m.Ports)
                    owner[p] = m;

            var lines = models.SelectMany(m => m.Ports).Select(p => p.wLine)
                .Where(l => l != null && l.Source != null && l.Target != null && owner.ContainsKey(l.Source) && owner.ContainsKey(l.Target))
                .Distinct().ToList();

            var layer = AssignLayers(models, lines, owner);

            double left = models.Min(m => m.X);
            double top = models.Min(m => m.Y);
            double x = left;
            foreach (var column in models.GroupBy(m => layer[m]).OrderBy(g => g.Key))
            {
                var ordered = column.OrderBy(m => m.Y).ThenBy(m => m.X).ToList();
                double y = top;
                foreach (var m in ordered)
                {
                    m.X = x;
                    m.Y = y;
                    y += m.Height + VerticalGap;
                }
                x += ordered.Max(m => m.Width) + HorizontalGap;
            }

            PlacePorts(models, lines, owner, layer);
        }

        static Dictionary<WModel, int> AssignLayers(List<WModel> models, List<WLine> lines, Dictionary<WPort, WModel> owner)
        {
            var next = models.ToDictionary(m => m, m => new List<WModel>());
            foreach (var l in lines)
            {
                var s = owner[l.Source];
                var t = owner[l.Target];
                if (s != t && !next[s].Contains(t))
                    next[s].Add(t);
            }

            // A depth-first walk keeps only the edges that do not lead back to a block still on
            // the walk, so what remains has no cycle.
            var edges = new List<(WModel s, WModel t)>();
            var state = models.ToDictionary(m => m, m => 0); // 0 new, 1 on the walk, 2 done
            foreach (var root in models)
            {
                if (state[root] != 0)
                    continue;
                var stack = new Stack<(WModel m, int i)>();
                stack.Push((root, 0));
                state[root] = 1;
                while (stack.Count > 0)
                {
                    var (m, i) = stack.Pop();
                    if (i < next[m].Count)
                    {
                        stack.Push((m, i + 1));
                        var t = next[m][i];
                        if (state[t] == 1)
                            continue;
                        edges.Add((m, t));
                        if (state[t] == 0)
                        {
                            state[t] = 1;
                            stack.Push((t, 0));
                        }
                    }
                    else
                    {
                        state[m] = 2;
                    }
                }
            }

            // Longest path from the blocks without incoming edges; an acyclic graph settles within
            // models.Count passes.
            var layer = models.ToDictionary(m => m, m => 0);
            for (int pass = 0; pass < models.Count; pass++)
            {
                bool changed = false;
                foreach (var (s, t) in edges)
                {
                    if (layer[t] < layer[s] + 1)
                    {
                        layer[t] = layer[s] + 1;
                        changed = true;
                    }
                }
                if (!changed)
                    break;
            }
            return layer;
        }

        static void PlacePorts(List<WModel> models, List<WLine> lines, Dictionary<WPort, WModel> owner, Dictionary<WModel, int> layer)
        {
            var farEnd = new Dictionary<WPort, WModel>();
            foreach (var l in lines)
            {
                var s = owner[l.Source];
                var t = owner[l.Target];
                int srcBorder, trgBorder;
                if (s == t)
                {
                    srcBorder = 1;
                    trgBorder = 1;
                }
                else if (layer[s] < layer[t])
                {
                    srcBorder = 1;
                    trgBorder = 3;
                }
                else if (layer[s] > layer[t])
                {
                    srcBorder = 3;
                    trgBorder = 1;
                }
                else if (t.Y > s.Y)
                {
                    srcBorder = 2;
                    trgBorder = 0;
                }
                else
                {
                    srcBorder = 0;
                    trgBorder = 2;
                }
                l.Source.BorderNo = srcBorder;
                l.Target.BorderNo = trgBorder;
                l.Source.IsLayout = true;
                l.Target.IsLayout = true;
                farEnd[l.Source] = t;
                farEnd[l.Target] = s;
            }

            foreach (var m in models)
            {
                foreach (var border in m.Ports.Where(p => p.IsLayout && farEnd.ContainsKey(p)).GroupBy(p => p.BorderNo))
                {
                    bool horizontal = border.Key == 0 || border.Key == 2;
                    var ports = border.OrderBy(p => horizontal ? farEnd[p].X + farEnd[p].Width / 2 : farEnd[p].Y + farEnd[p].Height / 2).ToList();
                    double length = horizontal ? m.Width : m.Height;
                    for (int k = 0; k < ports.Count; k++)
                        ports[k].Distance = length * (k + 1) / (ports.Count + 1);
                }
            }
        }
    }
}
