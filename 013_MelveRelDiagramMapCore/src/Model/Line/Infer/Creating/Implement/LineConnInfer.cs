/*
 * Attaches connector ends to a line element by pairing its straight inferer with its rectangular
 * inferer.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class LineConnInfer : BaseEndPointPositionInfer
    {
        public LineConnInfer(IElement element) : base(element)
        {
            this.StraightInfer=new LineConnStraightInfer(element);
            this.RectangularInfer=new LineConnRectangularInfer(element);
        }

    }
}
