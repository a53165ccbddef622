/*
 * Models a message whose source and target sit on the same lifeline, and manages the activation
 * bars it attaches to. On creation it places the start on a new or existing activation, anchors
 * the end by a vertical offset, and then grows bars so they cover the message. Every ConvertTo
 * request builds a MessageConversionInfo and passes through Convert into either the reply path or
 * the non-reply path. Turning the message into a reply can split the shared bar in two, moving
 * later messages and nested bars onto a new lower bar. Turning a reply back into another sort
 * rejoins the bars it had split. The conversion paths report changed elements through
 * MessageExtensions.NotifyModification.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Reflection.Metadata;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline
{
    public class MessageToSelf : RecursiveMessage
    {
        public MessageToSelf()
        {
        }

        /// <summary>
        /// Whether a nested activation is created at the target follows the diagram's auto-insert
        /// setting rather than a fixed value per message.
        /// </summary>
        protected override bool ShouldCreateNestedTargetActivation => SequenceDiagramToolkit.IsAutoInsertNestedActivation(Diagram);

        /// <summary>
        /// Creates the source bar on the lifeline first and places the end before growing that bar.
        /// If no source bar is returned, the end is still placed but no bar is expanded.
        /// </summary>
        protected override void CreateEndpointsToLifeline(Lifeline.Lifeline srcLife, MsgCreationParam creationParam)
        {
            Activation.Activation srcBar = CreateSourceActivation(creationParam, srcLife);
            SetTargetEndpoint(creationParam);
            if (srcBar == null)
                return;
            srcBar.ExpandBottomCascadinglly(true, true);
        }

        /// <summary>
        /// Anchors the end as an offset from the top of the shape it attaches to. With a target
        /// activation it uses border 1; for example, a target point at Y 180 on a bar whose top is
        /// 120 gives an offset of 60. Otherwise it falls back to the source shape and the start's
        /// border number, so the end lies on the same edge as the start. If neither end is a shape,
        /// the end is left unchanged.
        /// </summary>
        protected override void SetTargetEndpoint(MsgCreationParam creationParam)
        {
            Activation.Activation trgBar = creationParam.TargetElement as Activation.Activation;
            if (trgBar != null)
            {
                double height = creationParam.TargetPoint.Y - trgBar.Top;
                ChangedEndPoint(trgBar, 1, height, false);
            }
            else
            {
                IShape shape = creationParam.SourceElement as IShape;
                if (shape != null)
                {
                    double minus = creationParam.TargetPoint.Y - shape.Top;
                    ChangedEndPoint(shape, Start.BorderNo, minus, false);
                }
            }
        }

        protected override void CreateEndpointsToActivation(Activation.Activation srcBar, MsgCreationParam creationParam)
        {
            SetSourceEndpoint(creationParam);
            Activation.Activation trgBar = CreateTargetActivation(creationParam, srcBar);
            srcBar.ExpandBottomCascadinglly(true, true);
            if (trgBar != null)
            {
                Point[] prePnts = trgBar.GetScenePos();
                Point[] curPnts = GetScenePos();
                // Keeps at least 50 units of target bar below the message's second point. With
                // that point at Y 200 and the bar bottom at 230, both bottom corners (indices 2
                // and 3) move to 250. A bar already ending at 250 or further down is untouched.
                if(curPnts[1].Y + 50 > prePnts[2].Y )
                {
                    prePnts[2] = prePnts[2].WithY(curPnts[1].Y + 50);
                    prePnts[3] = prePnts[3].WithY(prePnts[2].Y);
                    Diagram.UpdateBorderPoints(trgBar, prePnts);
                }
            }
        }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            Activation.Activation srcBar = GetSourceElement() as Activation.Activation;
            if (srcBar != null)
            {
                List<Message> outMessages = srcBar.GetMessages();
                // The end follows only when this message is first in the source bar's message
                // list: it keeps its current X and takes the Y of the new second border point. A
                // message later in the list, or absent from it (index -1), leaves the end where it
                // is.
                int index = outMessages.IndexOf(this);
                if (index == 0)
                    End.SetPoint(new Point(End.GetCrossPoint(false, false).X, newPs[1].Y), false);
            }
        }

        protected override Message Convert(MessageConversionInfo conversionInfo)
        {
            if (MessageSort.Reply == conversionInfo.MessageSort)
                ConvertToReply(conversionInfo);
            else
                ConvertToNonReply(conversionInfo);
            // Returns this same instance, because the sort is changed in place rather than by
            // building a replacement message.
            return this;
        }

        /// <summary>
        /// Each ConvertTo overload wraps the requested sort in default conversion info and sends it
        /// through Convert.
        /// </summary>
        protected override void ConvertToSynchCall(string targetMessageTypeId)
        {
            MessageConversionInfo conversionInfo = BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.SynchCall);
            Convert(conversionInfo);
        }

        protected override void ConvertToAsynchCall(string targetMessageTypeId)
        {
            MessageConversionInfo conversionInfo = BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.AsynchCall);
            Convert(conversionInfo);
        }

        protected override void ConvertToAsynchSignal(string targetMessageTypeId)
        {
            MessageConversionInfo conversionInfo = BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.AsynchSignal);
            Convert(conversionInfo);
        }

        protected override void ConvertToCreateMessage(string targetMessageTypeId) 
        {
        }

        protected override void ConvertToDeleteMessage(string targetMessageTypeId) 
        {
        }

        protected override void ConvertToReply(string targetMessageTypeId)
        {
            MessageConversionInfo conversionInfo = BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.Reply);
            Convert(conversionInfo);
        }

        /// <summary>
        /// Splits or trims the single activation that both ends share, so that the reply marks
        /// where control returns. Nothing happens if the message is already a reply, if either end
        /// is not an activation, if the bar is nested, or if the ends sit on different bars.
        /// </summary>
        protected virtual void ConvertToReply(MessageConversionInfo conversionInfo)
        {
            if (MessageSort.Reply == MessageSort)
                return;
            Activation.Activation trgBar = GetTargetElement() as Activation.Activation;
            if (trgBar == null)
                return;
            Activation.Activation srcBar = GetSourceElement() as Activation.Activation;
            if (srcBar == null)
                return;
            if (trgBar.IsNested || srcBar != trgBar)
                return;
            // The sort and style change here, before the check below. A message with other
            // messages between its ends therefore still becomes a reply, but its bar is left
            // whole.
            ConvertMessageSortAndStyle(conversionInfo.MessageSort);
            double startY = Start.GetCrossPoint(false, false).Y;
            double endY = End.GetCrossPoint(false, false).Y;
            if (srcBar.ExistsMessagesBetween(startY, endY, this))
                return;
            MsgCreationParam creationParam = BuildCreationParam();
            List<Message> upMsgs = srcBar.GetUpperMessages(End.GetCrossPoint(false, false).Y, false, this);
            // With no messages above the end, an invisible source bar is created at the start
            // point and the existing bar's top is expanded, instead of splitting anything.
            if (upMsgs == null || upMsgs.Count == 0)
            {
                CreateSourceInvisibleActivation(creationParam, srcBar.Lifeline);
                srcBar.ExpandTop();
                MessageExtensions.NotifyModification(Diagram, this, srcBar);
            }
            else
            {
                Message anotherMsg = null;

                foreach (Message downMsg in upMsgs)
                {//同起点的消息只能有一个。
                    if (downMsg.GetSourceElement() == srcBar)
                    {
                        anotherMsg = downMsg;
                        break;
                    }
                }
                if (anotherMsg != null)
                {
                    // A preceding synchronous call from this bar must keep a 20-unit margin below
                    // its target bar's bottom (point index 2). Example with that bottom at 300, so
                    // the threshold is 320: a start at 340 truncates at 340. A start at 310 with
                    // an end at 360 truncates at 320. A start at 310 with an end at 315, or a
                    // start exactly at 320, only shrinks the bar to 320 and creates no new bar.
                    if (anotherMsg.MessageSort == MessageSort.SynchCall)
                    {
                        double sendBottom = anotherMsg.GetTargetElement().GetScenePos()[2].Y;
                        double minLength = 20;
                        if (startY > sendBottom + minLength)
                        {
                            TruncateBar(srcBar, trgBar, startY, creationParam);
                        }
                        else if (startY < sendBottom + minLength && endY > sendBottom + minLength)
                        {
                            startY = sendBottom + minLength;
                            TruncateBar(srcBar, trgBar, startY, creationParam);
                        }
                        else
                        {
                            startY = sendBottom + minLength;
                            ShrinkSrcBarToStart(srcBar, startY);
                        }
                    }
                    else
                    {
                        TruncateBar(srcBar, trgBar, startY, creationParam);
                    }
                }
                else
                {
                    TruncateBar(srcBar, trgBar, startY, creationParam);
                }
                MessageExtensions.NotifyModification(Diagram, this);
            }
        }

        /// <summary>
        /// Splits the bar at startY. The upper part is shrunk to end there, and a new target bar is
        /// created on the same lifeline. Messages and nested activations below the creation
        /// parameter's target Y then move onto the new bar before its bottom is expanded. The lower
        /// lists are read after the new bar is created, so they use the target point as it stands
        /// after that call.
        /// </summary>
        private void TruncateBar(Activation.Activation srcBar, Activation.Activation trgBar, double startY, MsgCreationParam creationParam)
        {
            ShrinkSrcBarToStart(srcBar, startY);
            creationParam.TargetElement = srcBar.Lifeline;
            creationParam.IsCreateTargetBar = true;
            Activation.Activation souredTargetBar = CreateTargetActivation(creationParam, trgBar.Lifeline);
            List<Message> lowerMsgs = srcBar.GetLowerMessages(creationParam.TargetPoint.Y);
            List<Activation.Activation> lowerNestedBars = srcBar.GetLowerNestedActivations(creationParam.TargetPoint.Y);
            souredTargetBar.MergeMessages(srcBar, lowerMsgs);
            souredTargetBar.AddNestedActivations(lowerNestedBars);
            souredTargetBar.ExpandBottom();
            MessageExtensions.NotifyModification(Diagram, this, srcBar, souredTargetBar);
        }

        /// <summary>
        /// Only ever moves the bar's bottom up. Both bottom corners (indices 2 and 3) go to startY
        /// when the bar currently ends below it; for example, a bottom at 400 with startY 320
        /// becomes 320. A bottom at or above startY is left alone.
        /// </summary>
        private void ShrinkSrcBarToStart(Activation.Activation srcBar, double startY)
        {
            Point[] prePots = srcBar.GetScenePos();
            if (prePots[2].Y > startY)
            {
                prePots[2] = prePots[2].WithY(startY);
                prePots[3] = prePots[3].WithY(startY);
                Diagram.UpdateBorderPoints(srcBar, prePots);
            }
        }

        /// <summary>
        /// Sort and style change first for any new sort, but bar structure is only touched when the
        /// message is leaving Reply. Leaving DeleteMessage stops right after the style change, with
        /// no notification.
        /// </summary>
        protected virtual void ConvertToNonReply(MessageConversionInfo conversionInfo)
        {
            if (conversionInfo.MessageSort == MessageSort)
                return;
            MessageSort originalMessageSort = MessageSort;
            ConvertMessageSortAndStyle(conversionInfo.MessageSort);
            if (originalMessageSort == MessageSort.DeleteMessage)
                return;
            if (originalMessageSort == MessageSort.Reply)
            {
                Activation.Activation sourceBar = Start.AttachElem as Activation.Activation;
                if (sourceBar != null)
                {
                    Activation.Activation targetBar = End.AttachElem as Activation.Activation;
                    if (targetBar != null)
                    {
                        if (sourceBar != targetBar)//发送端和接收端不是同一行路
                        {
                            // An invisible source bar is absorbed into the target bar: the target
                            // bar grows its top up to the start point, takes this message, and the
                            // invisible bar is removed.
                            if (sourceBar is InvisibleActivation)
                            {
                                targetBar.ExpandTop(Start.GetCrossPoint(false, false).Y, true);
                                targetBar.MergeMessage(sourceBar, this);
                                Diagram.RemoveElement(sourceBar);
                                MessageExtensions.NotifyModification(Diagram, this, targetBar);
                            }
                            else
                            {
                                // For a visible source bar the direction reverses: the source bar
                                // stretches to the target's bottom, takes over its messages, and
                                // the target bar is removed.
                                sourceBar.ExpandBottom(targetBar.Bottom, true);
                                sourceBar.Merge(targetBar);
                                Diagram.RemoveElement(targetBar); //把targetBar的messages移动过来，删除它
                                MessageExtensions.NotifyModification(Diagram, this, sourceBar);
                            }
                        }
                        else
                        {
                            MessageExtensions.NotifyModification(Diagram, this);
                        }
                    }
                }
            }
            else
                MessageExtensions.NotifyModification(Diagram, this);
        }

        /// <summary>
        /// Builds a mandatory invisible source bar whose top is the source point's Y, then switches
        /// off its border drawing through the diagram if that border is drawn. Returns null when
        /// the created activation is not an InvisibleActivation.
        /// </summary>
        protected virtual InvisibleActivation CreateSourceInvisibleActivation(MsgCreationParam creationParam, Lifeline.Lifeline sourceLifeline)
        {
            BarCreationParam barParam = new BarCreationParam
            {
                IsSource = true,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Invisible,
                Top = creationParam.SourcePoint.Y,
                IsMandatory = true,
                IsNotifyCreation = creationParam.IsNotifySourceCreation,
            };
            InvisibleActivation srcBar = CreateSourceActivation(creationParam, sourceLifeline, barParam) as InvisibleActivation;
            if (srcBar != null && srcBar.BorderPattern.IsDraw)
            {
                Diagram.UpdateValue(srcBar, srcBar.BorderPattern, "IsDraw", false, false);
            }
            return srcBar;
        }
    }
}
