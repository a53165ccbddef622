using System;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;

namespace MelveRel.DiagramMap.GarleRen.Element.Communication
{
    /// <summary>
    /// A connector of a communication diagram from an element to itself, drawn as a loop with
    /// rounded corners over the element's top border. Messages on it (CommunicationMsg) are
    /// recursive messages and are placed from the loop's base point.
    /// </summary>
    public class CommunicationSelfMsg : LineMeta
    {
        /// <summary>
        /// Height of a new loop above the element, and the largest width between its two ends.
        /// </summary>
        private int m_loopHeight = 30;
        private int m_loopWidth = 40;

        public CommunicationSelfMsg()
        {
            LineType = LineType.curve;
            IsRoundedCorner = true;
        }

        /// <summary>
        /// A loop created without bends, e.g. by clicking the same element twice, gets its two
        /// ends on the element's top border and two bends above them.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (Points.Length == 0) FormLoop();
        }

        /// <summary>
        /// The point messages on this loop are placed from: midway between the loop's two ends,
        /// at the height of its start. For example, ends (100,50) and (140,50) give (120,50).
        /// </summary>
        internal Point GetMessageBasePoint()
        {
            var pts = GetScenePos();
            if (pts.Length < 2) return ExtendClass.EmptyPoint;
            return new Point((pts[0].X + pts[^1].X) / 2, pts[0].Y);
        }

        private void FormLoop()
        {
            if (Start.AttachElem is not IShape shape || End.AttachElem != shape) return;
            var rect = shape.GetSceneRectangle();
            if (rect.Width <= 0) return;
            // The ends sit either side of the top border's middle, at most a quarter of the width
            // away from it: a 200 wide element gives ends 20 left and right of its middle.
            double half = Math.Min(m_loopWidth / 2.0, rect.Width / 4);
            double x1 = rect.Center.X - half;
            double x2 = rect.Center.X + half;
            double top = rect.Top - m_loopHeight;
            Diagram.UpdateValue(this, Start, new string[] { "BorderNo", "Distance" }, new object[] { 0, x1 - rect.Left });
            Diagram.UpdateValue(this, End, new string[] { "BorderNo", "Distance" }, new object[] { 0, x2 - rect.Left });
            Start.SetPoint(ExtendClass.EmptyPoint);
            End.SetPoint(ExtendClass.EmptyPoint);
            Diagram.UpdateBorderPoints(this, new Point(x1, top), new Point(x2, top));
            ResetAllTextMetasBorderPoints(Diagram, true);
        }
    }
}
