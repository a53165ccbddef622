/*
 * Reply message whose source side is backed by an invisible bar and whose target side is backed by
 * a normal bar with automatic nesting off. GetOptimalBottom, IsBottomAligned and GetBarLength
 * decide how far bars extend around the reply. All three rely on OperFunc to detect a reply that
 * directly answers a synchronous call. Conversions to other sorts reach the base class only when
 * both ends sit on activations. BuildConversionInfo first maps those ends back to lifelines or
 * parent bars.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
    public class ReplyMessage : HorizontalMessage
    {
        public override MessageSort DefaultMessageSort => MessageSort.Reply;

        public ReplyMessage() 
        {
            MessageSort = MessageSort.Reply;
        }

        protected override void CreateEndpointsFromActivationToLifeline(Activation.Activation srcBar, Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
        {
            Activation.Activation activation = CreateTargetActivation(creationParam, trgLife);
            srcBar.ExpandBottom();
        }

        protected override void CreateEndpointsFromActivationToActivation(Activation.Activation srcBar, Activation.Activation trgBar, MsgCreationParam creationParam)
        {
            Activation.Activation activation = CreateTargetActivation(creationParam, trgBar);
            srcBar.ExpandBottomCascadinglly(true, true);
            SetSourceEndpoint(creationParam);
        }

        /// <summary>
        /// Source side: an invisible bar whose top is the source point's Y. Target side: a normal
        /// bar whose top is the target Y, with automatic nested insertion turned off.
        /// </summary>
        protected override BarCreationParam BuildActivationCreationParam(MsgCreationParam creationParam, bool isSrc)
        {
            if (isSrc)
                return new BarCreationParam
                {
                    IsSource = true,
                    MessageSort = MessageSort,
                    ActivationType = ActivationType.Invisible,
                    Top = creationParam.SourcePoint.Y,
                    IsNotifyCreation = creationParam.IsNotifySourceCreation,
                };
            return new BarCreationParam
            {
                IsSource = false,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Normal,
                Top = creationParam.TargetPoint.Y,
                IsAutoInsertNestedActivation = false,
                IsNotifyCreation = creationParam.IsNotifyTargetCreation,
            };
        }

        /// <summary>
        /// Suggested bottom for a bar touching this reply. For the start bar: an invisible bar gets
        /// start Y + 10, a bottom-aligned bar gets start Y exactly, and any other gets start Y +
        /// GetBarLength. For example, 200 + 50 gives 250, or 270 when the reply follows a
        /// synchronous call. The end bar gets end Y + 50, and any other bar gets its own top.
        /// </summary>
        public override double GetOptimalBottom(Activation.Activation activation)
        {
            if (Start.AttachElem == activation)
            {
                Point startPos = Start.GetCrossPoint(false, false);
                if (activation.ActivationType == ActivationType.Invisible)
                    return startPos.Y + 10;
                if (IsBottomAligned(activation))
                    return startPos.Y;
                return startPos.Y + GetBarLength();
            }
            if (End.AttachElem == activation)
            {
                Point endPos = End.GetCrossPoint(false, false);
                return endPos.Y + 50;
            }
            return activation.Top;
        }

        /// <summary>
        /// Aligned only when the bar is this reply's normal start bar and no other message lies
        /// between the reply and the bar's bottom. OperFunc then clears the flag for a reply that
        /// answers a synchronous call directly before it.
        /// </summary>
        public override bool IsBottomAligned(Activation.Activation bar)
        {
            bool aligned = bar == Start.AttachElem && bar.ActivationType == ActivationType.Normal &&
                !bar.ExistsMessagesBetween(Start.GetCrossPoint(false, false).Y, bar.Bottom, this);
            if (aligned)
            {
                OperFunc(bar, () => aligned = false);
            }
            return aligned;
        }

        /// <summary>
        /// Runs action only when all of these hold: this reply is last of several location-sorted
        /// messages on the bar; the end is on an activation holding several messages, with this
        /// reply not first there; and the neighbour just before it is the same message on both bars
        /// and is a SynchCall.
        /// </summary>
        private void OperFunc(Activation.Activation bar, Action action)
        {
            List<Message> barTouchMsgs = bar.GetMessages().SortByLocation();
            if (barTouchMsgs.Count > 1) // 一个以上表示bar与bar之间已存在消息
            {
                int myIndex = barTouchMsgs.IndexOf(this);
                if (myIndex == barTouchMsgs.Count - 1)
                {
                    // myIndex equals Count - 1 with Count above 1, so myIndex - 1 is a valid
                    // index.
                    Message lastMsg = barTouchMsgs[myIndex - 1];
                    // Only an end attached to an activation has messages to compare against.
                    if (!(End.AttachElem is Activation.Activation trgBar))
                        return;
                    List<Message> msgsOnTrgBar = trgBar.GetMessages().SortByLocation();
                    if (msgsOnTrgBar.Count > 1)
                    {
                        int preIndex = msgsOnTrgBar.IndexOf(this);
                        // Nothing precedes this reply when it is first on the target bar.
                        if (preIndex < 1)
                            return;
                        Message lastMsgOnTrgBar = msgsOnTrgBar[preIndex - 1];
                        if (lastMsg == lastMsgOnTrgBar && lastMsg.MessageSort == MessageSort.SynchCall)
                        {
                            action();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 50 by default, and 70 when OperFunc matches, giving a longer source bar after a reply to
        /// a synchronous call.
        /// </summary>
        private int GetBarLength()
        {
            int barLength = 50;
            OperFunc(GetSourceElement() as Activation.Activation, 
                ()=> 
                {
                    barLength = 70;
                });
            return barLength;
        }

        /// <summary>
        /// The start may attach only to a lifeline or an activation; the end may also fall on the
        /// canvas.
        /// </summary>
        public override bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement ele, bool isStartEp)
        {
            if (isStartEp)
                return ele is Lifeline.Lifeline || ele is Activation.Activation;
            return ele is Lifeline.Lifeline || ele is Activation.Activation || ele is Canvas;
        }

        public Activation.Activation CreateInvisibleBar(MsgCreationParam creationParam, Lifeline.Lifeline sourceLifeline)
        {
            return CreateSourceActivation(creationParam, sourceLifeline);
        }

        /// <summary>
        /// Every ConvertTo override below forwards to the base class only when this returns true;
        /// otherwise the conversion request is ignored.
        /// </summary>
        protected bool CheckEndpoints()
        {
            return (GetSourceElement() is Activation.Activation && GetTargetElement() is Activation.Activation);
        }

        protected override void ConvertToSynchCall(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToSynchCall(targetMessageTypeId);
            }
        }

        protected override void ConvertToAsynchCall(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToAsynchCall(targetMessageTypeId);
            }
        }

        protected override void ConvertToAsynchSignal(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToAsynchSignal(targetMessageTypeId);
            }
        }

        protected override void ConvertToCreateMessage(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToCreateMessage(targetMessageTypeId);
            }
        }

        protected override void ConvertToDeleteMessage(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToDeleteMessage(targetMessageTypeId);
            } 
        }

        protected override void ConvertToReply(string targetMessageTypeId)
        {
            if (CheckEndpoints())
            {
                base.ConvertToReply(targetMessageTypeId);
            } 
        }

        /// <summary>
        /// Starts from default conversion info and rewrites the ends. An invisible source bar
        /// becomes its lifeline, and a nested target bar becomes its parent bar. A top-level target
        /// bar becomes its lifeline, with the target point on the lifeline's X at the current end
        /// Y.
        /// </summary>
        protected override MessageConversionInfo BuildConversionInfo(string targetTypeId, MessageSort messageSort)
        {
            MessageConversionInfo conversionInfo = BuildDefaultConversionInfo(targetTypeId, messageSort);
            if (GetSourceElement() is InvisibleActivation srcBar)
            {
                conversionInfo.SourceElement = srcBar.Lifeline;
            }
            if (GetTargetElement() is Activation.Activation trgBar)
            {
                if(trgBar.IsNested)
                {
                    conversionInfo.TargetElement = trgBar.ParentActivation;
                }
                else
                {
                    conversionInfo.TargetElement = trgBar.Lifeline;
                    conversionInfo.TargetPoint = new Point(trgBar.Lifeline.LineX, End.GetCrossPoint(false, false).Y);
                }
            }
            return conversionInfo;
        }

        /// <summary>
        /// After a move completes, the source bar's bottom is expanded again. A source that is not
        /// an activation is skipped.
        /// </summary>
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            Activation.Activation srcBar = GetSourceElement() as Activation.Activation;
            srcBar?.ExpandBottom();
        }
    }
}
