/*
 * A horizontal message of sort CreateMessage that must end on a lifeline. The end is accepted only
 * on a lifeline that has no create message yet, at or above the first of its attached elements.
 * During creation the target lifeline is shifted vertically toward the source Y, and the target
 * point is placed on the lifeline's near edge at that Y. When converted to another type, the
 * message puts the target lifeline back at its default top and redirects the conversion target.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
    /// <summary>
    /// 相当于一条水平消息。
    /// </summary>
    public class CreateMessage : HorizontalMessage
    {
        public override MessageSort DefaultMessageSort => MessageSort.CreateMessage;

        public CreateMessage()
        {
            MessageSort = MessageSort.CreateMessage;
        }

        /// <summary>
        /// From a lifeline, a source activation is created before the target. From an activation or
        /// the canvas, only the target is created.
        /// </summary>
        protected override void CreateEndpointsFromLifelineToLifeline(Lifeline.Lifeline srcLife,
            Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
        {
            CreateSourceActivation(creationParam, srcLife);
            CreateTarget(creationParam, trgLife);
        }

        protected virtual void CreateTarget(MsgCreationParam creationParam, Lifeline.Lifeline trgLife)
        {
            // The lifeline is moved and the target point computed before SetTargetEndpoint, which
            // uses that point.
            MoveDownLifeline(creationParam, trgLife);
            SetTargetEndpoint(creationParam);
        }

        protected virtual void MoveDownLifeline(MsgCreationParam creationParam, Lifeline.Lifeline trgLife)
        {
            var sourceY = creationParam.SourcePoint.Y;
            // The shift is sourceY minus MiddleY. Example: source Y 200 and MiddleY 150 move the
            // lifeline by 50.
            var dstMove = sourceY - trgLife.MiddleY;
            trgLife.MoveVertically(dstMove, true);
            // A source at or left of the lifeline's line ends on the Left edge, and otherwise on
            // the Right edge. The target keeps sourceY, so the message stays horizontal.
            if (creationParam.SourcePoint.X <= trgLife.LineX)
                creationParam.TargetPoint = new Point(trgLife.Left, sourceY);
            else
                creationParam.TargetPoint = new Point(trgLife.Right, sourceY);
        }

        protected override void CreateEndpointsFromActivationToLifeline(Activation.Activation srcBar,
            Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
        {
            CreateTarget(creationParam, trgLife);
        }

        protected override void CreateEndpointsFromCanvasToLifeline(Canvas srcCanvas, Lifeline.Lifeline trgLife,
            MsgCreationParam creationParam)
        {
            CreateTarget(creationParam, trgLife);
        }

        /// <summary>
        /// The start may lie on a lifeline or an activation. The end must lie on a lifeline that
        /// passes AllowCreateMsg.
        /// </summary>
        public override bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement ele, bool isStartEp)
        {
            if (isStartEp)
                return ele is Lifeline.Lifeline || ele is Activation.Activation;
            if (!(ele is Lifeline.Lifeline lifeline)) return false;
            return AllowCreateMsg(lifeline, clickedScenePt);
        }

        /// <summary>
        /// 创建结束端点时，结束端点只允许拖拽至生命线图元上具有标签和构造型的位置
        /// </summary>
        private bool AllowCreateMsg(Lifeline.Lifeline lifeline, Point mouseScenePt)
        {
            // A lifeline accepts at most one create message.
            if (lifeline.ExistsCreateMessage) return false;
            var elements = lifeline.GetAttachElement(false);
            if (elements.Count > 0)
            {
                // After sorting with ElementYComparer, the first element's first scene position is
                // the limit, and the mouse must be at or above its Y. A lifeline with no attached
                // elements accepts any point. An empty position array rejects the point.
                elements.Sort(new ElementYComparer());
                var associatedScenePositions = elements[0].GetScenePos(false);
                if (associatedScenePositions.Length != 0)
                    if (mouseScenePt.Y <= associatedScenePositions[0].Y)
                        return true;
            }
            else
                return true;

            return false;
        }

        /// <summary>
        /// 获取该消息依附的激活块最低的位置
        /// </summary>
        public override double GetOptimalBottom(Activation.Activation activation)
        {
            // Keeps the activation 50 below the attached endpoint; for example, a cross Y of 300
            // gives 350. If neither end is attached, the result is the activation's Top.
            if (Start.AttachElem == activation) return Start.GetCrossPoint().Y + 50;
            if (End.AttachElem == activation) return End.GetCrossPoint().Y + 50;
            return activation.Top;
        }

        protected override MessageConversionInfo BuildConversionInfo(string targetTypeId, MessageSort messageSort)
        {
            var info = BuildDefaultConversionInfo(targetTypeId, messageSort);
            if (GetTargetElement() is Lifeline.Lifeline target)
            {
                //恢复生命线的出厂设置的默认纵向位置。
                var upward = target.Top - target.FixedTop;
                // Top minus FixedTop is read before the restore resets Top. Example: Top 180 and
                // FixedTop 100 give 80, and an End.Distance of 20 is updated to 100.
                target.RestoreDefaultTopLocation();
                var increment = End.Distance + upward;
                Diagram.UpdateValue(this, End, "Distance", increment, false);
                info.TargetPoint = new Point(target.LineX, info.SourcePoint.Y);
            }
            else if (GetTargetElement() is Activation.Activation activation)
            {
                // The nested case only redirects the target to the parent activation and keeps the
                // target point set by the constructor.
                if (activation.IsNested) //目标端点依附状态为激活块，该消息是嵌套块消息。
                {
                    info.TargetElement =
                        activation.ParentActivation; //记录了该激活块的父激活块，该消息由目标激活块自动转换。						
                }
                else //目标端点依附状态为激活块，该消息为非嵌套块消息。
                {
                    // The non-nested case redirects the target to the activation's lifeline at its
                    // line X, keeping the current end Y.
                    info.TargetElement = activation.Lifeline; //记录了目标激活块的生命线，需转换为连接生命线的消息。						
                    info.TargetPoint = new Point(activation.Lifeline.LineX, End.GetCrossPoint().Y);
                }
            }

            return info;
        }
    }
}
