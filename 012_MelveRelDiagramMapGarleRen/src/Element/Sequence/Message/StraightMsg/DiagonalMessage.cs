/*
 * Implements a sequence-diagram message whose two ends may sit at different heights, and which can
 * be converted in place into other message sorts. Convert picks a ConvertTo* method from the
 * requested MessageSort. Each of those restyles the message through ConvertMessageSortAndStyle and
 * builds a MsgCreationParam. It then creates, replaces or removes activation bars on the target
 * lifeline, lengthens the lifelines and reports the touched elements to the diagram. The delete
 * conversions push both ends below the lowest activations, move the source by the same delta and
 * freeze the lifeline bottom at the delete bar's centre. The AboutToBeRemoved flag is raised only
 * around CouldBeRemoved checks and cleared right after.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
    /// <summary>
    /// A message whose its source point and target point can be different in y-coordinate.
    /// </summary>
    public class DiagonalMessage : Message
    {
        public DiagonalMessage()
            : base()
        {
        }

        /// <inheritdoc/>
        public override Point ReviseMousePointWhenTempDraw(Point scenePt)
        {
            // Without a start endpoint the pointer position is returned unchanged.
            if (Start != null)
            {
                Point startPoint = Start.GetTempPoint();
                // Clamps the pointer so the temporary target never rises above the start. With the
                // start at Y=120, a pointer at Y=90 becomes Y=120, while one at Y=150 is kept.
                if (scenePt.Y < startPoint.Y)
                    scenePt = scenePt.WithY(startPoint.Y);
            }

            return scenePt;
        }

        /// <inheritdoc/>
        protected override Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation trgActivation, BarCreationParam activationCreationParam)
        {
            // The result carries the new activation, if any, and its top Y, which is used below.
            Activation.BarCreationResult result = trgActivation.CreateTargetActivation(activationCreationParam);

            // When no activation is produced, no endpoint is set and null is returned.
            if (result.Activation != null)
            {
                creationParam.TargetElement = result.Activation;

                // The target point is snapped to the new bar's top only when the new bar is a
                // direct child of trgActivation; X is kept.
                if (trgActivation == result.Activation.ParentActivation)
                    creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, result.Top);

                // Runs after TargetElement and TargetPoint are updated, so the endpoint attaches
                // to the new bar at the adjusted point.
                SetTargetEndpoint(creationParam);

                // 扩展上级
                result.Activation.ExpandBottomCascadinglly(true, true);

                return result.Activation;
            }

            return null;
        }

        /// <inheritdoc/>
        protected override void CreateEndpointsCompleted()
        {
            // The base runs first so Start and End are attached before UpdateStartBar reads their
            // bars.
            base.CreateEndpointsCompleted();

            // Passing true means only the lengthening branch of UpdateStartBar can apply here.
            UpdateStartBar(true);
        }

        /// <summary>
        /// Works only when both ends are attached to activations. It reads scene border points and
        /// treats the last two as the bottom edge. With beyondEndBar true and the start bar ending
        /// higher, the start bottom moves to 20 below the end bottom: end bottom 300 gives start
        /// bottom 320. With false and the start bar ending lower, the start bar takes the end bar's
        /// height between points 1 and 2. For example, end points at 100 and 180 give 80, so a
        /// start point 1 at 150 puts points 2 and 3 at 230.
        /// </summary>
        private void UpdateStartBar(bool beyondEndBar)
        {
            if (Start is IAttach attach1
            && attach1.AttachElem is Activation.Activation startBar
            && End is IAttach attach2
            && attach2.AttachElem is Activation.Activation endBar)
            {
                Point[] startPoints = startBar.GetScenePos(false);
                Point[] endPoints = endBar.GetScenePos(false);

                if (startPoints[^1].Y < endPoints[^1].Y
                    && beyondEndBar)
                {
                    startPoints[^1] = startPoints[^1].WithY(endPoints[^1].Y + 20);
                    startPoints[^2] = startPoints[^2].WithY(startPoints[^1].Y);

                    // The new corner points are applied through the diagram rather than on the bar
                    // directly.
                    Diagram.UpdateBorderPoints(startBar, startPoints);
                }
                else if (startPoints[^1].Y > endPoints[^1].Y
                    && !beyondEndBar)
                {
                    var diff = endPoints[2].Y - endPoints[1].Y;
                    startPoints[2] = startPoints[2].WithY(startPoints[1].Y + diff);
                    startPoints[3] = startPoints[3].WithY(startPoints[2].Y);

                    Diagram.UpdateBorderPoints(startBar, startPoints);
                }
            }
        }

        /// <inheritdoc/>
        protected override Message Convert(MessageConversionInfo conversionInfo)
        {
            // Asking for the current sort returns at once with no side effects.
            if (conversionInfo.MessageSort == MessageSort)
                return this;

            // Each branch mutates this message, and the same instance is returned. Sorts not
            // listed leave it untouched.
            switch (conversionInfo.MessageSort)
            {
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
                default:
                    break;
            }

            return this;
        }

        #region Convert

        /// <summary>
        /// Convert to a message whose its start and end points are on lifelines.
        /// </summary>
        /// <param name="conversionInfo"></param>
        protected virtual void ConvertToNormalMessage(MessageConversionInfo conversionInfo)
        {
            // update info
            ConvertMessageSortAndStyle(conversionInfo.MessageSort);
            ResetSrcBarLength(conversionInfo.MessageSort);

            // create or update target activation
            if (conversionInfo.OriginalTargetElement is Activation.Activation bar)
            {
                // A delete bar being retargeted loses its delete flag, and the lifeline's frozen
                // bottom, set during delete conversion, is cleared.
                if (bar.IsDeleteActivation)
                {
                    if (bar.IsDeleteActivation)
                    {
                        Diagram.UpdateValue(bar, nameof(Activation.Activation.IsDeleteActivation), false);
                    }

                    bar.Lifeline?.ClearFrozenLineBottom(false);
                }

                // Any bar whose type is not Normal is swapped for a new activation created on the
                // same lifeline at the current target Y, with X snapped to the lifeline's LineX.
                if (bar.ActivationType != ActivationType.Normal)
                {
                    var creationParam = BuildCreationParam();
                    creationParam.TargetElement = bar.Lifeline;
                    creationParam.TargetPoint = new(bar.Lifeline.LineX, creationParam.TargetPoint.Y);
                    // Creation is not announced here; the NotifyModification call at the end
                    // reports the bar and its lifeline.
                    creationParam.IsNotifyTargetCreation = false;
                    Activation.Activation newActivation = CreateTargetActivation(creationParam, bar.Lifeline);
                    if (newActivation != null)
                    {
                        // If creation fails, the old bar stays and is still the one reported.
                        newActivation.Replace(bar);

                        bar = newActivation;
                    }
                }

                LifelineExtensions.LengthenLifelines(Diagram);

                MessageExtensions.NotifyModification(Diagram, this, bar, bar.Lifeline);
            }
            else if (conversionInfo.OriginalTargetElement is Lifeline.Lifeline lifeline)
            {
                var creationParam = BuildCreationParam();

                // A lifeline target gets its default top back before the new bar is placed on it.
                lifeline.RestoreDefaultTopLocation();

                creationParam.TargetElement = lifeline;
                // The target Y is copied from the source point, so the resulting message is
                // horizontal.
                creationParam.TargetPoint = new(lifeline.LineX, creationParam.SourcePoint.Y);
                CreateTargetActivation(creationParam, lifeline);

                LifelineExtensions.LengthenLifelines(Diagram);

                MessageExtensions.NotifyModification(Diagram, this, lifeline);
            }
            else
            {
                // For any other target, only the restyled message is reported.
                MessageExtensions.NotifyModification(Diagram, this);
            }
        }

        /// <summary>
        /// Convert to create message.
        /// </summary>
        protected virtual void ConvertToCreateMessage(MessageConversionInfo conversionInfo)
        {
            // only convert when the target is a top-level activation and this is the uppermost message on the target lifeline.
            if (End is IAttach attach2
                && attach2.AttachElem is Activation.Activation bar
                && !bar.IsNested
                && this.IsUppermostMessageOnTargetLifeline())
            {
                // update info
                ConvertMessageSortAndStyle(conversionInfo.MessageSort);
                // The sort and style are already changed at this point, so the null-lifeline
                // return below leaves the restyle in place without moving anything.
                ResetSrcBarLength(conversionInfo.MessageSort);

                Lifeline.Lifeline lifeline = bar.Lifeline;
                if (lifeline == null)
                {
                    return;
                }

                // A delete bar loses its delete flag and the lifeline's frozen bottom is cleared,
                // mirroring the delete conversion.
                if (bar.IsDeleteActivation)
                {
                    Diagram.UpdateValue(bar, nameof(Activation.Activation.IsDeleteActivation), false);
                    lifeline.ClearFrozenLineBottom(false);
                }

                MsgCreationParam creationParam = BuildCreationParam();
                creationParam.TargetElement = lifeline;

                // move the target lifeline down to make room for the create message
                MoveDownLifeline(creationParam);

                // update the target bar to make it collide with the create message
                SetTargetEndpoint(creationParam);

                // The flag is true only while the bar decides, through CouldBeRemoved, whether it
                // should go. The bar is then either removed from the diagram or told through
                // AfterRemovingMessage, and the flag is cleared.
                AboutToBeRemoved = true;
                bar.CouldBeRemoved(this);
                if (bar.AboutToBeRemoved)
                {
                    Diagram.RemoveElement(bar);
                }
                else
                {
                    bar.AfterRemovingMessage(this);
                }
                AboutToBeRemoved = false;

                LifelineExtensions.LengthenLifelines(Diagram);

                // The bar is included in the notification only if it still exists after the
                // removal check.
                if (!bar.IsDeleted())
                {
                    MessageExtensions.NotifyModification(Diagram, this, bar, lifeline);
                }
                else
                {
                    MessageExtensions.NotifyModification(Diagram, this, lifeline);
                }
            }
        }

        /// <summary>
        /// Nested bars, bars without a lifeline and lifelines that already have a delete message
        /// are left fully unchanged, including the style. Other target kinds are ignored as well.
        /// </summary>
        protected virtual void ConvertToDeleteMessage(MessageConversionInfo conversionInfo)
        {
            if (conversionInfo.OriginalTargetElement is Activation.Activation bar)
            {
                if (bar.IsNested
                    || bar.Lifeline == null
                    || bar.Lifeline.ExistsDeleteMessage)
                {
                    return;
                }

                ConvertToDeleteMessageWhenTrgIsBar(bar);
            }
            else if (conversionInfo.OriginalTargetElement is Lifeline.Lifeline lifeline)
            {
                if (lifeline.ExistsDeleteMessage)
                {
                    return;
                }

                ConvertToDeleteMessageWhenTrgIsLifeline(lifeline);
            }
        }

        /// <summary>
        /// Restyles first, then decides whether the ends must drop below the lowest activations. It
        /// creates a delete bar on the lifeline, moves the source, and replaces or keeps the old
        /// target bar. Finally it freezes the lifeline bottom at the delete bar's centre.
        /// </summary>
        private void ConvertToDeleteMessageWhenTrgIsBar(Activation.Activation trgBar)
        {
            if (trgBar != null && trgBar.Lifeline != null)
            {
                // update info
                ConvertMessageSortAndStyle(MessageSort.DeleteMessage);

                // The lowermost set is taken from all activations on the target lifeline, since
                // the call passes true.
                List<Activation.Activation> lowermost = trgBar.Lifeline.GetActivations(true).GetLowermost();

                // check if the target activation is the lowermost.
                bool isTrgBarLowermostBar = lowermost.Contains(trgBar); // 注意，不能比较底部y坐标，因为可能存在多个是嵌套的，利用这种方法判断会失败。

                MsgCreationParam creationParam = BuildCreationParam();
                creationParam.TargetElement = trgBar.Lifeline; 
                creationParam.IsNotifyTargetCreation = false;

                double deltaY = 0;
                // Only when the target bar is not among the lowermost are the end points pushed
                // down; otherwise deltaY stays 0 and the source is not moved.
                if (!isTrgBarLowermostBar)
                {
                    // move the source end moveable downwards to insert a horizontal delete message
                    deltaY = UpdateEndpointLocation(creationParam, lowermost);
                }

                // build a delete activation
                Activation.Activation deleteActivation = CreateDeleteTargetActivation(creationParam, trgBar.Lifeline);
                // Returning here keeps the new style but does not move the source, because
                // UpdateSourceEndpoint runs only after a delete bar exists.
                if (deleteActivation == null) return;

                // when update location of the endpoints of the delete message, when didn't replace the target activation.
                if (!isTrgBarLowermostBar)
                {
                    // update the source endpoint location to make it overlap this message.
                    UpdateSourceEndpoint(deltaY, creationParam);
                }

                // replace the target activation with the delete activation
                if (trgBar.ActivationType == ActivationType.Normal)
                {
                    AboutToBeRemoved = true;
                    trgBar.CouldBeRemoved(this);
                    if (trgBar.AboutToBeRemoved)
                    {
                        deleteActivation.Replace(trgBar);
                    }
                    else
                    {
                        trgBar.AfterRemovingMessage(this);
                    }
                    AboutToBeRemoved = false;
                }
                else
                {
                    deleteActivation.Replace(trgBar);
                }

                // The frozen lifeline bottom is set to the delete bar's centre Y.
                deleteActivation?.Lifeline?.SetFrozenLineBottom(deleteActivation.GetCenterPoint().Y);

                // force redraw, otherwise the straight message dose not adjust the route automatically.
                BeforeUpdatingRoutePoints();

                LifelineExtensions.LengthenLifelines(Diagram);

                // refresh the canvas to highlight the changed elements
                MessageExtensions.NotifyModification(Diagram, this, deleteActivation, deleteActivation.Lifeline);
            }
        }

        /// <summary>
        /// Clears the cached end positions, so the route is worked out again from where the ends
        /// are now attached.
        /// </summary>
        private void BeforeUpdatingRoutePoints()
        {
            // Clearing the cached positions makes the next route update read the ends from their
            // current attachments.
            ClearEndPointPosition();
        }

        /// <summary>
        /// 更新源端点的位置
        /// </summary>
        /// <param name="deltaY"></param>
        /// <param name="creationParam"></param>
        private void UpdateSourceEndpoint(double deltaY, MsgCreationParam creationParam)
        {
            // A zero delta skips both the move and the AfterCreatingMessage call.
            if (deltaY == 0) return;

            // Both branches move the source; only an IMessageEndpoint source is also told about
            // this message afterwards.
            if (creationParam.SourceElement is IMessageEndpoint endpoint)
            {
                MoveSourceVertically(deltaY, creationParam.SourceElement);
                endpoint.AfterCreatingMessage(this);
            }
            else
            {
                MoveSourceVertically(deltaY, creationParam.SourceElement);
            }
        }

        /// <summary>
        /// Move the source moveable downwards to insert a horizontal delete message
        /// </summary>
        private void MoveSourceVertically(double deltaY, IElement element)
        {
            if (deltaY == 0) return;

            // A null element is skipped by the null-conditional call.
            element?.MoveElement(new Point(0, deltaY));
        }

        /// <summary>
        /// Computes a downward shift so both ends clear 50 below the lowest bottoms, and returns
        /// the larger of the two gaps. With a source at Y=200 and the source lifeline's lowest
        /// bottom at 260, gap2 is 110. With a target at Y=200 and the lowermost bottom at 300, gap1
        /// is 150. The shift is 150, and both Ys become 350. The result is negative when both ends
        /// already sit more than 50 lower. TargetElement must be a Lifeline, because its LineX is
        /// read.
        /// </summary>
        private double UpdateEndpointLocation(MsgCreationParam creationParam, IEnumerable<Activation.Activation> lowermost)
        {
            // 距离源端点最近的嵌套上的最高的活动条的底部距离信息
            double gap2 = 0;
            if (creationParam.SourceElement is Activation.Activation barSrc)
            {
                // The bottom is taken from the source lifeline's own lowermost activations, not
                // from the target's.
                var nestBar = barSrc.Lifeline.GetActivations(true).GetLowermost().GetLowermostBottom(); // 获取最下层的活动条列表，再在其中找最底部的
                gap2 = nestBar + 50 - creationParam.SourcePoint.Y;
            }

            // 距离目标点的最近的那个活动条的底部距离信息
            double desBottom = lowermost.GetLowermostBottom() + 50;
            double gap1 = desBottom - creationParam.TargetPoint.Y;

            // 取源端点和目标锚点中距离相对较大的一个
            double maxDeltaY = Math.Max(gap2, gap1);

            // update end coordinates
            creationParam.SourcePoint = new Point(creationParam.SourcePoint.X, creationParam.SourcePoint.Y + maxDeltaY);
            // The target X is snapped to the lifeline's LineX while its Y gets the same shift as
            // the source.
            creationParam.TargetPoint = new Point((creationParam.TargetElement as Lifeline.Lifeline).LineX, creationParam.TargetPoint.Y + maxDeltaY);

            return maxDeltaY;
        }

        private void ConvertToDeleteMessageWhenTrgIsLifeline(Lifeline.Lifeline trgLife)
        {
            // update info
            ConvertMessageSortAndStyle(MessageSort.DeleteMessage);

            // build creation param and create delete activation
            MsgCreationParam creationParam = BuildCreationParam();
            creationParam.TargetElement = trgLife;

            double deltaY = 0;
            // With existing bars, the ends are pushed below them; with none, the message becomes
            // horizontal at the source Y and no source move happens.
            List<Activation.Activation> bars = trgLife.GetActivations(true);
            if (bars.Count > 0)
            {
                // move the source end moveable downwards to insert a horizontal delete message
                deltaY = UpdateEndpointLocation(creationParam, bars.GetLowermost());
            }
            else
            {
                creationParam.TargetPoint = new Point(trgLife.LineX, creationParam.SourcePoint.Y);
            }

            // The default top is restored before the source moves and the delete bar is created.
            trgLife.RestoreDefaultTopLocation();

            UpdateSourceEndpoint(deltaY, creationParam);

            // build a delete activation
            Activation.Activation deleteActivation = CreateTargetActivation(creationParam, trgLife);

            // Without a delete bar, the lifeline bottom is not frozen and nothing is reported.
            if (deleteActivation == null)
                return;

            trgLife.SetFrozenLineBottom(deleteActivation.GetCenterPoint().Y);

            LifelineExtensions.LengthenLifelines(Diagram);

            // This path reports through NotifyCreation, unlike the bar path, which uses
            // NotifyModification.
            SequenceDiagramToolkit.NotifyCreation(Diagram, this, deleteActivation, deleteActivation.Lifeline);
        }

        protected virtual void ConvertToReply(MessageConversionInfo conversionInfo)
        {
            // The reply branch applies only when the original source is a top-level bar. Otherwise
            // the lifeline branch is tried, using the original target.
            if (conversionInfo.OriginalSourceElement is Activation.Activation bar
                && !bar.IsNested)
            {
                // update info
                ConvertMessageSortAndStyle(MessageSort.Reply);

                // Coming from a delete message, the frozen lifeline bottom set by that conversion
                // is cleared.
                if (conversionInfo.OriginalMessageSort == MessageSort.DeleteMessage)
                {
                    bar.Lifeline.ClearFrozenLineBottom(true);
                }
                
                // check if the bar has any message
                if (!bar.ExistsMessages(this)
                    && !bar.ExistsNestedActivations())
                {
                    var creationParam = BuildCreationParam();
                    creationParam.IsNotifyTargetCreation = false;
                    creationParam.TargetElement = bar.Lifeline;
                    InvisibleActivation newBar = CreateInvisibleTargetActivation(creationParam, bar.Lifeline);
                    newBar.Replace(bar);

                    LifelineExtensions.LengthenLifelines(Diagram);

                    MessageExtensions.NotifyModification(Diagram, this, newBar, newBar.Lifeline);
                }
                else if (IsBottomAligned(bar))
                {
                    bar.ExpandBottom();

                    LifelineExtensions.LengthenLifelines(Diagram);

                    MessageExtensions.NotifyModification(Diagram, this, bar, bar.Lifeline);
                }
                else
                    MessageExtensions.NotifyModification(Diagram, this);
            }
            else if (conversionInfo.OriginalTargetElement is Lifeline.Lifeline lifeline)
            {
                // update info
                ConvertMessageSortAndStyle(MessageSort.Reply);

                var creationParam = BuildCreationParam();

                // a create message moved the lifeline down, so restore its default top location
                if (MessageSort.CreateMessage == conversionInfo.OriginalMessageSort)
                    lifeline.RestoreDefaultTopLocation();

                creationParam.TargetElement = lifeline;
                // The target Y is taken from the source point, keeping the reply horizontal.
                creationParam.TargetPoint = new(lifeline.LineX, creationParam.SourcePoint.Y);

                // The returned invisible bar is not used; only the lifeline is reported
                // afterwards.
                CreateInvisibleTargetActivation(creationParam, creationParam.TargetElement as Lifeline.Lifeline);

                LifelineExtensions.LengthenLifelines(Diagram);

                MessageExtensions.NotifyModification(Diagram, this, lifeline);
            }
        }

        #endregion
    }
}
