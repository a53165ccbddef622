/*
 * Defines a found message: a straight message whose source is a small circle endpoint drawn to the
 * left of its target, not a lifeline or activation. Creation places an activation on the target
 * lifeline or activation, then the circle, then the source endpoint, and finally grows the
 * activation's bottom. After a move, the circle is shifted so it stays level with the message end.
 * Conversion to normal, create, delete or reply sorts changes this same instance in place. It
 * rebuilds or replaces the target activation, adjusts lifeline bottoms and lengths, moves the
 * circle, and reports the changed elements to the diagram.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using IElement = MelveRel.DiagramMap.Core.Interface.IElement;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
    ///<summary>
    ///寻找消息
    ///</summary>
    public class FoundMessage : LostMessage
    {
        #region 构造函数
        /// <summary>
        /// Sort a newly created found message starts with; later conversions change it through
        /// ConvertMessageSortAndStyle.
        /// </summary>
        public override MessageSort DefaultMessageSort
        {
            get
            {
                return MessageSort.AsynchCall;
            }
        }

        public FoundMessage()
        {
            
        }
        #endregion

        #region 构造消息


        /// <summary>
        /// Order matters: the target activation is created first, the circle is placed from the
        /// target point, and only then is the source endpoint set. If no circle is created,
        /// SourceElement keeps whatever value the creation parameter already had. The activation is
        /// grown downward after the source exists, and message text positions are reset last.
        /// </summary>
        protected override void CreateEndpointsToLifeline(MsgCreationParam creationParam, Lifeline.Lifeline trgLife)
        {
            //检查激活条是否可创建，返回创建好的激活条
            var targetBar = CreateTargetActivation(creationParam, trgLife);
            //创建虚拟小圆和终点
            var srcBorderPointOfTargetBar = GetCircleEndpointLocation(creationParam.TargetPoint);
            if (CreateCircleEndpoint(srcBorderPointOfTargetBar) is { } csEndpoint) //创建小圆
                creationParam.SourceElement = csEndpoint;
            SetSourceEndpoint(creationParam);
            targetBar?.ExpandBottomCascadinglly(true, true);
            //重置消息书签位置
            ResetAllTextMetasBorderPoints(Diagram, true);
        }

        /// <summary>
        /// 得到小圆的位置
        /// </summary>
        /// <param name="anotherPoint"></param>
        /// <returns></returns>
        protected override Point GetCircleEndpointLocation(Point anotherPoint)
        {
            // The circle sits one default message length plus 16 to the left of the other point
            // and 8 above it. For example, a target at (300, 200) with DefaultMsgLength 100 gives
            // a circle location of (184, 192).
            return new Point(anotherPoint.X - DefaultMsgLength - 16, anotherPoint.Y - 8);
        }

        /// <summary>
        /// 创建消息终点
        /// </summary>
        /// <param name="creationParam"></param>
        /// <returns></returns>
        protected override void CreateEndpoints(MsgCreationParam creationParam)
        {
            // Only lifeline and activation ends get endpoints; an end attached to anything else
            // creates nothing.
            if (End.AttachElem is Lifeline.Lifeline trgLife)
                CreateEndpointsToLifeline(creationParam, trgLife: trgLife);
            else if (End.AttachElem is Activation.Activation trgBar)
                CreateEndpointsToActivation(creationParam, trgBar);
        }

        /// <summary>
        /// Same sequence as the lifeline case, except that message text positions are not reset
        /// here.
        /// </summary>
        protected override void CreateEndpointsToActivation(MsgCreationParam creationParam, Activation.Activation trgBar)
        {
            var targetBar = CreateTargetActivation(creationParam, trgBar);
            var srcBorderPointOfTargetBar = GetCircleEndpointLocation(creationParam.TargetPoint);
            if (CreateCircleEndpoint(srcBorderPointOfTargetBar) is { } csEndpoint) //创建小圆
                creationParam.SourceElement = csEndpoint;
            SetSourceEndpoint(creationParam);
            targetBar?.ExpandBottomCascadinglly(true, true);
        }
        #endregion

        #region 移动结束
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            // Keeps the circle level with the message end after any move. For example, an end at Y
            // 250 with the circle centre at 240 moves the circle down by 10, with no horizontal
            // change.
            var terminal = this.End.GetCrossPoint().Y;
            if (GetSourceElement() is CircleEndpoint circleSrc)
            {
                var csLocation = circleSrc.GetCenterPoint();
                if (terminal != csLocation.Y)
                {
                    circleSrc.MoveElement(0, terminal - csLocation.Y);
                }
            }
        }
        #endregion

        #region 转换消息
        /// <summary>
        /// 转换消息类型
        /// 1.转为：同步调用消息、异步调用消息、异步信号消息
        /// 2.转为创建消息
        /// 3.转为删除消息
        /// 4.转为返回消息
        /// </summary>
        protected override Message Convert(MessageConversionInfo conversionInfo)
        {
            ///转换为普通消息
            switch (conversionInfo.MessageSort)
            {
                // The three call and signal sorts share one path. Any sort not listed leaves the
                // message untouched, and the same instance is returned in every case.
                case MessageSort.SynchCall:
                case MessageSort.AsynchCall:
                case MessageSort.AsynchSignal:
                    ConvertToNormalMessage(conversionInfo);
                    break;
                case MessageSort.CreateMessage:
                    ConvertToCreateMessage(conversionInfo);
                    break;
                case MessageSort.DeleteMessage:
                    ConvertToDeleteMessage(conversionInfo);
                    break;
                case MessageSort.Reply:
                    ConvertToReply(conversionInfo);
                    break;
            }
            return this;
        }

        /// <summary>
        /// 转换为普通消息
        /// </summary>
        /// <param name="conversionInfo"></param>
        protected virtual void ConvertToNormalMessage(MessageConversionInfo conversionInfo)
        {
            // Each converter stops at once when the requested sort equals the current one, so no
            // change notification is sent.
            if (conversionInfo.MessageSort == MessageSort)
                return;
            ConvertMessageSortAndStyle(conversionInfo.MessageSort);
#pragma warning disable CS8600
            var activation = GetTargetElement() as Activation.Activation;
#pragma warning restore CS8600
            //当目标元素为激活条
            if (activation != null)
            {
                // Leaving a delete message clears the delete flag and unfreezes the lifeline
                // bottom so the lifeline can be lengthened again.
                if (activation.IsDeleteActivation)
                {
                    if (activation.IsDeleteActivation) Diagram.UpdateValue(activation, "IsDeleteActivation", false);
                    activation.Lifeline?.ClearFrozenLineBottom(false);
                }

                // A non-normal target activation is swapped for a freshly built normal one at the
                // lifeline X, keeping the message Y. Creation notification is suppressed because
                // NotifyModification below reports the change.
                if (activation.ActivationType != ActivationType.Normal)
                {
                    //创建一个普通的激活条
                    var msgParam = BuildCreationParam();
                    msgParam.TargetElement = activation.Lifeline;
                    msgParam.TargetPoint = new Point(activation.Lifeline.LineX, msgParam.TargetPoint.Y);
                    msgParam.IsNotifyTargetCreation = false;
                    //创建目标激活条
                    var activationNew = CreateTargetActivation(msgParam, activation.Lifeline);
                    if (activationNew != null)
                    {
                        activationNew.Replace(activation);
                        activation = activationNew;
                    }
                }

                UpdateCircleEndpointLocation();  //小点高度用转换前的
                // Lifelines are lengthened only after the circle is moved and the activation
                // replaced, so the new extents are taken into account.
                LifelineExtensions.LengthenLifelines(Diagram);
                MessageExtensions.NotifyModification(Diagram, this, activation, activation.Lifeline);
            }
            else
            {
#pragma warning disable CS8600
                // With a bare lifeline target, the lifeline is restored to its default top and a
                // new activation is made at the source Y, keeping the message horizontal.
                var lifeline = GetTargetElement() as Lifeline.Lifeline;
#pragma warning restore CS8600
                //当目标元素是生命线
                if (lifeline != null)
                {
                    var msgParam = BuildCreationParam();
                    lifeline.RestoreDefaultTopLocation();
                    msgParam.TargetElement = lifeline;
                    msgParam.TargetPoint = new Point(lifeline.LineX, msgParam.SourcePoint.Y);
                    CreateTargetActivation(msgParam, msgParam.TargetElement as Lifeline.Lifeline);
                    UpdateCircleEndpointLocation();
                    LifelineExtensions.LengthenLifelines(Diagram);
                    MessageExtensions.NotifyModification(Diagram, this, lifeline);
                }
                else
                {
                    // Any other target gets no geometry change; only the message itself is
                    // reported.
                    MessageExtensions.NotifyModification(Diagram, (Message)this);
                }
            }
        }


        /// <summary>
        /// Recomputes the circle from the current end point, using the same offsets as
        /// GetCircleEndpointLocation. Every line attached to the circle then has its cached end
        /// points cleared and its text border points reset.
        /// </summary>
        private void UpdateCircleEndpointLocation()
        {
            var circleSrc = GetCircleEndpointLocation(End.GetCrossPoint());
            if (GetSourceElement() is CircleEndpoint circle) //更新小圆位置
            {
                circle.SetLocation(circleSrc);
                foreach (var i in circle.GetLines())
                {
                    i.ClearEndPointPosition();
                    (i as ITextOper).TextMeta.ResetFormBorderPoints(true); //更新信号的位置
                }
            }
        }

        /// <summary>
        /// 转换为创建消息
        /// </summary>
        protected virtual void ConvertToCreateMessage(MessageConversionInfo conversionInfo)
        {
            // Conversion to a create message happens only when the original target is a non-nested
            // activation, its lifeline has no create message yet, and this is the uppermost
            // message on that lifeline. Otherwise nothing changes, not even the sort.
            if (conversionInfo.MessageSort == MessageSort)
                return;
#pragma warning disable CS8600
            var activation = conversionInfo.OriginalTargetElement as Activation.Activation;
#pragma warning restore CS8600
            //当目标元素为激活条
            if (null != activation && !activation.Lifeline.ExistsCreateMessage && !activation.IsNested &&
                this.IsUppermostMessageOnTargetLifeline())
            {
                ConvertMessageSortAndStyle(conversionInfo.MessageSort);
                var life = activation.Lifeline;
                //自顶向下创建：创建消息之前原有的激活条删除
                if (activation.IsDeleteActivation)
                {
                    if (activation.IsDeleteActivation) Diagram.UpdateValue(activation, "IsDeleteActivation", false);
                    life.ClearFrozenLineBottom(false);
                }

                var msgParam = BuildCreationParam();
                msgParam.TargetElement = life;
                //同步激活条的位置
                MoveDownLifeline(msgParam);
                SetTargetEndpoint(msgParam);
                // The flag is raised only while the old activation decides whether it can be
                // removed, so it judges without counting this message. It is cleared again
                // afterwards.
                AboutToBeRemoved = true;
                activation.CouldBeRemoved(this);
                if (activation.AboutToBeRemoved)
                {
                    Diagram.RemoveElement(activation);
                }
                else
                {
                    activation.AfterRemovingMessage(this);
                }

                AboutToBeRemoved = false;
                UpdateCircleEndpointLocation();  //小点高度用转换前的
                LifelineExtensions.LengthenLifelines(Diagram);
                // The activation is included in the notification only if it still exists after the
                // removal step.
                if (!activation.IsDeleted())
                    MessageExtensions.NotifyModification(Diagram, this, activation, life);
                else
                    MessageExtensions.NotifyModification(Diagram, this, life);
            }
        }

        /// <summary>
        /// 转换为删除消息
        /// </summary>
        protected virtual void ConvertToDeleteMessage(MessageConversionInfo conversionInfo)
        {
            if (conversionInfo.MessageSort == MessageSort)
                return;
#pragma warning disable CS8600
            if (conversionInfo.OriginalTargetElement is Activation.Activation activation)
#pragma warning restore CS8600
            {
                // A nested activation, or a lifeline that already has a delete message, blocks the
                // conversion entirely.
                if (activation.IsNested || activation.Lifeline.ExistsDeleteMessage)
                    return;
                ConvertToDeleteMessageWhenTrgIsBar(activation);
            }
            else if (conversionInfo.OriginalTargetElement is Lifeline.Lifeline lifeline)
            {
                if (lifeline.ExistsDeleteMessage)
                    return;
                ConvertToDeleteMessageWhenTrgIsLifeline(lifeline);
            }
        }

        /// <summary>
        /// 转换为删除消息：当消息的目标元素为激活条
        /// </summary>
        /// <param name="trgBar"></param>
        private void ConvertToDeleteMessageWhenTrgIsBar(Activation.Activation trgBar)
        {
            //1.一条线生命线只有一个激活条且该消息是activation上唯一也是最底部的一个消息:activation的huan-> invisibleactivation,激活条高度和消息的位置不用变
            //2.一条线生命线上activation比较多：如果activation不在最底部或者一个线上有多个消息，激活条发生延长，删除消息goto最下部的位置
            ConvertMessageSortAndStyle(MessageSort.DeleteMessage);
            //delete:激活条一直到删除线
            //检查此生命线上是否还有其它激活条，找到位置最低部的
            var frntMsgs = trgBar.Lifeline.GetActivations(true).GetLowermost();
            // The bar is at the lowest position only if it is among the lifeline's lowermost
            // activations and carries exactly one message.
            var isLowestMostLocation = frntMsgs.Contains(trgBar) && trgBar.GetMessages(true).Count == 1;
            var msgPara = BuildCreationParam();
            msgPara.IsNotifyTargetCreation = false;
            var distance = 0.0d;
            // A normal bar in the lowest position keeps the existing target and position. Every
            // other case retargets the lifeline.
            if (!(isLowestMostLocation && trgBar.ActivationType == ActivationType.Normal))
            {
                msgPara.TargetElement = trgBar.Lifeline;
                if (!isLowestMostLocation)
                {
                    // A bar not in the lowest position pushes the delete message 50 below the
                    // lowest activation bottom. For example, a bottom of 400 and a source Y of 300
                    // give a new Y of 450 and a distance of 150.
                    var bottomDistance = frntMsgs.GetLowermostBottom() + 50;
                    distance = bottomDistance - msgPara.SourcePoint.Y;
                    msgPara.SourcePoint = new Point(msgPara.SourcePoint.X, bottomDistance);
                    msgPara.TargetPoint = new Point(trgBar.Lifeline.LineX, bottomDistance);
                }
            }

            var csEndpoint = CreateDeleteTargetActivation(msgPara, trgBar.Lifeline);
            // If no delete target is created, the method returns after the sort and style have
            // already been changed, and no notification is sent.
            if (null == csEndpoint)
                return;
            // A non-zero distance means the source moved, so the source endpoint is told the
            // message was recreated.
            if ((distance != 0) &&
                GetSourceElement() is IMessageEndpoint mtEndpoint)
            {
                mtEndpoint.AfterCreatingMessage(this);
            }

            // A normal bar is replaced only if it has no other use once this message leaves;
            // otherwise it just drops the message. A non-normal bar is always replaced.
            if (ActivationType.Normal == trgBar.ActivationType)
            {
                AboutToBeRemoved = true;
                trgBar.CouldBeRemoved(this);
                if (trgBar.AboutToBeRemoved)
                {
                    csEndpoint.Replace(trgBar);
                }
                else
                {
                    trgBar.AfterRemovingMessage(this);
                }
                AboutToBeRemoved = false;
            }
            else
            {
                csEndpoint.Replace(trgBar);
            }

            ClearEndPointPosition();
            UpdateCircleEndpointLocation(); //小点高度用转换前的
            ///删除消息的目标元素：放在节点的最下端
            csEndpoint.Lifeline.SetFrozenLineBottom(csEndpoint.Center.Y);
            LifelineExtensions.LengthenLifelines(Diagram); //生命线延长
            MessageExtensions.NotifyModification(Diagram, this, csEndpoint, csEndpoint.Lifeline);
        }


        /// <summary>
        /// 转换为删除消息：当消息的目标元素为生命线
        /// </summary>
        /// <param name="trgLife"></param>
        private void ConvertToDeleteMessageWhenTrgIsLifeline(Lifeline.Lifeline trgLife)
        {
            ConvertMessageSortAndStyle(MessageSort.DeleteMessage);
            var msgParam = BuildCreationParam();
            msgParam.TargetElement = trgLife;
            ///移动到最下：参差
            var distance = 0.0d;
            var activations = trgLife.GetActivations(true);
            // If the lifeline already has activations, the delete message goes 50 below the lowest
            // bottom. For example, a bottom of 320 and a source Y of 200 give a Y of 370 and a
            // distance of 170. With no activations, the message stays at the source Y.
            if (activations.Count > 0)
            {
                var bottomDistance = activations.GetLowermost().GetLowermostBottom() + 50;
                distance = bottomDistance - msgParam.SourcePoint.Y;
                msgParam.SourcePoint = new Point(msgParam.SourcePoint.X, bottomDistance);
                msgParam.TargetPoint = new Point(trgLife.LineX, bottomDistance);
            }
            else
            {
                msgParam.TargetPoint = new Point(trgLife.LineX, msgParam.SourcePoint.Y);
            }
            trgLife.RestoreDefaultTopLocation();
            // The source is moved vertically by the same distance before the target is created, so
            // the message stays horizontal.
            if (distance != 0)
            {
                MoveSrcDistanceVer(distance, msgParam.SourceElement);
                if (GetSourceElement() is IMessageEndpoint mtEndpoint)
                {
                    mtEndpoint.AfterCreatingMessage(this);
                }
            }
            var csEndpoint = CreateTargetActivation(msgParam, msgParam.TargetElement as Lifeline.Lifeline);
            if (null != csEndpoint)
            {
                trgLife.SetFrozenLineBottom(csEndpoint.Center.Y);
                // This path reports a creation rather than a modification, and only when the
                // target was created.
                SequenceDiagramToolkit.NotifyCreation(Diagram, this, csEndpoint, csEndpoint.Lifeline);
            }

            // The circle is re-placed even when no delete target was created.
            UpdateCircleEndpointLocation(); //小点高度用转换前的
        }


        /// <summary>
        /// 转换为返回消息
        /// </summary>
        protected virtual void ConvertToReply(MessageConversionInfo conversionInfo)
        {
            if (conversionInfo.MessageSort == MessageSort)
                return;
#pragma warning disable CS8600
            var activation = conversionInfo.OriginalTargetElement as Activation.Activation;
#pragma warning restore CS8600
            //当目标元素为激活条
            if (null != activation && !activation.IsNested)
            {
                ConvertMessageSortAndStyle(MessageSort.Reply);
                // Coming from a delete message, the lifeline bottom is unfrozen before the
                // activation is reshaped.
                if (conversionInfo.OriginalMessageSort == MessageSort.DeleteMessage)
                {
                    activation.Lifeline?.ClearFrozenLineBottom(true);
                }

                // When ExistsMessages(this) is false and there are no nested activations, the old
                // bar is replaced by an invisible activation.
                if (!activation.ExistsMessages(this) && !activation.ExistsNestedActivations())
                {
                    var msgParam = BuildCreationParam();
                    msgParam.IsNotifyTargetCreation = false;
                    msgParam.TargetElement = activation.Lifeline;
                    var activationNew = CreateInvisibleTargetActivation(msgParam, activation.Lifeline);
                    activationNew.Replace(activation);
                    ClearEndPointPosition();
                    LifelineExtensions.LengthenLifelines(Diagram);
                    MessageExtensions.NotifyModification(Diagram, this, activationNew, activationNew.Lifeline);
                }
                else if (activation.ExistsMessages(this) && !activation.ExistsNestedActivations())
                {
                    TruncateBar(activation);
                    MessageExtensions.NotifyModification(Diagram, (Message)this);
                }
                else if (IsBottomAligned(activation))
                {
                    activation.ExpandBottom();
                    LifelineExtensions.LengthenLifelines(Diagram);
                    MessageExtensions.NotifyModification(Diagram, this, activation, activation.Lifeline);
                }
                else
                {
                    MessageExtensions.NotifyModification(Diagram, (Message)this);
                }
            }
            else
            {
#pragma warning disable CS8600
                var lifeline = conversionInfo.OriginalTargetElement as Lifeline.Lifeline;
#pragma warning restore CS8600
                //当目标元素是生命线
                if (null != lifeline)
                {
                    ConvertMessageSortAndStyle(MessageSort.Reply);
                    var msgParam = BuildCreationParam();
                    // A lifeline that was the target of a create message is restored to its
                    // default top before an invisible activation is made at the source Y.
                    if (conversionInfo.OriginalMessageSort == MessageSort.CreateMessage)
                        lifeline.RestoreDefaultTopLocation();
                    msgParam.TargetElement = lifeline;
                    msgParam.TargetPoint = new Point(lifeline.LineX, msgParam.SourcePoint.Y);
                    CreateInvisibleTargetActivation(msgParam, msgParam.TargetElement as Lifeline.Lifeline);
                    UpdateCircleEndpointLocation();
                    LifelineExtensions.LengthenLifelines(Diagram);
                    MessageExtensions.NotifyModification(Diagram, this, lifeline);
                }
            }
        }

        /// <summary>
        /// 尽量放到消息之前的激活条内部
        /// </summary>
        private void TruncateBar(Activation.Activation trgBar)
        {
            // Moves the bar's bottom to this message's end, or just below a reply that the bar
            // sends, and stops if there are no other messages. The first message in location order
            // whose source is this bar decides which case applies.
            var brotherMsgs = trgBar.GetMessages(true, this).SortByLocation();
            if (brotherMsgs.Count == 0)
                return;
            Message anotherMsg = null;
            foreach (var item in brotherMsgs)
            {
                if (item.GetSourceElement() == trgBar)
                {
                    anotherMsg = item;
                    break;
                }
            }
            // In these corner arrays, indexes 2 and 3 are the bottom corners, and only their Y
            // values are changed.
            var corners = ((BaseElement)trgBar).GetScenePos(false);
            var scenePoints = GetScenePos(false);
            // At least two scene points are needed; the last one is the message end.
            if (scenePoints.Length < 2)
                return;
            var self = scenePoints[^1].Y;
            ///可能会触发DesginChanged事件
            if (null == anotherMsg || MessageSort.Reply != anotherMsg.MessageSort)
            {
                //消息插到删除线的下方
                corners[2] = corners[2].WithY(self);
                corners[3] = corners[3].WithY(self);
            }
            else
            {
                ///返回消息
                var corners1 = anotherMsg.GetTargetElement().GetScenePos(false);
                // def is the Y of the bottom-right corner of the reply's target.
                var def = corners1[2].Y; //删除消息，右下角的Y点
                if (self > def)
                {
                    corners[2] = corners[2].WithY(self);
                    corners[3] = corners[3].WithY(self);
                }
                else
                {
                    // If this message is not below that corner, the bottom goes 20 past it. For
                    // example, def 300 and self 280 give a bottom of 320.
                    var def1 = 20;
                    corners[2] = corners[2].WithY(def + def1);
                    corners[3] = corners[3].WithY(def + def1);
                }
            }
            // The new corners are applied through the diagram rather than set on the bar directly.
            Diagram.UpdateBorderPoints(trgBar, corners);
        }
        #endregion
    }
}
