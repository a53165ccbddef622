/*
 * Creates a message that needs only a source element. When EndpointY is not positive, it computes
 * a default Y the same way as the two-ended message.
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
    /// <summary>
    /// 递归Message
    /// </summary>
    public class RecursiveMessageParam : BaseMessageParam
    {
        public override Message? CreateElement(IDiagram dgm)
        {
            IElement? srcElement = dgm.GetElement(SrcID);
            if(srcElement == null)
            {
                return null;
            }
            // Default Y: the bottom of all non-lifeline elements plus 32, or else the first
            // lifeline's MinAttachementTop plus 32; no elements at all means no message. Points
            // are rewritten below either way.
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
            }
            //这里不能用相对点坐标描述，否则消息创建对话框里定位会有问题
            Points = [new Point(0, EndpointY), new Point(0, EndpointY)];
            Message? item = base.CreateElement(dgm);
            // Text metas are reset only when an element came back.
            item?.ResetAllTextMetasBorderPoints(dgm, true);
            return item;
        }
    }
}
