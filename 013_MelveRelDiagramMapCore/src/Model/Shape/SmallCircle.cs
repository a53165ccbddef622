/*
 * A Circle whose texts stack below the shape instead of inside it. The caption is centred under
 * the circle; the stereotype text or icon goes under the caption, or under the circle when the
 * caption is empty or hidden. Constraint text goes under the stereotype or the caption. Tag values
 * go under the first constraint, so each layout method depends on the rects the earlier ones
 * produced. The caption is made movable once the element is created.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
	public class SmallCircle : Circle
	{
		public SmallCircle()
		{
		}

		public override void CreatedElement(IDiagram dgm)
		{
			base.CreatedElement(dgm);
			// Runs after the base creation step and makes the caption movable independently of the
			// circle.
			TextMeta.AllowMove = true;
		}

		protected override Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem)
		{
			// An empty or hidden caption gets no rect.
			if (string.IsNullOrEmpty(txtElem.Text) || !txtElem.Visible)
			{
				return ExtendClass.EmptyRect;
			}
			Point[] scenePos = ((IElement)this).GetScenePos(false);
			Size textMetaSize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity);
			// Centred horizontally and placed 1 below the bottom edge. With a shape spanning X
			// 0..12 and text 30 wide, x = (12 - 30) / 2 = -9, so wide text overhangs both sides.
			double x = (scenePos[0].X + (scenePos[1].X - scenePos[0].X - textMetaSize.Width) / 2.0);
			return new Rect(x, scenePos[2].Y + 1.0, textMetaSize.Width, textMetaSize.Height);
		}

		protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
		{
			Point[] point;
			// The anchor is the caption when it is visible and non-empty, otherwise the circle
			// itself.
			if (string.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible)
			{
				point = ((IElement)this).GetScenePos(false);
			}
			else
			{
				point = ((IElement)TextMeta).GetScenePos(false);
			}
			double x;
            double y;
			if (Stereotype.Names.IsNotEmpty())
			{
				Size size = Stereotype.GetSize();
				// With stereotype names, the 16x16 icon starts 1 to the right of a centred
				// stereotype text of that width. For an anchor spanning 0..40 and stereotype width
				// 20, the text spans 10..30 and the icon starts at 31. Without names, the icon is
				// centred.
				x = ((point[0].X + point[1].X + size.Width) / 2.0) + 1.0;
			}
			else
			{
				x = ((point[0].X + point[1].X - 16.0) / 2.0);
			}
			y = point[2].Y + 1.0;
			return new Rect(x, y, 16.0, 16.0);
		}

		protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
		{
			// The ps argument is replaced by the caption or circle points, using the same anchor
			// rule as the icon, and the text is centred 1 below it.
			if (string.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible)
			{
				ps = ((IElement)this).GetScenePos(false);
			}
			else
			{
				ps = ((IElement)TextMeta).GetScenePos(false);
			}
			Size size = Stereotype.GetSize();
			double x = (ps[0].X + (ps[1].X - ps[0].X - size.Width) / 2.0);
			return new Rect(x, ps[2].Y + 1.0, size.Width, size.Height);
		}

		protected override Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] ps)
		{
			return GetStereotypeTextRectWhenTextOnly(dgm, ps);
		}

		protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
		{
			Point[] abovePs = ((IElement)this).GetScenePos(false);
			// The anchor is the stereotype text rect when names exist and the style is
			// DoNotDisplay or TextOnly. Otherwise it is the visible caption, and failing that the
			// circle. The constraint is centred 1 below the anchor, and rc is ignored.
			if (Stereotype.Names.IsNotEmpty() && (Stereotype.VisibleStyle == StereotypeVisibleStyle.DoNotDisplay || Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly))
			{
				abovePs = GeoToolkit.GetPoints(GetStereotypeTextRectangle(dgm, ((IElement)this).GetScenePos(false)));
			}
			else if (TextMeta.Visible && !string.IsNullOrEmpty(TextMeta.Text))
			{
				abovePs = ((IElement)TextMeta).GetScenePos(false);
			}
			Size textMetaSize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity);
			return new Rect(abovePs[0].X + (abovePs[1].X - abovePs[0].X - textMetaSize.Width) / 2.0, abovePs[2].Y + 1.0, textMetaSize.Width, textMetaSize.Height);
		}

		protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
		{
			Point[] constraintPs;
			// Tag values go centred under the first Constraint text meta. With none, they take the
			// place a constraint would have.
			ITextMeta textMeta = GetAllTextMeta().FirstOrDefault((ITextMeta s) => s.TextType == TextMetaType.Constraint);
			if (textMeta != null)
			{
				constraintPs = ((IElement)textMeta).GetScenePos(false);
				Size textMetaSize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity);
				return new Rect(constraintPs[0].X + (constraintPs[1].X - constraintPs[0].X - textMetaSize.Width) / 2.0, constraintPs[2].Y + 1.0, textMetaSize.Width, textMetaSize.Height);
			}
			return GetConstraintTextMetaRectangle(dgm, txtElem, rc);
		}
	}
}
