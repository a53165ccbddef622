/*
 * Endpoint inference for text elements: sets the straight and the rectangular strategies to their
 * text-specific implementations, both built on the same element.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

public class TextInfer : BaseEndPointPositionInfer
{
    public TextInfer(IElement ele) : base(ele)
    {
        StraightInfer = new TextStraightInfer(ele);
        RectangularInfer = new TextRectangularInfer(ele);
    }
   
}
