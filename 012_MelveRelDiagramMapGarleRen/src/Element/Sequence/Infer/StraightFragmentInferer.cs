/*
 * Places message ends on a fragment's boundary. A finished end gets y from Top plus Distance, and
 * x from GetCrossPointX measured against the element at the other end. A dragged end is clamped
 * into the fragment's vertical span and pushed to the nearer side edge.
 */
using System;
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer
{
    public class StraightFragmentInferer : BaseStraightInfer
    {
        private Fragment.Fragment m_fragment;

        public StraightFragmentInferer(Fragment.Fragment fragment) : base(fragment)
        {
            m_fragment = fragment;
        }

       public override Point GetCrossPoint(IDiagram diagram, IEndPoint ep, bool realValue = true)
        {
            // Without another end, or an element attached to it, x stays 0 rather than lying on
            // the fragment.
            double x = 0;

            IEndPoint another = ep.GetOtherEndPoint();
            if (another != null && another.AttachElem != null)
            {
                x = m_fragment.GetCrossPointX(ep.IsInput, another.AttachElem);

            }

            // Unlike the temp path, y here is not clamped to the fragment's Top and Bottom.
            return new Point(x, m_fragment.Top + ep.Distance);
        }

        public override Point GetTempCrossPoint(IDiagram diagram, IEndPoint tempEndpoint, Point mouseLocation)
        {
            // Non-message lines keep the mouse location as given; a diagonal message revises its
            // endpoint's temp point instead of the mouse location.
            if (tempEndpoint.Line is Message.Message msg)
            {
                if (msg is DiagonalMessage)
                {
                    Point point = tempEndpoint.GetTempPoint();
                    mouseLocation = ReviseTempSourcePoint(point);
                }
                else
                    mouseLocation = ReviseTempSourcePoint(mouseLocation);
            }
            return mouseLocation;
        }

        protected virtual Point ReviseTempSourcePoint(Point tempSrcPt)
        {
            // Y is kept within Top..Bottom, so a point above or below the fragment lands on that
            // edge's height.
            if (tempSrcPt.Y < m_fragment.Top)
                tempSrcPt = tempSrcPt.WithY(m_fragment.Top);
            else if (tempSrcPt.Y > m_fragment.Bottom)
                tempSrcPt = tempSrcPt.WithY(m_fragment.Bottom);

            // Ties go to Left: with Left 10 and Right 110, X 60 is 50 from each and snaps to 10,
            // while X 61 snaps to 110.
            if (Math.Abs(tempSrcPt.X - m_fragment.Left) <= Math.Abs(tempSrcPt.X - m_fragment.Right))
                tempSrcPt = tempSrcPt.WithX(m_fragment.Left);
            else
                tempSrcPt = tempSrcPt.WithX(m_fragment.Right);
            return tempSrcPt;
        }
    }
}
