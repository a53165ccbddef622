/*
 * Wires the port's straight and rectangular inferers into the base position inferer for the same
 * element.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class PortInfer:BaseEndPointPositionInfer
    {
        public PortInfer(IElement ele) : base(ele)
        {
            this.StraightInfer=new PortConnStraightInfer(ele);
            this.RectangularInfer=new PortConnRectangularInfer(ele);
        }
    }
}
