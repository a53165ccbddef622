/*
 * Base for polyline messages: it supplies the creation parameters used to rebuild a message and
 * the step that creates and attaches a target activation.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline
{
    public abstract class PolylineMessage : Message
    {
        protected const int DEFAULT_HEIGHT = 25;
        /// <summary>
        /// Returns null unless both ends are attached. Otherwise the target point is the end's
        /// current cross point moved DEFAULT_HEIGHT (25) down; for example, Y 140 becomes 165.
        /// </summary>
        protected override MsgCreationParam GetCreatParam()
        {
            if (Start.AttachElem != null && End.AttachElem != null)
            {
                Point trpPnt = End.GetCrossPoint(false, false);
                return new MsgCreationParam(Start.AttachElem, Start.GetCrossPoint(false, false), false, true,
                    End.AttachElem, new Point(trpPnt.X, trpPnt.Y + DEFAULT_HEIGHT), false, true);
            }
            return null;
        }

        protected override Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation targetActivation, Activation.BarCreationParam barCreationParam)
        {
            Activation.BarCreationResult result = BarExtensions.CreateTargetActivation(targetActivation, barCreationParam);
            if (result.Activation != null)
            {
                creationParam.TargetElement = result.Activation;
                // A bar created directly inside targetActivation snaps the target Y to the new
                // bar's top before the endpoint is placed. A null result is returned without
                // touching creationParam.
                if (targetActivation == result.Activation.ParentActivation)
                    creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, result.Top);
                SetTargetEndpoint(creationParam);
                result.Activation.ExpandBottomCascadinglly(true, true);
            }
            return result.Activation;
        }
    }
}
