/*
 * Models a solid black bar that can be turned between horizontal and vertical. The Rotated flag
 * decides which dimension takes the thickness minimum and which the length minimum, sets the
 * optimal and default sizes, and is saved under the "rotated" entity. Text, stereotype, constraint
 * and tag-value labels stack beneath the bar, each centered horizontally one unit below what sits
 * above it.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
	public class Fork : Rectangle, IRotate
	{
		/// <summary>
		/// Sizes are given for the horizontal bar; when Rotated is set the code uses each width
		/// value as a height and the reverse.
		/// </summary>
		protected const int MIN_HEIGHT = 9;
		protected const int MIN_WIDTH = 30;
		protected const int DEFAULT_WIDTH = 150;
		protected const int OPTIMAL_WIDTH = 60;
		/// <summary>
		/// 构造型图标的边长（与基类的构造型图标一致）
		/// </summary>
		protected const int ICON_WIDTH = 16;

		public override bool AllowExpandParentWhenAttach 
			=> !(base.Parent is VerticalSwimlane);

		public Fork() : base()
		{
			this.MinSize = new Size(6, 6);
			this.BorderPattern.IsDraw = false;
			this.FillPattern.IsFill = true;
			this.FillPattern.FillColor1 = Colors.Black;
			this.FillPattern.FillColor2 = Colors.Black;
			this.FillPattern.FillMode = FillPattern.RegionFillMode.None;

			this.AllowChangeBorderByTextChanged = false;
		}

		public virtual bool Rotated { get; set; }

		public override int DefaultHeight 
		{ 
			get => base.DefaultHeight;
			set
			{
				// Values below MinSize.Height are raised to it, and an unchanged value skips the
				// base setter.
				if (this.MinSize.Height > value)
					value = (int)this.MinSize.Height;

				if (value != this.DefaultHeight)
					base.DefaultHeight = value;
			} 
		}

		public override Point CorrectMovedDeltaPoint(IDiagram diagram, MovedElement movedElem, Point deltaPoint)
		{
			deltaPoint = base.CorrectMovedDeltaPoint(diagram, movedElem, deltaPoint);

			// A single dragged corner is a resize, and the delta is clipped so the bar never gets
			// thinner or shorter than the minimums. Example: width 40, minw 30, corner 1 moved by
			// X -15 would leave 25, so X becomes 30 - 40 = -10 and the width stops at 30.
			if (movedElem.MovedPoints.Count == 1)
			{
				int minw = 0, minh = 0;
				if (this.Rotated)
				{
					minw = MIN_HEIGHT; minh = MIN_WIDTH;
				}
				else
				{
					minw = MIN_WIDTH; minh = MIN_HEIGHT;
				}
				
				var sz = this.Size;
				int idx = movedElem.MovedPoints[0].Index;

				// By which sign of X shrinks the width, corners 1 and 2 are treated as the right
				// edge and 0 and 3 as the left; the Y checks treat 2 and 3 as the bottom and 0 and
				// 1 as the top.
				if ((idx == 1 || idx == 2) && deltaPoint.X < 0 && sz.Width + deltaPoint.X < minw)
					deltaPoint = deltaPoint.WithX(minw - sz.Width);
				else if ((idx == 0 || idx == 3) && deltaPoint.X > 0 && sz.Width - deltaPoint.X < minw)
					deltaPoint = deltaPoint.WithX(sz.Width - minw);

				if ((idx == 2 || idx == 3) && deltaPoint.Y < 0 && sz.Height + deltaPoint.Y < minh)
					deltaPoint = deltaPoint.WithY(minh - sz.Height);
				else if ((idx == 0 || idx == 1) && deltaPoint.Y > 0 && sz.Height - deltaPoint.Y < minh)
					deltaPoint = deltaPoint.WithY(sz.Height - minh);
			}

			return deltaPoint;
		}

		public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.SameWidthAndHeight, double cwidth = 0)
		{
			// The result depends only on Rotated: 60 by 9, or 9 by 60.
			if (this.Rotated)
				return new Size(MIN_HEIGHT, OPTIMAL_WIDTH);
			else
				return new Size(OPTIMAL_WIDTH, MIN_HEIGHT);
		}

		protected override Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem)
		{
			// Hidden or empty text gets an empty rectangle; otherwise the text, measured with
			// unlimited width, is centered one unit below the bar's lower edge.
			if (String.IsNullOrEmpty(txtElem.Text) || !txtElem.Visible)
				return ExtendClass.EmptyRect;

			Point[] scenePs = GetScenePos();

			var sz = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
			double x;
			x = scenePs[0].X + (scenePs[1].X - scenePs[0].X - sz.Width) / 2;

			return new Rect(x, scenePs[2].Y + 1, sz.Width, sz.Height);
		}

		protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
		{
			Point[] refPs;
			if (String.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible)
				refPs = GetScenePos();
			else
				refPs = TextMeta.GetScenePos();

			double x, y;
			// With stereotype names the icon sits just right of the centered stereotype text:
			// reference x from 0 to 100 and text width 40 give x = 71, one past the text's right
			// edge at 70. Without names the icon itself is centered.
			if (Stereotype.Names.IsNotEmpty())
			{
				var sz = Stereotype.GetSize();
				x = (refPs[0].X + refPs[1].X + sz.Width) / 2 + 1;
			}
			else 
			{
				x = (refPs[0].X + refPs[1].X - ICON_WIDTH) / 2;
			}
			y = refPs[2].Y + 1;
			return new Rect(x, y, ICON_WIDTH, ICON_WIDTH);
		}
		protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
		{
			// The stereotype text is centered under the main text when that is shown, else under
			// the bar.
			if (String.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible)
				ps = GetScenePos();
			else
				ps = TextMeta.GetScenePos();
			var size = Stereotype.GetSize();
			var x = ps[0].X + (ps[1].X - ps[0].X - size.Width) / 2;
			return new Rect(x, ps[2].Y + 1, size.Width, size.Height);
		}
		protected override Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] ps)
		{
			return GetStereotypeTextRectWhenTextOnly(dgm, ps);
		}

		protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
		{
			Point[] refPs = GetScenePos();
			// Constraints stack below the stereotype text when it shows in Default or IconOnly
			// style, else below visible main text, else below the bar.
			if (Stereotype.Names.IsNotEmpty()
				&& (Stereotype.VisibleStyle == StereotypeVisibleStyle.Default 
					|| Stereotype.VisibleStyle == StereotypeVisibleStyle.IconOnly))
			{
				refPs = GetStereotypeTextRectangle(dgm, GetScenePos()).GetPoints();
			}
			else
			{
				if (TextMeta.Visible && !String.IsNullOrEmpty(TextMeta.Text))
					refPs = TextMeta.GetScenePos();
			}
			var size = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
			return new Rect(refPs[0].X + (refPs[1].X - refPs[0].X - size.Width) / 2, refPs[2].Y + 1,
									  size.Width, size.Height);
		}
		protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
		{
			Point[] refPs;
			// Tag values go below the preceding tag-value text if there is one; otherwise they
			// follow the constraint placement.
			ITextMeta refText = GetAllTextMeta().TakeWhile(s => s != txtElem).LastOrDefault(s => s.TextType == TextMetaType.TagValue);
			// TakeWhile stops at txtElem, so only earlier tag values count; if txtElem is not in
			// the sequence, the last tag value overall is used.
			if (refText != null)
			{
				refPs = refText.GetScenePos();
				var size = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
				return new Rect(refPs[0].X + (refPs[1].X - refPs[0].X - size.Width) / 2, refPs[2].Y + 1,
														   size.Width, size.Height);
			}
			else
				return GetConstraintTextMetaRectangle(dgm, txtElem, rc);
		}
		public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
		{
			base.ReadValueFrom(entities, isTemplate);

			// An unparsable value leaves Rotated unchanged; UpdateSize then resets the default
			// sizes to the orientation that was read.
			CommonFun.ReadValueFrom(entities, "rotated",
				(ed) => { if (bool.TryParse(ed.Value, out var isRotated)) this.Rotated = isRotated; }, !isTemplate);
			this.UpdateSize();
		}

		public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
		{
			base.WriteValueTo(entities, isTemplate);
			entities.Add(new EntityDefinition("rotated", this.Rotated.ToString()));
		}

		public virtual void Rotate()
		{
			// Rotates the corner points, writes them back through Diagram, and stores the negated
			// Rotated value through Diagram.UpdateValue by property name.
			var ps = GetScenePos().GetRotate();
			Diagram.UpdateBorderPoints(this, ps);
			this.UpdateSize();
			Diagram.UpdateValue(this, "Rotated", !this.Rotated);
		}

		protected virtual void UpdateSize()
		{
			if (this.Rotated)
			{
				// Writes the base setters directly, bypassing the MinSize clamp in DefaultHeight;
				// rotated gives 9 wide by 150 tall.
				base.DefaultWidth = MIN_HEIGHT;
				base.DefaultHeight = DEFAULT_WIDTH;
			}
			else
			{
				base.DefaultWidth = DEFAULT_WIDTH;
				base.DefaultHeight = MIN_HEIGHT;
			}
		}
	}
}
