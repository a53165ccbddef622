/*
 * Horizontal sequence-diagram messages: this code clamps the pointer while the line is drawn,
 * attaches the end to a newly created target activation, and converts an existing message into
 * another message sort or type from the message menu. Each menu entry builds a
 * MessageConversionInfo through BuildConversionInfo. Create and delete conversions first check the
 * lifelines' existing create or delete messages, and a delete conversion may move both endpoints
 * below the lowest bars. Convert then either changes sort and style in place when the type ID is
 * unchanged, or creates a replacement line, removes this message and copies its sequence number.
 * After either path it re-expands the affected Normal activations and lengthens lifelines.
 */
using System;
using System.Linq;
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
	public class HorizontalMessage : Message
	{
		/// <summary>
		/// While the line is drawn, keeps the pointer's Y inside what the start element allows and
		/// never changes X. On a lifeline, Y may not go above MinAttachementTop; on any other
		/// shape, Y stays between Top and Bottom. The lifeline test comes first. Example: on a
		/// shape spanning 100 to 300, a pointer at Y 350 becomes 300.
		/// </summary>
		public override Point ReviseMousePointWhenTempDraw(Point scenePt)
		{
			if (Start != null) {
				if (Start.AttachElem is Lifeline.Lifeline life) {
					var minTop = life.MinAttachementTop;
					if (scenePt.Y < minTop) scenePt = scenePt.WithY(minTop);
				} else if (Start.AttachElem is IShape shp) {
					var top = shp.Top;
					var bottom = shp.Bottom;
					if (scenePt.Y < top) scenePt = scenePt.WithY(top);
					else if (scenePt.Y > bottom) scenePt = scenePt.WithY(bottom);
				}
			}
			return scenePt;
		}

		protected override Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation trgBar, BarCreationParam barCreationParam)
		{
			// A null Activation in the result means no bar was made, so nothing is attached and
			// the caller gets null.
			var barCreationResult = trgBar.CreateTargetActivation(barCreationParam);
			if (barCreationResult.Activation != null) {
				creationParam.TargetElement = barCreationResult.Activation;
				// When the new bar sits directly inside trgBar, both ends move to its Top so the
				// message stays horizontal. Example: a result Top of 240 sets source and target Y
				// to 240, whatever the pointer gave.
				if (trgBar == barCreationResult.Activation.ParentActivation) {
					creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, barCreationResult.Top);
					creationParam.SourcePoint = new Point(creationParam.SourcePoint.X, barCreationResult.Top);
				}

				SetTargetEndpoint(creationParam);
				// Runs after SetTargetEndpoint, so the bottom expansion sees the message already
				// attached to the new bar.
				barCreationResult.Activation.ExpandBottomCascadinglly(true, true);
				return barCreationResult.Activation;
			} else
				return null;
		}

		#region 消息类型转换支持，在消息菜单中转换到其他类型
		/// <summary>所有菜单转换，默认处理执行正常转换</summary>
		protected virtual MessageConversionInfo BuildConversionInfo(string targetTypeId, MessageSort messageSort)
		{
			var conversionInfo = BuildDefaultConversionInfo(targetTypeId, messageSort);
			// The conversion target moves off the bar the message ends on. A nested bar hands over
			// to its parent bar. A top-level bar hands over to its lifeline, at LineX and at the Y
			// where the message currently ends.
			if (GetTargetElement() is Activation.Activation bar) {
				if (bar.IsNested) {
					conversionInfo.TargetElement = bar.ParentActivation;
				} else {
					conversionInfo.TargetElement = bar.Lifeline;
					conversionInfo.TargetPoint = new Point(bar.Lifeline.LineX, End.GetCrossPoint().Y);
				}
			}
			return conversionInfo;
		}

		
		/// <summary>转换成同步调用</summary>
		protected override void ConvertToSynchCall(string targetMessageTypeId)
		{
			// The sync, async, signal and reply conversions have no preconditions: each passes the
			// retargeted info straight to Convert.
			var conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.SynchCall);
			Convert(conversionInfo);
		}

		
		/// <summary>转换成异步调用</summary>
		protected override void ConvertToAsynchCall(string targetMessageTypeId)
		{
			var conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.AsynchCall);
			Convert(conversionInfo);
		}

		
		/// <summary>转换成异步Signal</summary>
		protected override void ConvertToAsynchSignal(string targetMessageTypeId)
		{
			var conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.AsynchSignal);
			Convert(conversionInfo);
		}

		
		/// <summary>转换成创建</summary>
		protected override void ConvertToCreateMessage(string targetMessageTypeId)
		{
			MessageConversionInfo? conversionInfo = null;
			// Nothing is converted when there is no target, or when the target's lifeline already
			// has a create message.
			var tgt = GetTargetElement();
			if (tgt == null)
				return;
			// 对象
			if (tgt is Lifeline.Lifeline life) {
				// 可以转换：当前对象不存在创建消息
				if (!life.ExistsCreateMessage) {
					conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.CreateMessage);
				}
			} else if (tgt is Activation.Activation bar) {
				if (!bar.IsNested && bar.Lifeline != null && !bar.Lifeline.ExistsCreateMessage) {
					// On a bar that receives several messages, only the first by location may
					// become the create message; any later one aborts.
					var trgMessages = bar.GetMessages(true).SortByLocation();
					if (trgMessages.Count > 1 && trgMessages[0] != this)
						return;
					// The bar must also be among the lifeline's uppermost activations; otherwise
					// conversionInfo stays null and nothing happens.
					var bars = bar.Lifeline.GetActivations(true).GetUppermost();
					if (bars.Contains(bar)) {
						conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.CreateMessage);
					}
				}
			}
			if (conversionInfo != null) {
				Convert(conversionInfo);
			}
		}

		
		/// <summary>转换成销毁</summary>
		protected override void ConvertToDeleteMessage(string targetMessageTypeId)
		{
			MessageConversionInfo? conversionInfo = null;
			// Delete conversion is refused when the source's or the target's lifeline already has
			// a delete message.
			var srcElem = GetSourceElement();
			if (srcElem is Activation.Activation bar && bar.Lifeline != null) {
				if (bar.Lifeline.ExistsDeleteMessage)
					return;
			}
			// 目标元素是对象，或对象上的激活条
			// 可以转换：对象不存在销毁消息
			var tgt = GetTargetElement();
			if (tgt is Activation.Activation tgtBar) {
				if (tgtBar.Lifeline != null) {
					if (tgtBar.Lifeline.ExistsDeleteMessage)
						return;
				}
			}
			if (tgt is Lifeline.Lifeline life) {
				if (!life.ExistsDeleteMessage) {
					// For a message already ending on a lifeline, when that lifeline has bars and
					// the source is a bar, both ends drop to 10 below the lower of the two
					// lifelines' lowest bar bottoms, and the source moves onto its lifeline.
					// Example: bottoms 200 and 240 give Y 250.
					conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.DeleteMessage);
					var activations = life.GetActivations(true);
					if (activations.Count > 0 && GetSourceElement() is Activation.Activation actBar) {
						var uppermost = actBar.Lifeline.GetActivations(true).GetLowermost();
						var uBottom = uppermost[uppermost.Count - 1].Bottom;
						var srcUppermost = life.GetActivations(true).GetLowermost();
						var srcBottom = srcUppermost[srcUppermost.Count - 1].Bottom;
						var newY = Math.Max(uBottom, srcBottom) +10;
						conversionInfo.SourceElement = actBar.Lifeline;
						conversionInfo.SourcePoint = new Point(conversionInfo.SourcePoint.X, newY);
						conversionInfo.TargetPoint = new Point(conversionInfo.TargetPoint.X, newY);
					}
				}
			} else if (tgt is Activation.Activation bar1) {
				if (!bar1.IsNested && !bar1.Lifeline.ExistsDeleteMessage) {
					conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.DeleteMessage);
					// The target end stays at the bar's bottom unless a lower bar exists on the
					// lifeline or this bar has more than one message. In that case it moves to 10
					// below the lowest bar. Example: a lowest bottom of 300 gives 310.
					var trgBottom = bar1.Bottom;
					var trgActivations = bar1.Lifeline.GetActivations(true).GetLowermost();
					if (trgActivations.Count>0 && (trgActivations[trgActivations.Count - 1] != bar1 || bar1.GetMessages(true).Count > 1)) {
						trgBottom = trgActivations[trgActivations.Count - 1].Bottom + 10;
						conversionInfo.TargetPoint = new Point(conversionInfo.TargetPoint.X, trgBottom);
					}
					// A top-level source bar moves both ends together when any of these holds: it
					// is not the lowest bar on its lifeline, this is not its last message, or the
					// target bar has other messages. Example: trgBottom 310 and source bottom 280
					// give 320.
					if (srcElem is Activation.Activation srcBar && srcBar.IsNested == false && !srcBar.Lifeline.ExistsDeleteMessage) {
						trgActivations = srcBar.Lifeline.GetActivations(true).GetLowermost();
						var trgMsgs = trgActivations[trgActivations.Count - 1].GetLines<Message>().SortByLocation();
						if (trgActivations.Count > 0 && (trgActivations[trgActivations.Count - 1] != srcBar || trgMsgs.IndexOf(this) != trgMsgs.Count - 1 || bar1.GetMessages(true).Count > 1)) {
							var srcBottom = trgActivations[trgActivations.Count - 1].Bottom;
							var newY = Math.Max(srcBottom, trgBottom) + 10;
							conversionInfo.SourceElement = srcBar.Lifeline;
							conversionInfo.SourcePoint = new Point(conversionInfo.SourcePoint.X, newY);
							conversionInfo.TargetPoint = new Point(conversionInfo.TargetPoint.X, newY);
						}
					}
				}
			}
			if (conversionInfo != null) {
				Convert(conversionInfo);
			}
		}

		
		/// <summary>转换成回复消息</summary>
		protected override void ConvertToReply(string targetMessageTypeId)
		{
			var conversionInfo = BuildConversionInfo(targetMessageTypeId, MessageSort.Reply);
			Convert(conversionInfo);
		}
		protected override Message? Convert(MessageConversionInfo conversionInfo)
		{
			// A different type ID needs a new line element; the same type only changes sort and
			// style.
			if (conversionInfo.MessageTypeId != TypeID) {
				// 临时标识将要被删除
				AboutToBeRemoved = true;

				// The replacement is built from this message's Name, Text and BusinessID while it
				// is still in the diagram. If creation yields null, this message is not removed.
				var newMsg = CreateMessage(conversionInfo, BusinessID, null) as HorizontalMessage;
				// 可能创建失败，返回null
				if (newMsg == null) {
					return null;
				}
				ResetStartBarWhenIsDeleteMsg(newMsg, conversionInfo);
				
				// 删除当前消息
				Diagram.RemoveElement(false, this);
				// 替换
				newMsg.Replace(this);
				newMsg.SequenceNum = SequenceNum;
				// 通知属性变化
				newMsg.Diagram.UpdateValue(newMsg, nameof(MessageSort), conversionInfo.MessageSort);
				newMsg.ResetSrcBarLength(conversionInfo.MessageSort);
				// 拉长生命线
				newMsg.Diagram.LengthenLifelines();

				// These calls still read the old message's ends. Only Normal bars are expanded,
				// and lifelines are lengthened after each expansion.
				if (GetSourceElement() is Activation.Activation srcBar && srcBar.ActivationType == ActivationType.Normal) {
					srcBar.ExpandBottomCascadinglly(true, true);
					Diagram.LengthenLifelines();
					Diagram.NotifyModification(srcBar, srcBar.Lifeline);
				}
				if (GetTargetElement() is Activation.Activation trgBar && trgBar.ActivationType == ActivationType.Normal) {
					trgBar.ExpandBottomCascadinglly(true, true);
					Diagram.LengthenLifelines();
					Diagram.NotifyModification(trgBar, trgBar.Lifeline);
				}
				// 通知当前元素被变换
				Diagram.NotifyModification(this);
				return newMsg;
			} else {
				// With the same type and the same sort there is nothing to do, so null is
				// returned.
				if (conversionInfo.MessageSort != MessageSort) {
					ConvertMessageSortAndStyle(conversionInfo.MessageSort);
					ResetSrcBarLength(conversionInfo.MessageSort);
					if (GetSourceElement() is Activation.Activation srcBar && srcBar.ActivationType == ActivationType.Normal) {
						srcBar.ExpandBottomCascadinglly(true, true);
						Diagram.LengthenLifelines();
						Diagram.NotifyModification(srcBar, srcBar.Lifeline);
					}
					if (GetTargetElement() is Activation.Activation trgBar && trgBar.ActivationType == ActivationType.Normal) {
						trgBar.ExpandBottomCascadinglly(true, true);
						Diagram.LengthenLifelines();
						Diagram.NotifyModification(trgBar, trgBar.Lifeline);
					}
					// 通知当前元素被变换
					Diagram.NotifyModification(this);
					return this;
				} else
					return null;
			}
		}

		protected Message? CreateMessage(MessageConversionInfo conversionInfo, string businessID, string? id)
		{
			// The line is created with TriggerBusiness off and the conversion info as Tag. The
			// first created element whose TypeID matches is returned; First throws if none
			// matches, and the result is null if that element is not a Message.
			var diag = Diagram;
            var param = new LineCreatingParam(id, Name, Text, conversionInfo.MessageTypeId, conversionInfo.SourceElementId, conversionInfo.TargetElementId) { 
					StartPoint=conversionInfo.SourcePoint, EndPoint = conversionInfo.TargetPoint, BusinessID = businessID,
				TriggerBusiness = false, Tag = conversionInfo
			};
			var elements = diag.CreateLineElement(param);
			return elements.First(e => e.TypeID == conversionInfo.MessageTypeId) as Message;
		}
		private void ResetStartBarWhenIsDeleteMsg(Message newMsg, MessageConversionInfo conversionInfo)
		{
			// 如果当前转换的是删除消息，源、目标活动条不在同一Y高度
			// 则以目标为挤压，重新调整当前活动条位置
			if(conversionInfo.OriginalMessageSort == MessageSort.DeleteMessage) {
				var src = (newMsg as Message).GetSourceElement();
				var trg = (newMsg as Message).GetTargetElement();
				// This applies to a message converted from a delete message whose ends are both
				// bars. If the source bar's top differs from the target bar's top, the source bar
				// shifts to the target's top and keeps its height; points 0 and 1 form the top
				// edge, points 2 and 3 the bottom edge.
				if(src is Activation.Activation srcBar && trg is Activation.Activation trgBar) {
					var pts = src.GetScenePos();
					var endPts = trg.GetScenePos();
					if (pts[0].Y != endPts[0].Y) {
						// Example: a source spanning 100 to 160 with a target top of 140 becomes
						// 140 to 200.
						var detla = pts[2].Y - pts[1].Y;
						pts[0] = pts[0].WithY(endPts[0].Y);
						pts[1] = pts[1].WithY(pts[0].Y);
						pts[2] = pts[2].WithY(pts[1].Y + detla);
						pts[3] = pts[3].WithY(pts[2].Y);
						Diagram.UpdateBorderPoints(src, pts);
					}	
				}
			}
			
		}
		#endregion
	}
}
