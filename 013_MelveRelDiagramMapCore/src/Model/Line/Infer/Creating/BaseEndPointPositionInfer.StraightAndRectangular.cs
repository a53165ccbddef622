/*
 * Creates the two end-point inferrers this partial class exposes, one straight and one
 * rectangular, from the same element; subclasses can replace them through the protected setters.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;

public partial class BaseEndPointPositionInfer:IElementEndPointPositionInfer
{
    public IEndPointPositionInfer StraightInfer { get; protected set; }
    public IRectangularPointInfer RectangularInfer { get; protected set; }

    public BaseEndPointPositionInfer(IElement ele)
    {
        StraightInfer = new BaseStraightInfer(ele);
        RectangularInfer = new BaseRectangularInfer(ele);
    }
}
