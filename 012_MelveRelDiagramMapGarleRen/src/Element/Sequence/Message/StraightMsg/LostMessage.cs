/*
 * A lost message is a one-click asynchronous signal. It runs from a lifeline or activation to a
 * circle endpoint created DefaultMsgLength to the right of the source point. Creation picks its
 * path by what the start is attached to, creates the circle through the diagram and attaches the
 * target end to it. Later moves keep the circle level with the message, and conversion to other
 * types is disabled.
 */
using System;
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg
{
	public class LostMessage :HorizontalMessage
	{
		public LostMessage() { IsOnceClickCreated = true; MessageSort = MessageSort.AsynchSignal; }

		#region IMessage 成员
		public override MessageSort DefaultMessageSort { get => MessageSort.AsynchSignal; }
		public int DefaultMsgLength { get; set; } = 60;
		/// <summary>
		/// Type ID passed to the diagram when the circle endpoint shape is created.
		/// </summary>
		protected const string TYPE_ID_CIRCLE_ENDPOINT = "2428";
		protected override void CreateEndpoints(MsgCreationParam creationParam)
		{
			// A start attached to neither a lifeline nor an activation creates no endpoints.
			if (Start.AttachElem is Lifeline.Lifeline srcLife) CreateEndpointsToLifeline(creationParam, srcLife);
			else if (Start.AttachElem is Activation.Activation srcBar) CreateEndpointsToActivation(creationParam, srcBar);

		}
		protected virtual void CreateEndpointsToLifeline(MsgCreationParam creationParam, Lifeline.Lifeline srcLife)
		{
			// From a lifeline, a source activation is created first; that bar is expanded only
			// after the target end is attached, and text metas are re-laid last.
			var srcBar = CreateSourceActivation(creationParam, srcLife);
			var loc = GetCircleEndpointLocation(creationParam.SourcePoint);
			var endpoint = CreateCircleEndpoint(loc);
			if (endpoint != null) {
				creationParam.TargetElement = endpoint;
				creationParam.TargetPoint = new Point(endpoint.Left, endpoint.MiddleY);
			}

			SetTargetEndpoint(creationParam);

			if (srcBar != null)
				srcBar.ExpandBottomCascadinglly(true, true);
			ResetAllTextMetasBorderPoints(Diagram, true);
		}
		protected virtual Point GetCircleEndpointLocation(Point anotherPoint)
			=>new Point(anotherPoint.X + DefaultMsgLength, anotherPoint.Y - 8);
		protected virtual CircleEndpoint? CreateCircleEndpoint(Point location)
		{
			// The shape is created at location plus 8 on both axes, then placed at location with
			// SetLocation. The result is null when nothing is created or the first element is not
			// a CircleEndpoint. Example: (160, 192) creates at (168, 200).
			var shapeCreatingParam = new ShapeCreatingParam(null, null, null, TYPE_ID_CIRCLE_ENDPOINT, new Point(location.X + 8, location.Y + 8));
			var elements = Diagram.CreateShapeElement(shapeCreatingParam);
			if (elements.Length == 0) 
				return null;
			var endpoint = elements[0] as CircleEndpoint;
			if (endpoint != null)
				endpoint.SetLocation(location);
			return endpoint;

		}
		protected virtual void CreateEndpointsToActivation(MsgCreationParam creationParam, Activation.Activation srcBar)
		{
			// On an activation, the source end is set directly and no new bar is created.
			SetSourceEndpoint(creationParam);

			var loc = GetCircleEndpointLocation(creationParam.SourcePoint);
			var endpoint =  CreateCircleEndpoint(loc);
			if (endpoint != null) {
				creationParam.TargetElement = endpoint;
				creationParam.TargetPoint = new Point(endpoint.Left, endpoint.MiddleY);
			}

			SetTargetEndpoint(creationParam);

			srcBar.ExpandBottomCascadinglly(true, true);
		}
		/// <summary>
		/// 生命线移动时，同步移动圆形端点
		/// </summary>
		/// <param name="life">移动元素</param>
		/// <param name="deltaX">移动偏移量</param>
		public virtual void OnLifeMoved(Lifeline.Lifeline life, double deltaX)
		{
			// The circle on either end follows horizontally by deltaX, with the source end checked
			// first.
			var endpoint = GetSourceElement() as CircleEndpoint;
			if (endpoint == null) endpoint = GetTargetElement() as CircleEndpoint;
			if (endpoint == null) return;
			endpoint.MoveElement(deltaX, 0);

		}
		public void ModifyEndPoint(Point deltaPt)
		{
			// Moves the circle so its centre Y matches the other end's crossing point, plus the X
			// part of deltaPt. Example: other end at Y 200, centre at 190 and deltaPt (5, 0) move
			// it by (5, 10).
			Point pt = ExtendClass.EmptyPoint;
			var endpoint = GetSourceElement() as CircleEndpoint;
			if (endpoint != null) {
				pt = End.GetCrossPoint();
			} else {
				if (endpoint == null) endpoint = GetTargetElement() as CircleEndpoint;
				pt = Start.GetCrossPoint();
			}
			var endpt = endpoint!.GetCenterPoint();
			double deltaY = pt.Y - endpt.Y;
			if (endpoint != null && (deltaPt.X != 0 || deltaY != 0)) {
				endpoint.MoveElement(deltaPt.X, deltaY);
			}
		}
		/// <summary>
		/// 移动结束，调整端点位置
		/// </summary>
		/// <param name="movElem"></param>
		public override void MoveComplete(MovedElement movElem)
		{
			base.MoveComplete(movElem);
			// After the base move, only a circle on the target end is realigned to the start's
			// crossing Y.
			double pt = Start.GetCrossPoint().Y;
			if (GetTargetElement() is CircleEndpoint endpoint) {
				var endpt = endpoint.GetCenterPoint();
				if (pt != endpt.Y) {
					endpoint.MoveElement(0, pt - endpt.Y);
				}
			}

		}
		#endregion IMessage 成员

		/// <summary>
		/// Convert always returns null here, so inherited conversion entries leave a lost message
		/// as it is.
		/// </summary>
		protected override Message? Convert(MessageConversionInfo conversionInfo) => null;
	}
}
