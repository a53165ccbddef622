/*
 * Represents the diagram's page as a fixed, white-filled rectangle and keeps the owning diagram in
 * step with it. Drawing runs in three layers: the base rectangle, then the diagram grid (except
 * for thumbnails), then an L-shaped caption tab around the stereotype and caption text at the
 * top-left corner. When the border points change outside an undo command, the new width and height
 * go to the diagram's display size. Attaching or deleting ports recomputes the diagram's left and
 * top display margins from ports that stick out past the origin. The optimal size either fits the
 * content shapes or falls back to a 500-unit minimum page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
	public class Canvas : Rectangle
	{
		/// <summary>
		/// Minimum width and height that GetOptimalSize applies when the diagram holds no content
		/// shapes.
		/// </summary>
		private int m_size = 500;

		private Size m_sizeMin = new Size(35.0, 25.0);

		public Canvas()
		{
			DefaultWidth = 500;
			DefaultHeight = 500;
			FillPattern.FillColor1 = Colors.White;
			FillPattern.FillColor2 = Colors.White;
			AllowMove = false;
			AllowExpandWhenChildAttach = false;
		}

		public override void Draw(DrawingContext context, IDiagram dgm)
		{
            base.Draw(context, dgm);
            // The grid is drawn after the base fill so it shows over the white background, and the
            // caption border is drawn last so it sits on top of both.
            if (((Views.Diagram)Diagram).DrawType != DrawType.Thumbnail)
			{
				((Views.Diagram)dgm).DrawGrid(context);
			}
			DrawCaptionBorder(context, dgm);
		}

		protected override void DrawStereotype(DrawingContext context, IDiagram dgm, Point[] screenPs)
		{
			if (Stereotype.VisibleStyle != StereotypeVisibleStyle.DoNotDisplay)
			{
				// Icon-and-text is rewritten to text-only on the shared Stereotype object, so the
				// canvas never shows a stereotype icon; the change stays after drawing.
				if (Stereotype.Names.IsNotEmpty() && screenPs.IsNotEmpty() && (Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText))
				{
					Stereotype.VisibleStyle = StereotypeVisibleStyle.TextOnly;
				}
				base.DrawStereotype(context, dgm, screenPs);
			}
		}

		private void DrawCaptionBorder(DrawingContext graphics, IDiagram dgm)
		{
			// Nothing is drawn when there is no visible caption, the border is off, or both Text
			// and FormatDescribe are empty.
			if (TextMeta == null || !TextMeta.Visible || !BorderPattern.IsDraw || (string.IsNullOrEmpty(TextMeta.Text) && string.IsNullOrEmpty(TextMeta.FormatDescribe)))
			{
				return;
			}
			Rect stereotypeAndTextRectangle = GetStereotypeAndTextRectangle(dgm);
			if (!stereotypeAndTextRectangle.IsEmpty())
			{
				// Traces the tab outline: for a caption rect (0,0,80,30) the points are (0,30),
				// (78,30), (81,28) and (81,0), which gives a bottom edge, a small bevel and a
				// right edge.
				Point point = new(stereotypeAndTextRectangle.Left, stereotypeAndTextRectangle.Bottom);
				Point point2 = new(stereotypeAndTextRectangle.Right - 2.0, point.Y);
				Point point3 = new(stereotypeAndTextRectangle.Right + 1.0, point2.Y - 2.0);
				Point point4 = new(point3.X, stereotypeAndTextRectangle.Top);
				// The points are built in scene coordinates and converted through the diagram
				// before drawing with the border pen.
				Point[] diagramPtsByScenePts = dgm.GetDiagramPtsByScenePts(new Point[4] { point, point2, point3, point4 });
				graphics.DrawLines(BorderPattern.Pen, diagramPtsByScenePts);
			}
		}

		/// <summary>
		/// Builds the caption block anchored at the first scene point: width is the wider of
		/// caption and stereotype plus 2, and height is both heights plus 3. For example, text
		/// 60x14 and stereotype 70x12 give 72x29. The stereotype counts only when it has names and
		/// a text-showing style.
		/// </summary>
		private Rect GetStereotypeAndTextRectangle(IDiagram dgm)
		{
			if (TextMeta == null)
			{
				return ExtendClass.EmptyRect;
			}
			Point[] scenePos = ((IElement)this).GetScenePos(false);
			var textMetaSize = TextMeta.GetTextMetaSize(dgm, double.PositiveInfinity);
			Size size = Size.Empty();
			if (Stereotype.Names.IsNotEmpty() && (Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText))
			{
				size = Stereotype.GetSize();
			}
			double width = Math.Max(textMetaSize.Width, size.Width) + 2.0;
			double height = size.Height + textMetaSize.Height + 3.0;
			return new Rect(scenePos[0].X, scenePos[0].Y, width, height);
		}

		public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
		{
			// Every text meta passed in gets the main caption rectangle; txtElem is not consulted.
			return GetTextRectangle(dgm);
		}

		/// <summary>
		/// Places the caption 2 right and 1 down from the corner. With a shown stereotype, it
		/// starts below the stereotype's height and takes the shared caption width, so it lines up
		/// with the stereotype line above it.
		/// </summary>
		private Rect GetTextRectangle(IDiagram dgm)
		{
			if (TextMeta == null)
			{
				return ExtendClass.EmptyRect;
			}
			var textMetaSize = TextMeta.GetTextMetaSize(dgm, double.PositiveInfinity);
			if (Stereotype.Names.IsNotEmpty() && (Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText))
			{
				Size size = Stereotype.GetSize();
				double width = Math.Max(textMetaSize.Width, size.Width) + 2.0;
				Point[] scenePos = ((IElement)this).GetScenePos(false);
				return new Rect(scenePos[0].X + 2.0, scenePos[0].Y + 1.0 + size.Height, width, textMetaSize.Height + 1.0);
			}
			Point[] scenePos2 = ((IElement)this).GetScenePos(false);
			return new Rect(scenePos2[0].X + 2.0, scenePos2[0].Y + 1.0, textMetaSize.Width, textMetaSize.Height);
		}

		protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
		{
			if (TextMeta == null)
			{
				return ExtendClass.EmptyRect;
			}
            var textMetaSize = TextMeta.GetTextMetaSize(dgm, double.PositiveInfinity);
            Size size = Stereotype.GetSize();
			double width = Math.Max(textMetaSize.Width, size.Width) + 2.0;
			// The stereotype line spans the same width as the caption block and is size.Height + 1
			// tall, so it ends exactly where GetTextRectangle starts the caption.
			return new Rect(ps[0].X, ps[0].Y, width, size.Height + 1.0);
		}

		protected override Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] ps)
		{
			// Icon-and-text uses the text-only layout, which matches DrawStereotype turning that
			// style into text-only.
			return GetStereotypeTextRectWhenTextOnly(dgm, ps);
		}

		public override string ToString()
		{
			return "Canvas";
		}

		public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
		{
			Point[] scenePos = ((IElement)this).GetScenePos(false);
			// The outline test runs first, so a point on the border counts as a hit on the canvas
			// even if the polygon test would also accept it. A point strictly inside gets no hit,
			// which leaves the page interior to other elements.
			if (GeoToolkit.PtInLine(scenePt, scenePos))
			{
				return new HitTest(scenePt, this, HitTestCode.Element, this, Cursor.Default, Cursor.Default);
			}
			if (GeoToolkit.PtInPolygon(scenePos, scenePt))
			{
				return null;
			}
			return base.OnHitTest(dgm, scenePt, state);
		}

		public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
		{
			return base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
		}

		protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
		{
			// During undo the whole update, including the base call, is skipped, so replaying
			// commands does not write the display size again.
			if (Diagram == null || !Diagram.IsOperatingUndoCommand)
			{
				base.BorderPointChanged(oldPs, newPs);
				// Sizes are rounded with Convert.ToInt32, which rounds halves to even: a width of
				// 640.5 becomes 640.
				int width = Convert.ToInt32(newPs[1].X - newPs[0].X);
				int height = Convert.ToInt32(newPs[2].Y - newPs[0].Y);
				if (Diagram != null)
				{
					// Only values that differ are written, so an unchanged dimension does not
					// trigger a property update.
					if (Diagram.DisplayWidth != width)
					{
						Diagram.DisplayWidth = width;
					}
					if (Diagram.DisplayHeight != height)
					{
						Diagram.DisplayHeight = height;
					}
					if (Diagram is Views.Diagram diagram)
					{
						diagram.SetDiagramSize();
						((Views.Diagram)Diagram).OnDiagramParamChanged();
					}
				}
			}
		}

		protected override void OnAttachedBy(IShape shape)
		{
			ModifyDiagramDisMain();
		}

		public void AttachPortBorderNoChanged(IPort port)
		{
			ModifyDiagramDisMain();
		}

		private void ModifyDiagramDisMain()
		{
			double topMargin = 0.0;
			// Margins start at 0 and take the minimum, so only ports extending above or left of
			// the origin produce a margin. For example, a BorderNo 0 port whose point 1 is at Y =
			// -12 gives a top margin of 12. Diagram must be non-null here.
			foreach (IPort topPort in GetAttachAllElement().Where((IShape s) => s is Port port && port.BorderNo == 0))
			{
				Point[] topPortPos = ((IElement)topPort).GetScenePos(false);
				topMargin = Math.Min(topPortPos[1].Y, topMargin);
			}
			topMargin -= 0.0;
			double leftMargin = 0.0;
			foreach (IPort leftPort in GetAttachAllElement().Where((IShape s) => s is Port port && port.BorderNo == 3))
			{
				Point[] leftPortPos = ((IElement)leftPort).GetScenePos(false);
				leftMargin = Math.Min(leftPortPos[0].X, leftMargin);
			}
			leftMargin -= 0.0;
			bool marginChanged = false;
			// Each changed side builds a new Margin that keeps the other three sides. Invalidate
			// runs only when at least one side changed.
			if (Diagram.DisMargin.ToLeft != Math.Abs(leftMargin))
			{
				Diagram.DisMargin = new Margin(Convert.ToInt32(Math.Abs(leftMargin)), Diagram.DisMargin.ToTop, Diagram.DisMargin.ToRight, Diagram.DisMargin.ToBottom);
				marginChanged = true;
			}
			if (Diagram.DisMargin.ToTop != Math.Abs(topMargin))
			{
				Diagram.DisMargin = new Margin(Diagram.DisMargin.ToLeft, Convert.ToInt32(Math.Abs(topMargin)), Diagram.DisMargin.ToRight, Diagram.DisMargin.ToBottom);
				marginChanged = true;
			}
			if (marginChanged)
			{
				Diagram.Invalidate();
			}
		}

		internal void DeletePort(IPort port)
		{
			ModifyDiagramDisMain();
		}

		/// <summary>
		/// type and cwidth are ignored. TextMeta must be non-null. The minimum width is the caption
		/// width plus 100.
		/// </summary>
		public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0.0)
		{
			Size optimalSizeWhenAttachElement = GetOptimalSizeWhenAttachElement();
			Size textMetaSize = TextMeta.GetTextMetaSize(Diagram, double.PositiveInfinity);
			double minWidth = textMetaSize.Width + 100.0;
			// Only visible ShapeMeta or AloneText shapes count as content; ports and the canvas
			// itself are left out.
			IShape[] contentShapes = ((IDiagramFun)Diagram).GetAllElement<IShape>(false).Where((IShape s) => s.Visible && !(s is Port) && s != this && (s is ShapeMeta || s is Text.AloneText)).ToArray();
			if (contentShapes.Length == 0)
			{
				double width = optimalSizeWhenAttachElement.Width;
				width = Math.Max(optimalSizeWhenAttachElement.Width, minWidth);
				// With no content, both sides are raised to at least m_size. For example, attach
				// size 300x200 and caption width 40 give width max(300, 140) = 300, raised to 500,
				// and height 500.
				if (width < (double)m_size)
				{
					width = m_size;
				}
				double height = optimalSizeWhenAttachElement.Height;
				if (height < (double)m_size)
				{
					height = m_size;
				}
				height = Math.Max(optimalSizeWhenAttachElement.Height, height);
				optimalSizeWhenAttachElement = new Size(width, height);
				return optimalSizeWhenAttachElement;
			}
			IElement[] elems = contentShapes;
			// With content, the page is the content's bounding right and bottom plus 20. The
			// attach size and the 500 minimum do not apply in this branch.
			Rect rect = CommonFun.GetRect(elems);
			double pageWidth = Math.Max(minWidth, rect.Right + 20.0);
			return new Size(pageWidth, rect.Bottom + 20.0);
		}

		public override List<IShape> GetDragPointControlRangeElements()
		{
			// Returns every shape that is not a text meta, not the canvas itself and not attached
			// to another element (empty AttachID).
			return ((IDiagramFun)Diagram).GetAllElement<IShape>(false).Where((IShape s) => !(s is ITextMeta) && s != Diagram.Canvas && string.IsNullOrEmpty(s.AttachID)).ToList();
		}

		public Point[] GetCaptionBorderPoints(IDiagram dgm)
		{
			// Returns the same four tab points that DrawCaptionBorder draws, but in scene
			// coordinates and without the visibility checks, or an empty array when there is no
			// caption rect.
			Rect stereotypeAndTextRectangle = GetStereotypeAndTextRectangle(dgm);
			if (stereotypeAndTextRectangle != ExtendClass.EmptyRect)
			{
				Point point = new Point(stereotypeAndTextRectangle.Left, stereotypeAndTextRectangle.Bottom);
				Point point2 = new Point(stereotypeAndTextRectangle.Right - 2.0, point.Y);
				Point point3 = new Point(stereotypeAndTextRectangle.Right + 1.0, point2.Y - 2.0);
				Point point4 = new Point(point3.X, stereotypeAndTextRectangle.Top);
				return new Point[4] { point, point2, point3, point4 };
			}
			return Array.Empty<Point>();
		}
	}
}
