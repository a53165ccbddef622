/*
 * Draws an ellipse filling the bounding rectangle of the shape's screen points, and supplies
 * border-midpoint and half-side measurements for connector placement. Fill and outline can be
 * drawn together or separately. End point positions are inferred by a CircleInfer, created on
 * first access and reused afterwards.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using Avalonia;
using Avalonia.Media;
using System;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class Ellipse1 : ShapeMeta
    {
        private IElementEndPointPositionInfer m_endPointPostionInfer = null;
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            // Created lazily on first read and cached, so every caller shares one instance bound
            // to this shape.
            get { if (m_endPointPostionInfer == null) m_endPointPostionInfer = new CircleInfer(this); return m_endPointPostionInfer; }
        }

        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Avalonia.Media.IBrush brush = null;
            // The brush is used only when filling is on, and the pen only when the border is
            // drawn. With both off, DrawEllipse gets two nulls.
            if (FillPattern.IsFill) brush = FillPattern.FillBrush;
            Avalonia.Media.IPen pen = null;
            if (BorderPattern.IsDraw) pen = BorderPattern.Pen;
            Rect rect = GeoToolkit.GetRect(screenPs);
            context.DrawEllipse(brush, pen, rect);
        }

        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Rect rect = GeoToolkit.GetRect(screenPs);
            context.DrawEllipse(null, BorderPattern.Pen, rect);
        }

        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Rect rect = GeoToolkit.GetRect(screenPs);
            context.DrawEllipse(FillPattern.FillBrush, null, rect);

        }

        /// <summary>
        /// Returns the midpoint of side borderNo: 0 is top, 1 is right, 2 is bottom and 3 is left.
        /// Any other number gives the center, and an empty point list gives EmptyPoint. The
        /// distance argument does not change the result.
        /// </summary>
        public override Point GetDistancePoint(int borderNo, double distance)
        {
            Point[] ps = GetScenePos();
            if (ps.Length == 0) return ExtendClass.EmptyPoint;
            // Center x comes from the top edge and center y from the right edge. Example: corners
            // from (0,0) to (100,50) give (50,25).
            double x1 = (ps[1].X + ps[0].X) / 2;
            double y1 = (ps[2].Y + ps[1].Y) / 2;
            switch (borderNo)
            {
                case 0:
                    return new Point(x1, ps[0].Y);
                case 2:
                    return new Point(x1, ps[2].Y);
                case 1:
                    return new Point(ps[1].X, y1);
                case 3:
                    return new Point(ps[0].X, y1);
            }
            return new Point(x1, y1);
        }

        /// <summary>
        /// Returns half the length of side borderNo, taken from the shape's points only. Other
        /// numbers return 0.
        /// </summary>
        public override int GetPointDistance(int borderNo, Point point)
        {
            Point[] ps = GetScenePos();
            switch (borderNo)
            {
                case 0:
                    // Convert.ToInt32 rounds halves to even. Example: a width of 101 gives 50.5,
                    // which becomes 50.
                    return Convert.ToInt32((ps[1].X - ps[0].X) / 2);
                case 2:
                    return Convert.ToInt32((ps[2].X - ps[3].X) / 2);
                case 1:
                    return Convert.ToInt32((ps[2].Y - ps[1].Y) / 2);
                case 3:
                    return Convert.ToInt32((ps[3].Y - ps[0].Y) / 2);
            }
            return 0;
        }


    }
}
