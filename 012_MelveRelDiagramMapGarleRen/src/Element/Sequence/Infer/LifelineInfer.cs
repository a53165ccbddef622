/*
 * Gives a lifeline its endpoint placement by pairing its straight and rectangular inferers, both
 * built on the same lifeline.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class LifelineInfer : BaseEndPointPositionInfer
    {
        public LifelineInfer(Lifeline.Lifeline ele) : base(ele)
        {
            this.StraightInfer = new LifelineConnStraightInfer(ele);

            this.RectangularInfer = new LifelineConnRectangularInfer(ele);
        }
    }
}
