/*
 * Creates a message between two existing elements and returns null if either end is missing. When
 * EndpointY is not positive, it picks a default vertical position.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class NormalMessageParam : BaseMessageParam
    {
        public override Message? CreateElement(IDiagram dgm)
        {
            IElement? srcElement = dgm.GetElement(SrcID);
            IElement? trgElement = dgm.GetElement(TrgID);
            if(srcElement == null || trgElement == null)
            {
                return null;
            }
            // The default Y is 32 below the bottom of all non-lifeline elements (250 gives 282),
            // or else 32 below the first lifeline's MinAttachementTop. A diagram with neither
            // yields null.
            if (EndpointY <= 0)
            {
                List<IElement> allElement = [.. dgm.GetAllElement(false)];
                IElement[] nonLifelineElements = [.. allElement.Where(s => s is not Lifeline)];
                if (nonLifelineElements.Length > 0)
                {
                    double elementBottom = ((Rect)CommonFun.GetRect(nonLifelineElements)).Bottom;
                    this.EndpointY = elementBottom + 32;
                }
                else
                {
                    IElement[] lifelines = [.. allElement.Where(s => s is Lifeline)];
                    if (lifelines.Length > 0)
                    {
                        this.EndpointY = ((Lifeline)lifelines[0]).MinAttachementTop + 32;
                    }
                    else
                    {
                        return null;
                    }
                }
                // Points are reset only when Y was derived here; a supplied EndpointY leaves
                // Points as the caller set them.
                Points = [new Point(0, EndpointY), new Point(0, EndpointY)];
                //这里不能用相对点坐标描述，否则消息创建对话框里定位会有问题
            }
            Message? item = base.CreateElement(dgm);
            // Text metas are repositioned only when creation returned an element.
            item?.ResetAllTextMetasBorderPoints(dgm, true);
            return item;
        }
    }
}
