/*
 * Places rectangular-routed ends on a line element at the perpendicular foot from the given point.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class LineConnRectangularInfer : BaseRectangularInfer
    {
        public LineConnRectangularInfer(IElement ele) : base(ele)
        {
        }


        /// <summary>
        /// GeoToolkit.GetVerticalCrossPoint fills inter, and borderNo is discarded. The result is
        /// whatever point the helper writes.
        /// </summary>
        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            Point[] ps = Element.GetScenePos(false);
            int borderNo;
            Point inter = ExtendClass.EmptyPoint;
            GeoToolkit.GetVerticalCrossPoint(point,ps,out borderNo,out inter);
            return inter;
        }
    }
}
