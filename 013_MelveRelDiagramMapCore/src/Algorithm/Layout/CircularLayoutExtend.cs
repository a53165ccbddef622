/*
 * Runs the circular layout on a diagram and then reroutes its lines. Layout sizes the shapes,
 * copies each top-level shape's scene rectangle into a CirGraphNode keyed by shape ID, lets
 * CircularLayout move the nodes and writes the resulting corners back to the shapes. AdjustLine
 * then makes every line a cleared polyline. DoProcessEndPoint moves each line's ends, or the ports
 * they sit on, to where the straight segment between the owning shapes' centers crosses their
 * outlines. All of these changes happen between BeginCommandSet and EndCommandSet.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    public class CircularLayoutExtend
    {
        IDiagram m_dgm;
        CircularLayout m_layout = null;

        public CircularLayoutExtend(IDiagram dgm)
        {
            m_dgm = dgm;
            m_layout = new CircularLayout();
        }

        public void Layout(int radius = 300, bool bigCircle = true)
        {
            // The edits up to EndCommandSet are grouped into one command set.
            m_dgm.BeginCommandSet();
            // Shapes are resized first, so the rectangles copied below already have their final
            // sizes.
            CommonFun.SetShapeOptimalSize(m_dgm);
            // Only shapes with an empty AttachID take part, so attached shapes are not placed on
            // the circle themselves.
            var shapes = (m_dgm as IDiagramFun).GetAllElement<ShapeMeta>().Where(s => string.IsNullOrEmpty(s.AttachID)).ToArray();

            var nodes = new List<CirGraphNode>();

            foreach (var shape in shapes)
            {
                var node = new CirGraphNode(shape.ID);
                node.Bound = shape.GetSceneRectangle();
                nodes.Add(node);
            }

            var centerPt = new Point(m_dgm.DisplayHeight / 2, m_dgm.DisplayHeight / 2);
            if (m_layout != null)
                m_layout.Layout(nodes, centerPt, radius, bigCircle);
            foreach (var shape in shapes)
            {
                // Nodes are matched back to shapes by ID; a shape without a matching node keeps
                // its old position.
                var node = nodes.FirstOrDefault(s => s.ID == shape.ID);
                if (node != null)
                {
                    // Corners are passed as top-left, top-right, bottom-right and bottom-left, the
                    // order that the width and height arithmetic on GetScenePos results in
                    // ResetParam relies on.
                    var pt1 = node.Bound.TopLeft;
                    var pt2 = new Point(node.Bound.Right, node.Bound.Top);
                    var pt3 = new Point(node.Bound.Right, node.Bound.Bottom);
                    var pt4 = new Point(node.Bound.Left, node.Bound.Bottom);
                    (m_dgm as IDiagramFun).UpdateBorderPoints(shape, new[] { pt1, pt2, pt3, pt4 });
                }
            }
            // Lines are reworked only after all shapes have moved, because their end points depend
            // on the final shape positions.
            AdjustLine();
            m_dgm.EndCommandSet();
        }

        private void AdjustLine()
        {
            var lines = (m_dgm as IDiagramFun).GetAllElement<LineMeta>().ToArray();
            foreach (var line in lines)
            {
                if (line.LineType != LineType.Polyline)
                {
                    (m_dgm as IDiagramFun).UpdateValue(line, "LineType", LineType.Polyline, false);
                }
                // Old bend points are dropped; only the two ends are worked out again afterwards.
                line.ClearPoints(false);
                DoProcessEndPoint(line);
            }
        }

        private void DoProcessEndPoint(ILine line)
        {
            var parentShape1 = line.Start.AttachElem as IShape; // 端点的父亲
            var parentShape2 = line.End.AttachElem as IShape; // 端点的父亲
            // Lines whose ends are not both on shapes, or whose end shape has a line as its
            // parent, keep their cleared points and are not changed further.
            if (parentShape1 != null && parentShape2 != null
                && !(parentShape1.Parent is ILine)
                && !(parentShape2.Parent is ILine))
            {
                var canReset1 = false;
                IShape parent1;
                var p1 = GetShapeCenterPoint(line.Start, out canReset1, out parent1);
                if (parent1 == null)
                    return;
                var canReset2 = false;
                IShape parent2;
                var p2 = GetShapeCenterPoint(line.End, out canReset2, out parent2);
                if (parent2 == null)
                    return;

                // Each crossing is where the center-to-center segment p1–p2 meets that parent's
                // outline; an empty result on either side stops the update for both ends.
                var crossPt1 = GeoToolkit.GetCrossPoint(parent1.GetScenePos(), p1, p2);
                var crossPt2 = GeoToolkit.GetCrossPoint(parent2.GetScenePos(), p1, p2);

                if (crossPt1 == ExtendClass.EmptyPoint || crossPt2 == ExtendClass.EmptyPoint)
                    return;

                // An end attached to a port that sits on the canvas has canReset false and keeps
                // its border values.
                if (canReset1)
                    ResetParam(parent1, crossPt1, line.Start);
                if (canReset2)
                    ResetParam(parent2, crossPt2, line.End);
            }
        }

        // 根据新的交点重新计算边角和距离，并更新
        private void ResetParam(IShape parentShape, Point crsPt, IEndPoint ep)
        {
            if (parentShape == ep.AttachElem)
            {
                var p = parentShape as Port;
                if (p != null) // 选中的是端点的父亲
                    return;
                // The endpoint goes to the border the crossing lies on, at half that border's
                // length: a 120 by 60 shape crossed on border 1 gets Distance 30, and on border 0
                // it gets Distance 60.
                var border = parentShape.GetBorderNo(crsPt);
                var distance = parentShape.GetPointDistance(border, crsPt);
                var pts = parentShape.GetScenePos();
                var width = pts[1].X - pts[0].X; // 宽度
                var height = pts[2].Y - pts[1].Y; // 高度
                var distance1 = border == 0 || border == 2 ? width / 2 : height / 2;
                (parentShape.Diagram as IDiagramFun).UpdateValue(ep.Line, ep, new[] { "BorderNo", "Distance" }, new object[] { border, distance1 }, false);
            }
            else // 模块上的端点
            {
                // For an end on a port of a module, the port itself moves to the crossing on the
                // module's border. The line end is then set to the middle of the port's side with
                // the same border number, using the port's own size.
                var p = ep.AttachElem as Port;
                if (p != null)
                {
                    var border = parentShape.GetBorderNo(crsPt);
                    var distance = parentShape.GetPointDistance(border, crsPt);
                    (p.Diagram as IDiagramFun).UpdateValue(p, new[] { "BorderNo", "Distance" }, new object[] { border, distance }, false);
                    var pts = p.GetScenePos();
                    var width = pts[1].X - pts[0].X; // 宽度
                    var height = pts[2].Y - pts[1].Y; // 高度
                    var distance1 = border == 0 || border == 2 ? width / 2 : height / 2;
                    (p.Diagram as IDiagramFun).UpdateValue(ep.Line, ep, new[] { "BorderNo", "Distance" }, new object[] { border, distance1 }, false);
                }
            }
        }

        private Point GetShapeCenterPoint(IEndPoint ep, out bool reSetCompute, out IShape parentShape)
        {
            reSetCompute = false;
            parentShape = null;

            // A null result here leaves parentShape null, which makes DoProcessEndPoint return.
            var shape = ep.AttachElem as IShape;
            if (shape == null)
                return ExtendClass.EmptyPoint;

            var port = ep.AttachElem as Port;
            Point retPt = ExtendClass.EmptyPoint;

            // An end attached to the shape itself, or to a port on the canvas, uses that element's
            // own center. An end on a port that sits on another shape uses the owning shape's
            // center, so the line runs between the modules rather than the ports.
            if (port == null || port.AttachElem is Canvas)
            {
                if (port == null)
                    reSetCompute = true;
                else
                    reSetCompute = false;
                // 计算交点在什么地方
                retPt = shape.GetCenterPoint();
                parentShape = shape;
            }
            else
            {
                reSetCompute = true;
                // If the port has no owner, the empty point and a null parent are returned.
                if (port.AttachElem != null)
                {
                    retPt = (port.AttachElem as IShape).GetCenterPoint();
                    parentShape = port.AttachElem as IShape;
                }
            }

            return retPt;
        }
    }
}
