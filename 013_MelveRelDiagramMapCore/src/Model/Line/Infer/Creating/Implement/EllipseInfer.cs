/*
 * Marked obsolete; joins the ellipse's straight and rectangular inferers onto the base position
 * inferer.
 */
using MelveRel.DiagramMap.Core.Interface;
using System;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    [Obsolete]
    public class EllipseInfer:BaseEndPointPositionInfer
    {
        public EllipseInfer(IElement ele) : base(ele)
        {
            StraightInfer = new EllipseConnStraightInfer(ele);
            RectangularInfer = new EllipseConnRectangularInfer(ele);
        }
    }
}
