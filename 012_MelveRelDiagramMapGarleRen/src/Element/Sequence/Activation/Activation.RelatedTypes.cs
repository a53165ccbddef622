/*
 * Supporting types for activation bars on sequence lifelines: a comparer that orders messages by
 * where they meet a given bar, parameter and result holders for creating a bar, extension helpers
 * that sort bars by position and create nested bars, two Activation subclasses whose nesting,
 * expansion and promotion overrides mostly do nothing or return fixed values, and a holder for
 * split data. CreateTargetActivation reads a BarCreationParam, fills in its Height through
 * InitBarHeight, asks the parent for the nested bar's left and top, and returns a
 * BarCreationResult saying whether a new bar was made. DeleteActivation also passes its centre Y
 * to its lifeline's line bottom whenever its border changes or a message moves it.
 */
#region

using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;

#endregion

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;

	/// <summary>
	/// Orders messages by ascending Y of their lower point measured against the bar given to the
	/// constructor; for example lower points at Y 120 and 80 sort as 80 then 120.
	/// </summary>
	public class BarMsgSorter : Comparer<Message.Message>
	{
		private Activation m_bar;
		
		public BarMsgSorter(Activation bar)
		{
			m_bar = bar;
		}
	
		public override int Compare(Message.Message x, Message.Message y)
		{
			// A null on either side makes the pair compare equal, unlike BarExtensions.Compare,
			// which places null before any bar.
			if(x != null && y != null)
			{
				double yOffy = x.GetLowerPoint(m_bar).Y;
				return yOffy.CompareTo(y.GetLowerPoint(m_bar).Y);
			}

			return 0;
		}
	}

	/// <summary>
	/// Input for CreateTargetActivation and InitBarHeight; IsNotifyCreation starts true while the
	/// other flags start false.
	/// </summary>
	public class BarCreationParam
	{
		public virtual bool IsSource
		{
			get;
			set;
		}

		public virtual double Top
		{
			get;
			set;
		}

		/// <summary>
		/// Zero or below means no height chosen yet; InitBarHeight replaces it only for Normal
		/// bars.
		/// </summary>
		public virtual int Height
		{
			get;
			set;
		}
		public virtual ActivationType ActivationType
		{
			get;
			set;
		}
		public virtual bool IsAutoInsertNestedActivation
		{
			get;
			set;
		}
		public virtual bool IsNotifyCreation
		{
			get;
			set;
		} = true;
		public virtual bool IsMandatory
		{
			get;
			set;
		}
		public virtual MessageSort MessageSort
		{
			get;
			set;
		}
		public virtual IShape Parent
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Outcome of CreateTargetActivation: the bar a message should attach to, whether it was newly
	/// created, and the top Y to use. When a nested bar was requested but CreateActivation returned
	/// null, Activation is null, IsCreateNew stays false and Top stays 0.
	/// </summary>
	public class BarCreationResult
	{
		public virtual Activation Activation
		{
			get;
			set;
		}
		public virtual bool IsCreateNew
		{
			get;
			set;
		}
		public virtual double Top
		{
			get;
			set;
		}
	}

	public static class BarExtensions
	{
		/// <summary>
		/// Orders bars by Top, then by Bottom when tops are equal; a null sorts before any bar and
		/// two nulls are equal. Example: tops 40 and 40 with bottoms 90 and 70 give 1, so the
		/// shorter bar comes first.
		/// </summary>
		public static int Compare(Activation a, Activation b)
		{
			if(a != null && b != null)
			{
				if(a.Top < b.Top)
				{
					return -1;
				}
				else if(a.Top > b.Top)
				{
					return 1;
				}
				else if(a.Bottom < b.Bottom)
				{
					return -1;
				}
				else if(a.Bottom > b.Bottom)
				{
					return 1;
				}

				return 0;
			}
			else if(a != null)
			{
				return 1;
			}
			else if(b != null)
			{
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Same ordering as Compare, written as an extension so it reads a.CompareTo(b); a may be
		/// null because the call is static and each null case is handled.
		/// </summary>
		public static int CompareTo(this Activation a, Activation b)
		{
			if(a != null && b != null)
			{
				if(a.Top < b.Top)
				{
					return -1;
				}
				else if(a.Top > b.Top)
				{
					return 1;
				}
				else if(a.Bottom < b.Bottom)
				{
					return -1;
				}
				else if(a.Bottom > b.Bottom)
				{
					return 1;
				}

				return 0;
			}
			else if(a != null)
			{
				return 1;
			}
			else if(b != null)
			{
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Sorts the given list in place and returns that same list, but an empty input yields a
		/// new empty list instead, so callers cannot rely on getting their own instance back.
		/// </summary>
		public static List<Activation> SortByLocation(this List<Activation> activations)
		{
			if(activations.Count > 0)
			{
				if(activations.Count > 1)
				{
					activations.Sort(Compare);
				}

				return activations;
			}

			return new List<Activation>();
		}

		/// <summary>
		/// A List&lt;Activation&gt; argument binds to the more specific overload above, so this one
		/// runs for other sequences; ToList makes a copy, so the source is never reordered and the
		/// result is always a new list.
		/// </summary>
		public static List<Activation> SortByLocation(this IEnumerable<Activation> activations)
		{
			List<Activation> list = activations.ToList();

			if (list.Count > 0 && list.Count > 1)
			{
				list.Sort(Compare);
			}

			return list;
		}

		/// <summary>
		/// With IsAutoInsertNestedActivation set, builds a Normal bar inside parent at the computed
		/// rect, passing IsNotifyCreation through, and registers it with AddNestedActivation;
		/// otherwise the parent itself is the target and the requested Top is handed back
		/// unchanged.
		/// </summary>
		public static BarCreationResult CreateTargetActivation(this Activation parent, BarCreationParam creationParam)
		{
			BarCreationResult result = new BarCreationResult();

			if(creationParam.IsAutoInsertNestedActivation)
			{
				Rect nestedRect = CalculateNestedActivationRect(parent, creationParam);

				// CreateActivation may return null; the result then carries a null Activation and
				// IsCreateNew false, so callers must check Activation before use.
				result.Activation = parent.CreateActivation(ActivationType.Normal, nestedRect, creationParam.IsNotifyCreation, false);

				if(result.Activation != null)
				{
					parent.AddNestedActivation(result.Activation);

					result.IsCreateNew = true;
					// Top is read back from the created bar rather than copied from
					// creationParam.Top, since the rect's top came from GetNestedActivationTop.
					result.Top = result.Activation.Top;
				}
			}
			else
			{
				result.Activation = parent;
				result.IsCreateNew = false;
				result.Top = creationParam.Top;
			}

			return result;
		}

		/// <summary>
		/// Width is fixed at 10 and height comes from InitBarHeight with isNested true, so a nested
		/// source bar gets 50 rather than 70; the height is written into creationParam, so the
		/// caller's object keeps it. For a DeleteActivation or InvisibleActivation parent both
		/// position helpers return -1, giving a rect that starts at (-1, -1).
		/// </summary>
		private static Rect CalculateNestedActivationRect(this Activation parent, BarCreationParam creationParam)
		{
			creationParam.InitBarHeight(true);

			double left = parent.GetNestedActivationLeft();
			double top = parent.GetNestedActivationTop(creationParam.Top);
			return new Rect(new Point(left, top), new Size(10, creationParam.Height));
		}

		/// <summary>
		/// Sets a default height only when none is set (Height &lt;= 0) and the type is Normal: 70
		/// for a source bar whose MessageSort reports IsLongSourceActivation, when not nested, and
		/// 50 in every other case. A positive Height or a non-Normal type is left as it is.
		/// </summary>
		public static void InitBarHeight(this BarCreationParam creationParam, bool isNested)
		{
			if(creationParam.Height <= 0 && creationParam.ActivationType == ActivationType.Normal)
			{
				if(creationParam.IsSource)
				{
					if (creationParam.MessageSort.IsLongSourceActivation() && !isNested)
					{
						creationParam.Height = 70;
					}
					else
					{
						creationParam.Height = 50;
					}
				}
				else
				{
					creationParam.Height = 50;
				}
			}
		}
	}
	/// <summary>
	/// A bar of type Delete that gives no hit test, refuses attachment and nesting, and ignores
	/// expansion, merging and promotion; its centre Y is pushed to the lifeline as the line bottom.
	/// </summary>
	public class DeleteActivation : Activation
	{
		#region [Interface/Copy/Paste/String]
		public override ActivationType ActivationType
		{
			get
			{
				return ActivationType.Delete;
			}
		}

		public override bool IsDeleteActivation => true;

		/// <summary>
		/// A Y 30 above the centre; for example a centre at Y 200 gives 170.
		/// </summary>
		public virtual double ExclusiveLocation
		{
			get
            {
                return Center.Y - 30;
			}
		}

		/// <summary>
		/// Draws the ordinary bar first, then the delete sign at the centre converted from scene to
		/// diagram coordinates.
		/// </summary>
		protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
		{
			base.DrawShape(context, dgm, screenPs);

			Point screenCenter = dgm.GetDiagramPtByScenePt(Center);
			DrawDeleteSign(context, screenCenter);
		}

		public override bool AllowAttachBy(IShape srcShape)
		{
			return false;
		}

		public override HitTest OnHitTest(IDiagram dgm, Point scenePt,MouseState state)
		{
			return null;
		}

		/// <summary>
		/// After the base handles the change, an empty new point array stops here; otherwise the
		/// owning lifeline, if there is one, gets its line bottom set to this bar's centre Y.
		/// </summary>
		protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
		{
			base.BorderPointChanged(oldPs, newPs);

			if(newPs.IsEmpty())
			{
				return;
			}
            
			Lifeline.Lifeline? ll = Lifeline;
			ll?.SetLineBottom(Center.Y, true);
		}
		#endregion
		#region [Activation]
		/// <summary>
		/// Members in this region, apart from GetOptimalTop and GetOptimalBottom, do nothing or
		/// return a fixed value: false, null, an empty list, -1, ExtendClass.EmptyPoint, or this
		/// bar as the out value.
		/// </summary>
		public override bool AddNestedActivation(Activation nestedActivation)
		{
			return false;
		}

		public override void AddNestedActivations(IEnumerable<Activation> activations)
		{

		}

		public override void AddNestedActivations(Activation activation)
		{

		}

		public override bool ExpandBottom()
		{
			return false;
		}

		public override bool ExpandBottom(double bottom, bool isMandatory = false)
		{
			return false;
		}

		public override void ExpandBottomCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
		{

		}

		public override bool ExpandTop()
		{
			return false;
		}

		public override bool ExpandTop(double top, bool isMandatory = false)
		{
			return false;
		}

		public override void ExpandTopCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
		{

		}

		public override Activation GetIntersectedActivation(params Activation[] excluded)
		{
			return null;
		}

		public override Activation GetIntersectedActivation(Rect rect, params Activation[] excluded)
		{
			return null;
		}

		public override List<Activation> GetIntersectedActivations()
		{
			return new List<Activation>();
		}

		public override List<Activation> GetIntersectedActivations(Rect rect, params Activation[] excluded)
		{
			return new List<Activation>();
		}

		public override double GetMinTopNestedActivation()
		{
			return -1;
		}
		public override double GetNestedActivationLeft()
		{
			return -1;
		}

		public override Point GetNestedActivationLocation(double nestedActivationTop)
		{
			return ExtendClass.EmptyPoint;
		}

		public override double GetNestedActivationTop(double nestedActivationTop)
		{
			return -1;
		}

		public override double GetOptimalBottom()
		{
			// Passes all of Messages with an empty nested list; since only the first message
			// counts, the order of Messages decides the result.
			return GetOptimalBottom(Messages, new List<Activation>());
		}

		/// <summary>
		/// Uses only the first message in the list, whichever end of it is attached here, and
		/// places the bottom 10 below where it crosses this bar: a crossing at Y 300 gives 310.
		/// With no message, or one attached at neither end, the current Bottom is kept; the nested
		/// list is ignored.
		/// </summary>
		public override double GetOptimalBottom(List<Message.Message> lowermostMessages, List<Activation> lowermostNestedActivations)
		{
			Message.Message? message = lowermostMessages?.FirstOrDefault();

			if(message != null)
			{
				if(message.Start.AttachElem == this)
				{
					return message.Start.GetCrossPoint().Y + 10d;
				}
				else if(message.End.AttachElem == this)
				{
					return message.End.GetCrossPoint().Y + 10d;
				}
			}

			return Bottom;
		}

		public override double GetOptimalParentBottom()
		{
			return -1;
		}
		

		public override double GetOptimalParentTop()
		{
			return -1;
		}

		public override double GetOptimalParentTop(double top)
		{
			return -1;
		}

		public override double GetOptimalTop()
		{
			return GetOptimalTop(Messages, new List<Activation>());
		}

		/// <summary>
		/// Mirror of GetOptimalBottom: 10 above the first message's crossing point, so 300 gives
		/// 290, otherwise the current Top.
		/// </summary>
		public override double GetOptimalTop(List<Message.Message> uppermostMessages, List<Activation> uppermostNestedActivations)
		{
			Message.Message? message = uppermostMessages?.FirstOrDefault();

			if(message != null)
			{
                if(message.Start.AttachElem == this)
				{
					return message.Start.GetCrossPoint().Y - 10d;
				}
				else if(message.End.AttachElem == this)
				{
					return message.End.GetCrossPoint().Y - 10d;
				}
			}

			return Top;
		}

		public override bool IsIntersectedWith(Activation activation)
		{
			return false;
		}

		public override bool IsIntersectedWith(Rect rect)
		{
			return false;
		}

		public override void Merge(Activation source)
		{
			
		}

		public override bool MergeSibling(ref Activation sibling)
		{
			return false;
		}

		public override void MergeMessages(Activation activation)
		{

		}

		public override void MergeMessages(Activation activation, IEnumerable<Message.Message> messages, double deltaY)
		{
		}

		public override bool NeedToExpandParentTop()
		{
			return false;
		}

		public override void Promote()
		{
		}

		public override void Promote(Activation parentActivation)
		{

		}

		public override void Promote(Lifeline.Lifeline lifeline)
		{

		}

		public override void PromoteNestedActivations()
		{
		}

		public override bool TryMergeSiblingOnMoving(out Activation upperActivation)
		{
			upperActivation = this;
			return false;
		}

		public override void VerticallyMoveMessages(double deltaY)
		{

		}

		public override void VerticallyMoveNestedActivations(double deltaY)
		{

		}

		protected override void DoAddNestedActivation(Activation nestedActivation)
		{

		}
		public override List<Activation> GetNestedActivations()
		{
            return new List<Activation>();
		}

		protected override void MoveNestedActivations(Point deltaPoint)
		{
		}

		protected override bool SetBottom(double bottom, bool isMandatory = true)
		{
			return false;
		}

		protected override bool SetTop(double top, bool isMandatory = true)
		{
			return false;
		}
		#endregion
		#region [Move/Size]
		/// <summary>
		/// After the base move, passes this bar's centre Y to the lifeline's SetFrozenLineBottom so
		/// the line end follows the bar.
		/// </summary>
		public override void Move(Message.Message message, double deltaY)
		{
			base.Move(message, deltaY);

			if(Lifeline != null)
			{
				Lifeline.SetFrozenLineBottom(Center.Y);
			}
		}

		/// <summary>
		/// Limits upward moves (negative deltaValue) so this bar's point 0 stays at least 50 below
		/// point 2 of the last nearby shape after sorting with ElementYComparer. Example: that
		/// point at Y 400, this bar's point 0 at Y 480 and a delta of -60 give 480 - 60 - 50 = 370,
		/// which is under 400, so the delta becomes 400 + 50 - 480 = -30.
		/// </summary>
		public override double ReviseMoveDistaneWhenIncOrDecSpace(IElement[] movElems, double deltaValue, bool isVer)
		{
			deltaValue = base.ReviseMoveDistaneWhenIncOrDecSpace(movElems, deltaValue, isVer);

			if(deltaValue < 0 && Lifeline != null && movElems != null && movElems.Length > 0)
			{
				List<IShape> allActivation = new List<IShape>();
				Rect bounds = Lifeline.GetSceneRectangle();
				double linePx = Lifeline.GetScenePos()[4].X;

				// Candidates are shape elements other than this bar and any lifeline, not among
				// the moved elements, whose point 0 and point 1 X values lie strictly on either
				// side of the lifeline's point 4 X.
				foreach (Core.Model.Shape.ShapeMeta temp in Diagram.GetAllElement()
					.Where(s => s != this && s is Core.Model.Shape.ShapeMeta && !(s is Lifeline.Lifeline)))
				{
					Point[] ps = temp.GetScenePos();
					if(!movElems.Contains(temp) && linePx > ps[0].X && linePx < ps[1].X)
					{
						allActivation.Add(temp);
					}
				}

				if(allActivation.Count > 1)
				{
					allActivation.Sort(new ElementYComparer());
				}

				// With no such shape, the base result is returned unchanged.
				if(allActivation.Count == 0)
				{
					return deltaValue;
				}

				Point[] bondPts = allActivation[allActivation.Count - 1].GetScenePos();
				Point[] thisPts = GetScenePos();

				if(thisPts[0].Y + deltaValue - 50 < bondPts[2].Y)
				{
					deltaValue = (bondPts[2].Y + 50) - thisPts[0].Y;
				}
			}

			return deltaValue;
		}
		#endregion
	}

	/// <summary>
	/// A bar of type Invisible that gives no hit test and, like DeleteActivation, turns nesting,
	/// expansion and promotion calls into no-ops; unlike it, it can report intersection with
	/// another bar, and its optimal top sits exactly on the message crossing.
	/// </summary>
	public class InvisibleActivation : Activation
	{
		#region [Interface/Copy/Paste/String]

		public InvisibleActivation()
		{
		}

		public override ActivationType ActivationType
		{
			get
			{
				return ActivationType.Invisible;
			}
		}

		public override HitTest OnHitTest(IDiagram dgm, Point scenePt,MouseState state)
		{
			return null;
		}

		public override void CreatedElement(IDiagram dgm)
		{
			base.CreatedElement(dgm);
		}
		#endregion
		#region [Activation]
		public override bool AddNestedActivation(Activation nestedActivation)
		{
			return false;
		}

		public override void AddNestedActivations(IEnumerable<Activation> activations)
		{

		}

		public override void AddNestedActivations(Activation activation)
		{

		}

		public override bool ExpandTop()
		{
			return false;
		}

		public override bool ExpandTop(double top, bool isMandatory = false)
		{
			return false;
		}

		public override bool ExpandBottom()
		{
			return false;
		}

		public override bool ExpandBottom(double bottom, bool isMandatory = false)
		{
			return false;
		}

		public override void ExpandTopCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
		{

		}

		public override void ExpandBottomCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
		{

		}

		public override Activation GetIntersectedActivation(params Activation[] excluded)
		{
			return null;
		}

		public override Activation GetIntersectedActivation(Rect rect, params Activation[] excluded)
		{
			return null;
		}

		public override List<Activation> GetIntersectedActivations()
		{
			return new List<Activation>();
		}

		public override List<Activation> GetIntersectedActivations(Rect rect, params Activation[] excluded)
		{
			return new List<Activation>();
		}

		public override double GetMinTopNestedActivation()
		{
			return -1;
		}
		public override double GetNestedActivationLeft()
		{
			return -1;
		}

		public override Point GetNestedActivationLocation(double nestedActivationTop)
		{
			return ExtendClass.EmptyPoint;
		}

		public override double GetNestedActivationTop(double nestedActivationTop)
		{
			return -1;
		}

		public override double GetOptimalBottom()
		{
			return GetOptimalBottom(Messages, new List<Activation>());
		}

		public override double GetOptimalBottom(List<Message.Message> lowermostMessages, List<Activation> lowermostNestedActivations)
		{
			Message.Message message = lowermostMessages?.FirstOrDefault();

			if(message != null)
			{
				if(message.Start.AttachElem == this)
				{
					return message.Start.GetCrossPoint().Y + 10d;
				}
				else if(message.End.AttachElem == this)
				{
					return message.End.GetCrossPoint().Y + 10d;
				}
			}

			return Bottom;
		}
		
		public override double GetOptimalParentBottom()
		{
			return -1;
		}
		

		public override double GetOptimalParentTop()
		{
			return -1;
		}

		public override double GetOptimalParentTop(double top)
		{
			return -1;
		}

		public override double GetOptimalTop()
		{ 
			return GetOptimalTop(Messages, new List<Activation>());
		}

		/// <summary>
		/// Unlike DeleteActivation, no 10 is subtracted: a crossing at Y 300 gives a top of 300,
		/// while GetOptimalBottom still adds 10.
		/// </summary>
		public override double GetOptimalTop(List<Message.Message> uppermostMessages, List<Activation> uppermostNestedActivations)
		{
			Message.Message message = uppermostMessages?.FirstOrDefault();

			if(message != null)
			{
				if(message.Start.AttachElem == this)
				{
					return message.Start.GetCrossPoint().Y;
				}
				else if(message.End.AttachElem == this)
				{
					return message.End.GetCrossPoint().Y;
				}
			}
			
			return Top;
		}

		/// <summary>
		/// True only for a different non-null bar on the same lifeline and under the same parent
		/// whose scene rectangle intersects this one's; the Rect overload below always answers
		/// false.
		/// </summary>
		public override bool IsIntersectedWith(Activation activation)
		{
			return activation != null && activation != this && activation.Lifeline == Lifeline && activation.Parent == Parent && GetSceneRectangle().Intersects(activation.GetSceneRectangle());
		}

		public override bool IsIntersectedWith(Rect rect)
		{
			return false;
		}

		public override void Merge(Activation source)
		{
		}

		public override void MergeMessages(Activation activation)
		{
		}

		public override bool MergeSibling(ref Activation sibling)
		{
			return false;
		}

		/// <summary>
		/// Unlike the one-argument MergeMessages, which does nothing, this overload keeps the base
		/// behaviour.
		/// </summary>
		public override void MergeMessages(Activation activation, IEnumerable<Message.Message> messages, double deltaY)
		{
			base.MergeMessages(activation, messages, deltaY);
		}

		public override bool IsExpandParentBottom()
		{
			return false;
		}

		public override bool NeedToExpandParentTop()
		{
			return false;
		}

		public override void Promote()
		{
		}

		public override void Promote(Activation parentActivation)
		{

		}

		public override void Promote(Lifeline.Lifeline lifeline)
		{

		}

		public override void PromoteNestedActivations()
		{
		}

		/// <summary>
		/// Reports no merge and hands back this bar itself as upperActivation, so the out value is
		/// never null.
		/// </summary>
		public override bool TryMergeSibling(out Activation upperActivation)
		{
			upperActivation = this;
			return false;
		}

		public override bool TryMergeSiblingOnMoving(out Activation upperActivation)
		{
			upperActivation = this;
			return false;
		}

		public override void VerticallyMoveMessages(double deltaY)
		{

		}

		public override void VerticallyMoveNestedActivations(double deltaY)
		{

		}

		protected override void DoAddNestedActivation(Activation nestedActivation)
		{

		}
		public override List<Activation> GetNestedActivations()
		{
            return new List<Activation>();
		}

		protected override void MoveNestedActivations(Point deltaPoint)
		{
		}

		protected override bool SetBottom(double bottom, bool isMandatory = true)
		{
			return false;
		}

		protected override bool SetTop(double top, bool isMandatory = true)
		{
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Holder of split data: a vertical offset, the top and bottom before the split, and lists of
	/// fixed and movable messages and nested bars. Each list starts empty, and each setter stores
	/// the caller's list reference rather than a copy.
	/// </summary>
	public class SplittingInfo
	{
		#region [Property]
		public double DeltaY
		{
			get;
			set;
		}
		public double OriginalTop
		{
			get;
			set;
		}

		public double OriginalBottom
		{
			get;
			set;
		}
		private List<Message.Message> m_fixedMsgs = new List<Message.Message>();
		public List<Message.Message> FixedMessages
		{
			get
			{
				return m_fixedMsgs;
			}
            set
            {
                m_fixedMsgs = value;
            }
        }

		private List<Activation> m_fixedBars = new List<Activation>(); 
		public List<Activation> FixedNestedActivations
		{
			get
			{
				return m_fixedBars;
			}
            set
            {
                m_fixedBars = value;
            }
        }
		private List<Message.Message> m_movMsgs = new List<Message.Message>();
		public List<Message.Message> MovableMessages
		{
			get
			{
				return m_movMsgs;
			}
            set
            {
                m_movMsgs = value;
            }
        }
		private List<Activation> m_movBars = new List<Activation>();
		public List<Activation> MovableNestedActivations
		{
			get
			{
				return m_movBars;
			}
            set
            {
                m_movBars = value;
            }
        }
		#endregion
	}
