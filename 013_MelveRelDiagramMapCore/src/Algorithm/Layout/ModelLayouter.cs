/*
 * Automatically lays out the diagram's non-port shapes and writes the result back. Each shape
 * becomes a rectangular working model that carries its ports, and ports joined by a line are
 * linked so the external layouter can see the connections. The layouter updates those models in
 * place. Their coordinates, sizes and port anchors are then copied to the diagram inside one
 * command set. Lines between ports are re-anchored and re-routed, and lines on ports the layouter
 * did not place are refreshed. The steps must run in that order because each reads what the
 * previous one produced.
 */
using MelveRel.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    public class ModelLayouter
    {

        // 布局模型
        public void LayoutModels(IDiagram dgm)
        {
            // Ports are excluded here so they are not placed as free shapes; they reach the
            // layouter only through their owner's port list.
            List<IShape> shapes = dgm.GetAllElement<IShape>(false).Where(s => (s is ShapeMeta) & !(s is IPort)).ToList();
            if (shapes == null)
            {
                throw new ArgumentNullException("Models and lines cannot be null.");
            }

            // Must run before SetPortLine, which finds ports only among the working models built
            // here.
            List<WModel> wModels = ConvertWModel(shapes);
            List<ILine> lines = dgm.GetAllElement<ILine>(false);
            SetPortLine(wModels, lines);

            // The layouter changes the models in place: positions, sizes and port
            // BorderNo/Distance are read back from these same objects afterwards.
            MelveRel.Algorithm.Layouter.LayoutSimple(wModels);
            // Grouping all following updates into one command set lets the whole layout be handled
            // as a single change.
            dgm.BeginCommandSet();
            SetShapeLocationAndSize(dgm, shapes, wModels);
            ReviseLine(dgm, lines);
            SetOtherPorts(shapes, wModels);
            dgm.EndCommandSet();
            dgm.Invalidate();
        }

        // 将多边形转为矩形
        private List<WModel> ConvertWModel(List<IShape> shapes)
        {
            List<WModel> wmds = new List<WModel>();
            foreach (IShape shape in shapes)
            {
                // Corners are read in order from the top-left: for (10,20), (110,20), (110,70) the
                // width is 100 and the height is 50.
                Point[] loc = shape.GetScenePos(false);
                List<WPort> wps = new List<WPort>();
                foreach (IPort pt in shape.GetAttachElement(false).Where(s => s is IPort))
                {
                    WPort wp = new WPort
                    {
                        Id = pt.ID,
                        BorderNo = pt.BorderNo,
                        Distance = pt.Distance
                    };
                    wps.Add(wp);
                }
                WModel wmd = new WModel
                {
                    Id = shape.ID,
                    Name = shape.Text,
                    X = loc[0].X,
                    Y = loc[0].Y,
                    Width = loc[1].X - loc[0].X,
                    Height = loc[2].Y - loc[1].Y,
                    Ports = wps
                };
                wmds.Add(wmd);
            }
            return wmds;
        }
        // 将连线搭载到端口上
        private void SetPortLine(List<WModel> list, List<ILine> lines)
        {
            List<WPort> allWps = new List<WPort>();
            foreach (WModel model in list)
            {
                allWps.AddRange(model.Ports);
            }
            List<WLine> wls = new List<WLine>();
            foreach (var line in lines)
            {
                IElement src = line.GetSourceElement();

                // Only lines with a port at both ends are linked; other lines are left out of the
                // layout.
                if (src is IPort srcPort && line.GetTargetElement() is IPort trgPort)
                {
                    WPort source = allWps.FirstOrDefault(s => s.Id == srcPort.ID);
                    WPort target = allWps.FirstOrDefault(s => s.Id == trgPort.ID);
                    if (source != null && target != null)
                    {
                        WLine wl = new WLine()
                        {
                            Id = line.ID,
                            Source = source,
                            Target = target
                        };
                        // Both ports point at the same line object, which is how the layouter sees
                        // which ports are connected.
                        source.wLine = wl;
                        target.wLine = wl;
                    }
                }

            }
        }
        // 设置模型在页面上的位置和大小
        private void SetShapeLocationAndSize(IDiagram dgm, List<IShape> shapes, List<WModel> list)
        {
            foreach (IShape shape in shapes)
            {
                WModel model = list.FirstOrDefault(s => s.Id == shape.ID);
                if (model != null)
                {
                    // Rebuilds the rectangle clockwise from the top-left, mirroring ConvertWModel:
                    // X=10, Y=20, W=100, H=50 gives (10,20), (110,20), (110,70), (10,70).
                    Point[] points = new Point[4];
                    points[0] = new Point(model.X, model.Y);
                    points[1] = new Point((model.X + model.Width), points[0].Y);
                    points[2] = new Point(points[1].X, (points[1].Y + model.Height));
                    points[3] = new Point(points[0].X, points[2].Y);
                    dgm.UpdateBorderPoints(shape, points);
                    foreach (var port in shape.GetAttachElement(false).Where(s => s is IPort))
                    {
                        // Ports are matched by ID, so a port with no working model keeps its old
                        // anchor.
                        WPort wport = model.Ports.FirstOrDefault(s => s.Id == ((IPort)port).ID);
                        if (wport != null)
                        {
                            dgm.UpdateValue(port, new string[] { "BorderNo", "Distance" }, new object[] { wport.BorderNo, wport.Distance }, false);
                        }
                    }
                }
            }
        }
        // 更改连线位置，避免折线角度不合理
        private void ReviseLine(IDiagram dgm, List<ILine> lines)
        {
            foreach (var line in lines)
            {
                IPort srcPort, trgPort;
                if ((srcPort = line.GetSourceElement() as IPort) != null && (trgPort = line.GetTargetElement() as IPort) != null)
                {
                    // Each end is moved to its port's border at distance 8, and only when it
                    // differs, so unchanged ends issue no update.
                    if (line.Start.BorderNo != srcPort.BorderNo || line.Start.Distance != 8d)
                    {
                        dgm.UpdateValue(line, line.Start, new string[] { "BorderNo", "Distance" }, new object[] { srcPort.BorderNo, 8 }, false);
                    }
                    if (line.End.BorderNo != trgPort.BorderNo || line.End.Distance != 8d)
                    {
                        dgm.UpdateValue(line, line.End, new string[] { "BorderNo", "Distance" }, new object[] { trgPort.BorderNo, 8 }, false);
                    }
                    // Old bends and end positions are cleared first so the route is recomputed
                    // from the new anchors.
                    line.ClearPoints(false);
                    line.ClearEndPointPosition();
                    line.ReviseLine(line.End);
                    (line as ITextOper)?.ResetAllTextMetasBorderPoints(dgm, false);
                }
            }
        }
        // 设置除了和连线绑定以外的端口位置
        private void SetOtherPorts(List<IShape> shapes, List<WModel> mds)
        {
            List<IPort> otherPorts = new List<IPort>();
            // Collects the ports of every laid-out shape so working ports can be matched back to
            // diagram ports by ID.
            shapes.ForEach((s) => otherPorts.AddRange(s.GetAttachElement(false).Where(a => a is IPort).Cast<IPort>()));
            foreach (WModel model in mds)
            {
                // These are ports the layouter did not place; their lines get fresh end positions,
                // but only rectangular lines are re-routed.
                foreach (WPort wport in model.Ports.Where(s => !s.IsLayout))
                {
                    IPort port = otherPorts.FirstOrDefault(s => s.ID == wport.Id);
                    if (port != null)
                    {
                        foreach (var line in port.GetLines())
                        {
                            line.ClearEndPointPosition();
                            if (line.LineType == LineType.Rectangular)
                            {
                                line.ReviseLine();
                            }
                        }
                    }

                }
            }
        }
    }
}
