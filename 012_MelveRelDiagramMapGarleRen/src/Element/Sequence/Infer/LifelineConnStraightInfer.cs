/*
 * Computes where message ends touch a lifeline. A finished end sits on the lifeline's vertical
 * line (LineX), at Top plus the end's Distance. An end being dragged snaps to that line at the
 * pointer's height. In both cases y is raised to MinAttachementTop when smaller, except for the
 * outgoing end of a create message.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class LifelineConnStraightInfer : BaseStraightInfer
    {
        private readonly Lifeline.Lifeline m_lifeline;

        public LifelineConnStraightInfer(Lifeline.Lifeline ele) : base(ele)
        {
            m_lifeline = ele;
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // Lines that are not messages get the point back unchanged.
            if (tempEp.Line is MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message msg)
            {
                // A diagonal message ignores the passed point and revises the endpoint's own temp
                // point instead; any other message revises the pointer point.
                if (msg is DiagonalMessage)
                {
                    Point ptTemp = tempEp.GetTempPoint();
                    point = ReviseTempSourcePoint(ptTemp);
                }
                else
                    point = ReviseTempSourcePoint(point);
            }
            return point;
        }

        protected virtual Point ReviseTempSourcePoint(Point tempSrc)
        {
            // X always comes from LineX, so the horizontal position of the input point is dropped.
            double x = m_lifeline.LineX;
            double y = tempSrc.Y;
            if (y < m_lifeline.MinAttachementTop)
                y = m_lifeline.MinAttachementTop;
            return new Point(x, y);
        }

        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // Distance is an offset from the lifeline top, e.g. Top 100 and Distance 20 give y
            // 120.
            double y = m_lifeline.Top + ep.Distance;
            if (ep.Line is Message.Message msg && msg.MessageSort == MessageSort.CreateMessage)
            {
                // Only the non-input end of a create message with an element at its other end
                // takes its x from GetCrossPointX. It returns early, skipping the
                // MinAttachementTop clamp; every other case falls through.
                if (!ep.IsInput)
                {
                    IElement another2 = ep.GetOtherEndPoint()?.AttachElem;
                    if (another2 != null)
                    {
                        double x = m_lifeline.GetCrossPointX(ep.IsInput, another2);
                        return new Point(x, y);
                    }
                }
            }

            // e.g. y 120 with MinAttachementTop 150 becomes 150.
            if (y < m_lifeline.MinAttachementTop)
                y = m_lifeline.MinAttachementTop;

            return new Point(m_lifeline.LineX, y);
        }
    }

    public class LifelineConnRectangularInfer : BaseRectangularInfer
    {
        public LifelineConnRectangularInfer(Lifeline.Lifeline ele) : base(ele)
        {
        }
    }
}
