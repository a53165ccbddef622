/*
 * Models a sequence-diagram message drawn as a polyline that leaves its start element and comes
 * back, with its target activation built from its own source activation. On creation,
 * CreateEndpoints dispatches on whether the start is attached to a lifeline or an activation,
 * creates the bars, and expands the source bar's bottom; CreatedElement then adds two bend points
 * to the right of the start. Dragging a bend vertex is limited to vertical movement that keeps
 * MIN_HEIGHT between the two bends. Converting to a call or signal keeps this same instance and
 * changes only its sort and style.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline
{
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;

public class RecursiveMessage : PolylineMessage
{
	/// <summary>
	/// When true, the target bar's creation parameters ask for a nested activation to be inserted;
	/// subclasses can override it.
	/// </summary>
	protected virtual bool ShouldCreateNestedTargetActivation => true;
	/// <summary>
	/// Horizontal offset of both bend points from the start cross point; a start at x=100 puts the
	/// bends at x=140.
	/// </summary>
	protected int DEFAULT_WIDTH = 40;
	// min height/width for recursive message
	protected int MIN_HEIGHT = 20;
	protected int MIN_WIDTH  = 20;

	public RecursiveMessage()
	{
		this.IsOnceClickCreated = true;
	}

	public override void CreatedElement(IDiagram dgm)
	{
		base.CreatedElement(dgm);

		// The bends are placed after the base creation step, measured from the start endpoint.
		this.AddInflectionPoints();
	}

	protected override void CreateEndpoints(MsgCreationParam creationParam)
	{
		// Only lifeline and activation starts build endpoints; any other attached element leaves
		// them uncreated.
		if (this.Start.AttachElem is Lifeline l) {
			this.CreateEndpointsToLifeline(l, creationParam);
		}
		else if (this.Start.AttachElem is Activation a) {
			this.CreateEndpointsToActivation(a, creationParam);
		}
	}

	protected virtual void CreateEndpointsToLifeline(Lifeline srcLife, MsgCreationParam creationParam)
	{
		Activation? bar = this.CreateSourceActivation(creationParam, srcLife);

		// If no source bar could be made, neither the target bar nor the bottom expansion happens.
		if (bar != null)
		{
			var bar2 = this.CreateTargetActivation(creationParam, bar);
		}

		if (bar == null) return;

		// expand the bar bottom here, because this is the only place where the expanded value is needed to be true.
		bar.ExpandBottomCascadinglly(true, true);
	}

	protected override BarCreationParam BuildActivationCreationParam(MsgCreationParam creationParam, bool isSrc)
	{
		// Only the target side is built here, with its top at the target point's Y so the bar
		// starts where the message returns.
		if (isSrc) return base.BuildActivationCreationParam(creationParam, isSrc);

		return new BarCreationParam
		       {
			       IsSource                      = true,
			       MessageSort                   = this.MessageSort,
			       ActivationType                = ActivationType.Normal,
			       Top                           = creationParam.TargetPoint.Y,
			       IsAutoInsertNestedActivation  = this.ShouldCreateNestedTargetActivation,
			       IsNotifyCreation              = creationParam.IsNotifyTargetCreation,
		       };
	}

	protected virtual void CreateEndpointsToActivation(Activation srcBar, MsgCreationParam creationParam)
	{
		// From an existing activation, the source endpoint is set, the target bar is created from
		// that activation, and then the source bar grows and the lifelines lengthen to cover it.
		this.SetSourceEndpoint(creationParam);

		var tgtbar = this.CreateTargetActivation(creationParam, srcBar);

		srcBar.ExpandBottomCascadinglly(true, true);

		this.Diagram.LengthenLifelines();
	}

	public virtual void AddInflectionPoints()
	{
		// No bends are added while the diagram holds a "StartBar" value.
		if (this.Diagram.GetValue("StartBar") != null) return;
		var xv = this.Start.GetCrossPoint().X + DEFAULT_WIDTH;

		// A start at (100,200) gives bends at (140,200) and (140,225), a loop 40 wide and 25 tall.
		this.Diagram.UpdateBorderPoints(this, new[] { new Point(xv, this.Start.GetCrossPoint().Y),
		                                              new Point(xv, this.Start.GetCrossPoint().Y + 25) });
	}

	/// <summary>
	/// isStartEp : true: isSrc true: target, else source
	/// </summary>
	/// <param name="dgm"></param>
	/// <param name="clickedScenePt"></param>
	/// <param name="ele"></param>
	/// <param name="isStartEp"></param>
	/// <returns></returns>
	public override bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement? ele, bool isStartEp)
	{
		// The start must be a lifeline or an activation that is neither invisible nor a delete
		// activation; the end accepts any element.
		if (isStartEp) {
			var result = (ele is Lifeline) || ((ele is Activation a)
			                                   && !(a is InvisibleActivation)
			                                   && !(a is DeleteActivation));
			if (result) return true;
			else return false;
		}

		return true;
	}

	public override HitTest? OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
	{
		var ht = base.OnHitTest(dgm, scenePt, state);
		if (ht != null) return ht;

		var rcInter = this.GetScenePos().GetRect();
		// Shrinking the bounds by 2 per side leaves the outer edge to the base line hit test;
		// points outside the interior fall through to the text label.
		rcInter = rcInter.Inflate(-2);

		if (rcInter.Contains(scenePt)) return new HitTest(scenePt, this, HitTestCode.Interior, this);
		else if (this.TextMeta != null)
		{
			ht = this.TextMeta.OnHitTest(dgm, scenePt, state);
			if (ht != null) return ht;
		}

		return null;
	}

	public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
	{
		var offset = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);

		// not resize and multi-selection
		// because bug example
		//// 1. select multi-lines, and select recursive message in selections
		//// 2. drag the recursive message bottom side point
		if (dgm.Selections.Length <= 1 && movEle.HitTest?.Code == HitTestCode.VertexResize)
		{
			offset = offset.WithX(0d); // make it move only vertical direction

			// calc the limit for min height and max height
			var p1 = movEle.OrignalPoints[1];
			var p2 = movEle.OrignalPoints[2];

			// Point 1 dragged down: with p1.Y=100 and p2.Y=150, a +40 offset gives 160>150, so it
			// is clamped to 150-100-20=30.
			if (movEle.MovedPoints[0].Index == 1)
			{
				// if not enough height for min, then return origin height
				if (offset.Y > 0 && p1.Y + offset.Y + this.MIN_HEIGHT > p2.Y) offset = offset.WithY(p2.Y - p1.Y - this.MIN_HEIGHT);
			}
			else if (movEle.MovedPoints[0].Index == 2)
			{
				// if not enough height for min, then return origin height
				if (offset.Y < 0 && p2.Y - this.MIN_HEIGHT + offset.Y < p1.Y) offset = offset.WithY(p1.Y + this.MIN_HEIGHT - p2.Y);
			}
		}

		return offset;
	}

	public override void MoveComplete(MovedElement movElem)
	{
		base.MoveComplete(movElem);
	}

	protected override Message Convert(MessageConversionInfo conversionInfo)
	{
		// Returns itself, so a conversion never replaces the recursive message with another
		// instance.
		return this;
	}

	protected override void ConvertToSynchCall(string targetMessageTypeId)
	{
		this.ConvertMessageSortAndStyle(MessageSort.SynchCall);
	}

	protected override void ConvertToAsynchCall(string targetMessageTypeId)
	{
		this.ConvertMessageSortAndStyle(MessageSort.AsynchCall);
	}

	protected override void ConvertToAsynchSignal(string targetMessageTypeId)
	{
		this.ConvertMessageSortAndStyle(MessageSort.AsynchSignal);
	}

	/// <summary>
	/// Create, delete and reply conversions leave the message unchanged.
	/// </summary>
	protected override void ConvertToCreateMessage(string targetMessageTypeId)
	{
	}

	protected override void ConvertToDeleteMessage(string targetMessageTypeId)
	{
	}

	protected override void ConvertToReply(string targetMessageTypeId)
	{
	}

	protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
	{
		base.BorderPointChanged(oldPs, newPs);

		// update border points
		if (!this.Diagram.IsOperatingUndoCommand)
		{
			if (newPs.Length == 2) { this.Diagram.UpdateBorderPoints(this, new[] { newPs[0], newPs[1] }); }
		}
	}
}
}
