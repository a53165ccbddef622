/*
 * Lays out the top-level shapes of a diagram and reroutes the lines between their ports: it hands
 * a simplified model to DiagramEngine and writes the results back. LayoutModels drives the
 * sequence. It picks and prunes the shapes, turns shapes and their attached ports into WARModule
 * and WARPort, and turns lines into WARLine objects that point at those ports. It then runs
 * LayoutAndRoute and applies the new module bounds, port border positions and line bend points
 * inside one command set. Modules and ports are matched back to diagram elements by ID, except
 * that a generated port's GUID is unknown to the diagram, so line revision falls back to its
 * parent module.
 */
using MelveRel.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    /// <summary>
    /// Holds no fields, so each call works only on the diagram passed in.
    /// </summary>
    public class PortLayouter
    {
        public void LayoutModels(IDiagram dgm)
        {
            var allShapes = dgm.GetAllElement<IShape>(true);
            // Keeps ShapeMeta elements that are neither ports nor attached to another element
            // (empty AttachID). Ports are gathered later through their host shape instead.
            var shapes = allShapes.Where(s => s is ShapeMeta && !(s is IPort) && string.IsNullOrEmpty(s.AttachID)).ToList();
            if(shapes.Count == 0)
            {
                return;
            }
            // The selection is captured before ProcessModule trims the list, so a selected shape
            // that gets dropped still counts and still fixes the unselected shapes.
            var sels = shapes.Where(s => s.Selected).ToList();
            ProcessModule(shapes);
            var mds = ConvertWModel(shapes, sels);

            var lines = dgm.GetAllElement<ILine>(false);
            var wlines = ConvertWLine(lines, mds);

            var engine = new DiagramEngine();
            // The engine works only on the WAR copies, so the diagram is untouched until the
            // command set below applies the results.
            var routedMds = engine.LayoutAndRoute(mds, wlines);
            dgm.BeginCommandSet();
            // Module bounds are written first because ReviseLine measures line ends against the
            // resized shapes.
            SetModuleSize(dgm, shapes, mds);
            ReviseLine(dgm, routedMds);
            SetOtherPorts(shapes, mds);
            dgm.EndCommandSet();
            dgm.Invalidate();
        }

        /// <summary>
        /// Builds one WARModule per shape, with its attached IPorts as WARPorts in the same order
        /// as GetAttachElement returns them.
        /// </summary>
        private List<WARModule> ConvertWModel(List<IShape> shapes, List<IShape> selectedModels)
        {
            var isSelectedSpecificElements = selectedModels.Count > 0;
            var  warmds = new List<WARModule>();
            foreach (var shape in shapes)
            {
                var p = shape.GetScenePos(false);
                var ports = new List<WARPort>();
                // When anything is selected, every unselected shape and its ports are marked fixed
                // for the engine; with no selection only Canvas shapes are fixed.
                var isFixed = isSelectedSpecificElements && !selectedModels.Contains(shape);
                foreach (IPort port in shape.GetAttachElement(false).Where(s => s is IPort))
                {
                    // Corner points are read as 0 top-left, 1 top-right, 2 bottom-right, so
                    // corners (10,20), (60,20), (60,45) give width 50 and height 25.
                    var pp = port.GetScenePos(false);
                    var tt = new WARPort()
                    {
                        Id = port.ID,
                        Name = port.Text,
                        BorderNo = port.BorderNo,
                        Distance = port.Distance,
                        X = pp[0].X,
                        Y = pp[0].Y,
                        Width = pp[1].X - pp[0].X,
                        Height = pp[2].Y - pp[1].Y,
                        IsFixedPosition = isFixed || shape is Canvas
                    };
                    ports.Add(tt);
                }
                var md = new WARModule() { Id = shape.ID, Name = shape.Text, X = p[0].X, Y = p[0].Y, Width = p[1].X - p[0].X, Height = p[2].Y - p[1].Y, Ports = ports, IsFixedPosition = isFixed || shape is Canvas };
                // Parent can only be set once the module exists, because the ports list is built
                // before it.
                ports.ForEach(s => s.Parent = md);
                warmds.Add(md);
            }
            return warmds;
        }
        private List<WARLine> ConvertWLine(List<ILine> lines, List<WARModule> ms)
        {
            // Flattens every module's ports so each line end can be looked up by element ID.
            var ps = new List<WARPort>();
            foreach (var m in ms)
            {
                    ps.AddRange(m.Ports);
            }

            var wlines = new List<WARLine>();
            foreach (var line in lines)
            {
                    var lsp = line.GetSourceElement() as IShape;
                    var lep = line.GetTargetElement() as IShape;
                    if (lsp == null || lep == null)
                    {
                        continue;
                    }
                    // A line end whose element is not one of the collected ports, for example a
                    // shape itself, gets a generated port on that shape's module instead.
                    var sp = ps.FirstOrDefault(s => s.Id == lsp.ID);
                    if (sp == null)
                    {
                        sp = VisualPortToModule(ms, lsp, line, true);
                    }
                    var ep = ps.FirstOrDefault(s => s.Id == lep.ID);
                    if (ep == null)
                    {
                        ep = VisualPortToModule(ms, lep, line, false);
                    }
                    wlines.Add(new WARLine() { Id = line.ID, Name = line.Text, Source = sp, Target = ep });                
            }
            return wlines;
        }

        /// <summary>
        /// Creates a PortSize square centred on the line end's cross point and adds it to the
        /// module's Ports, so the engine treats it like a real port with the same fixed state as
        /// its module.
        /// </summary>
        private WARPort VisualPortToModule(List<WARModule> ms, IShape shape, ILine line, bool isSrc)
        {
            IEndPoint end = isSrc? line.Start : line.End;
            Point tg = isSrc? line.Start.GetCrossPoint(false, false) : line.End.GetCrossPoint(false, false);

            var md = ms.FirstOrDefault(s => s.Id == shape.ID);

            if(md != null)
            {
                var p = new WARPort()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = shape.Text,
                    BorderNo = end.BorderNo,
                    Distance = end.Distance,
                    X = tg.X - ConstantDefine.PortSize / 2,
                    Y = tg.Y - ConstantDefine.PortSize / 2,
                    Width = ConstantDefine.PortSize,
                    Height = ConstantDefine.PortSize,
                    IsFixedPosition = md.IsFixedPosition,
                    IsVisual = true,
                    Parent = md
                };
                md.Ports.Add(p);
                return p;
            }
            // Returns null when no module carries the shape's ID, for example a shape removed by
            // ProcessModule.
            return null;
        }

        /// <summary>
        /// Writes each module's laid-out rectangle back to its shape, then moves the ports of
        /// movable modules to the positions the engine gave them.
        /// </summary>
        private void SetModuleSize(IDiagram dgm, List<IShape> shapes, List<WARModule> list)
        {
            foreach (var shape in shapes)
            {
                var d = list.FirstOrDefault(s => s.Id == shape.ID);
                if (d != null)
                {
                    // Corners go clockwise from top-left: X=10, Y=20, Width=100, Height=40 gives
                    // (10,20), (110,20), (110,60), (10,60).
                    var mp = new Point[4];
                    mp[0] = new Point(d.X, d.Y);
                    mp[1] = new Point(d.X + d.Width, mp[0].Y);
                    mp[2] = new Point(mp[1].X, mp[1].Y + d.Height);
                    mp[3] = new Point(mp[0].X, mp[2].Y);

                    // The shape must be resized before its ports are placed, since GetBorderNo and
                    // GetPointDistance measure against the shape's current border.
                    dgm.UpdateBorderPoints(shape, mp);

                    foreach (var port in shape.GetAttachElement(false).Where(s => s is IPort))
                    {
                        var portDes = d.Ports.FirstOrDefault(s => s.Id == port.ID);
                        // Ports without an engine position, or on a fixed module, keep their
                        // stored BorderNo and Distance.
                        if (portDes != null && portDes.Position != null && portDes.Parent != null && !portDes.Parent.IsFixedPosition)
                        {

                            var pp = new Point(portDes.Position.X, portDes.Position.Y);
                            int borderNo = shape.GetBorderNo(pp);
                            double distance = shape.GetPointDistance(borderNo, pp);
                            dgm.UpdateValue(port, new string[] { "BorderNo", "Distance" }, new object[] { borderNo, distance });
                            // The scene position is read again after the update so the port's
                            // border points follow its new BorderNo and Distance.
                            var pps = port.GetScenePos(false);
                            dgm.UpdateBorderPoints(port, pps);

                            (port as ITextOper)?.ResetAllTextMetasBorderPoints(dgm, true);
                        }
                    }
                }
            }

            dgm.Invalidate();
        }

        /// <summary>
        /// Applies each routed line: re-anchors both ends on the border of their element and
        /// replaces the line's bend points with the engine's path.
        /// </summary>
        private void ReviseLine(IDiagram dgm, List<RoutedLine> lines)
        {
            foreach (var line in lines) {
                var sl = dgm.GetElement(line.Id) as ILine;
                var ns = dgm.GetElement(line.Source.Id);
                if(ns == null)
                {
                    // Generated ports are not diagram elements, so the end is anchored on the
                    // module that owns them.
                    ns = dgm.GetElement(line.Source.Parent.Id);
                }
                var ne = dgm.GetElement(line.Target.Id);
                if (ne == null)
                {
                    ne = dgm.GetElement(line.Target.Parent.Id);
                }

                if (sl!= null && ns != null && ne != null)
                {
                    Point des = new Point(line.Source.Position.X, line.Source.Position.Y);
                    int bns = ns.GetBorderNo(des);
                    double ds = ns.GetPointDistance(bns, des);
                    // Values are written only when they differ, so unchanged ends add no update to
                    // the command set.
                    if (sl.Start.BorderNo != bns || sl.Start.Distance != ds)
                    {
                        dgm.UpdateValue(sl, sl.Start, new string[] { "BorderNo", "Distance" }, new object[] { bns, ds });
                    }

                    des = new Point(line.Target.Position.X, line.Target.Position.Y);
                    int ben = ne.GetBorderNo(des);
                    double de = ne.GetPointDistance(ben, des);
                    if (sl.End.BorderNo != ben || sl.End.Distance != de)
                    {
                        dgm.UpdateValue(sl, sl.End, new string[] { "BorderNo", "Distance" }, new object[] { ben, de });
                    }

                    // Cross points are read after the end updates so they reflect the new anchors.
                    var p1 = sl.Start.GetCrossPoint(false, false);
                    var p2 = sl.End.GetCrossPoint(false, false);
                    var ptls = new List<Point>();
                    ptls.Add(p1);
                    for (int i = 0; i < line.Path.Count; i++)
                    {
                        ptls.Add(new Point(line.Path[i].X, line.Path[i].Y));
                    }
                    ptls.Add(p2);

                    // The cross points are included only so the collinearity check also sees the
                    // first and last segments; they are removed again, and only the remaining bend
                    // points are passed to UpdateBorderPoints.
                    RemoveRepeatPoint(ptls);
                    if (ptls .Count >= 2)
                    {
                        ptls.RemoveAt(0);
                        ptls.RemoveAt(ptls.Count - 1);
                    }
                    dgm.UpdateBorderPoints(sl, ptls.ToArray());

                    (sl as ITextOper)?.ResetAllTextMetasBorderPoints(dgm, false);
                }
            }
        }
        /// <summary>
        /// Drops middle points that lie on a straight horizontal or vertical run. The first and
        /// last points are never removed, and i is stepped back so the point that slides into slot
        /// i is checked again.
        /// </summary>
        private void RemoveRepeatPoint(List<Point> list)
        {
            // Example: (0,0), (0,5), (0,10), (5,10): at i=1 the X values 0, 0, 0 match, so (0,5)
            // goes; then (0,10) has X 0, 0, 5 and Y 0, 10, 10, so it stays.
            for(int i = 1; i < list.Count - 1; i++)
            {
                if(list[i].X == list[i - 1].X && list[i].X == list[i + 1].X
                    || list[i].Y == list[i - 1].Y && list[i].Y == list[i + 1].Y)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }
        private void ReviseLine(IDiagram dgm, List<ILine> lines) {
            foreach (var line in lines)
            {
                var sp = line.GetSourceElement() as IPort;
                var ep = line.GetTargetElement() as IPort;
                if (sp != null && ep != null)
                {
                    if (line.Start.BorderNo != sp.BorderNo || line.Start.Distance != 8)
                    {
                        dgm.UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { sp.BorderNo, 8 });
                    }
                    if (line.End.BorderNo != ep.BorderNo || line.End.Distance != 8)
                    {
                        dgm.UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { ep.BorderNo, 8 });
                    }
                    
                    line.ClearPoints(false);
                    line.ClearEndPointPosition();
                    line.ReviseLine(line.End);
                    (line as ITextOper)?.ResetAllTextMetasBorderPoints(dgm, false);
                }
            }
        }

        private void SetOtherPorts(List<IShape> shapes, List<WARModule> mds)
        {
            var otherPorts = new List<IPort>();
            shapes.ForEach(s => otherPorts.AddRange(s.GetAttachElement(false).Where(a => a is IPort).Cast<IPort>()));

            foreach(var md in mds)
            {

            }
        }

        /// <summary>
        /// Sorts the caller's list by ElementAreaComparer and removes from it, in place, shapes
        /// with no attached elements whose scene rectangle contains another listed shape. Later
        /// steps therefore only see the remaining shapes.
        /// </summary>
        private void ProcessModule(List<IShape> shapes)
        {
            shapes.Sort(new ElementAreaComparer(true));
            var removeList = new List<IShape>();
            foreach (var shape in shapes)
            {                
                var attachs = shape.GetAttachElement(false);
                if(attachs.Count == 0)
                {
                    var isInclude = false;
                    for (int i=0; i< shapes.Count; i++)
                    {
                        // Any other listed shape counts, including one with its own attachments; a
                        // single contained shape is enough.
                        if(shape != shapes[i] && shape.GetSceneRectangle().Contains(shapes[i].GetSceneRectangle()))
                        {
                            isInclude = true;
                            break;
                        }
                    }
                    if (isInclude)
                    {
                        removeList.Add(shape);
                    }
                }
            }
            // Removal happens after the loop because changing a List while a foreach walks it
            // throws InvalidOperationException.
            foreach(var rm in removeList)
            {
                shapes.Remove(rm);
            }
        }
    }
}
