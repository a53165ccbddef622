/*
 * Draws a shape as an ellipse inside the bounding box of its four scene points and keeps that box
 * square. Squareness is kept both when points are revised and when a single corner is dragged. Its
 * endpoint and cross inference helpers are created on first use and reused after that. Lines that
 * are not rectangular have their attachment point moved onto the ellipse along the ray from the
 * centre, and their stored end point is cleared once creation finishes.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement;
using Avalonia;
using Avalonia.Media;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
	public class Circle : ShapeMeta
	{
		private IElementEndPointPositionInfer m_endPointPostionInfer = null;

		private ICrossInfor m_crossInfer = null;

		public override int DefaultWidth { get; set; } = 50;


		public override int DefaultHeight { get; set; } = 50;


		/// <summary>
		/// The endpoint and cross inference helpers are each built on first access and cached in
		/// their fields.
		/// </summary>
		public override IElementEndPointPositionInfer EndPointPostionInfer
		{
			get
			{
				if (m_endPointPostionInfer == null)
				{
					m_endPointPostionInfer = new CircleInfer(this);
				}
				return m_endPointPostionInfer;
			}
		}

		public override ICrossInfor CrossInfer
		{
			get
			{
				if (m_crossInfer == null)
				{
					m_crossInfer = new MiddleCrossInfer(this);
				}
				return m_crossInfer;
			}
		}

		public Circle()
		{
			AllowChangeBorderByTextChanged = false;
			AllowGotoMark = false;
			// A minimum of 12x12 applies, and the size cannot be dragged out while the shape is
			// being created, so a new circle takes its default size.
			MinSize = new Size(12.0, 12.0);
			AllowDragSizeWhenCreating = false;
		}

		protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
		{
			Rect rect = GeoToolkit.GetRect(screenPs);
			context.DrawEllipse(null, BorderPattern.Pen, rect);
		}

		protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
		{
			Rect rect = GeoToolkit.GetRect(screenPs);
			context.DrawEllipse(FillPattern.FillBrush, null, rect);
		}

		/// <summary>
		/// distance is ignored. Border 0 gives the midpoint at scenePos[0].Y, border 1 the midpoint
		/// at scenePos[1].X, border 2 the midpoint at scenePos[2].Y and border 3 the midpoint at
		/// scenePos[0].X. Any other number gives the centre. For the box (0,0)-(50,50) these are
		/// (25,0), (50,25), (25,50), (0,25) and (25,25).
		/// </summary>
		public override Point GetDistancePoint(int borderNo, double distance)
		{
			Point[] scenePos = ((IElement)this).GetScenePos(false);
			if (scenePos.Length == 0)
			{
				return ExtendClass.EmptyPoint;
			}
			double centerX = (scenePos[1].X + scenePos[0].X) / 2.0;
			double centerY = (scenePos[2].Y + scenePos[1].Y) / 2.0;
			switch (borderNo)
			{
				case 0:
					return new Point(centerX, scenePos[0].Y);
				case 2:
					return new Point(centerX, scenePos[2].Y);
				case 1:
					return new Point(scenePos[1].X, centerY);
				case 3:
					return new Point(scenePos[0].X, centerY);
			}
			return new Point(centerX, centerY);
		}

		/// <summary>
		/// Returns half the side's length for the given border, rounded by Convert.ToInt32, so a
		/// 50-wide circle gives 25. point is ignored, and an unknown border gives 0.
		/// </summary>
		public override int GetPointDistance(int borderNo, Point point)
		{
			Point[] scenePos = ((IElement)this).GetScenePos(false);
			switch (borderNo)
			{
				case 0:
					return Convert.ToInt32((scenePos[1].X - scenePos[0].X) / 2.0);
				case 2:
					return Convert.ToInt32((scenePos[2].X - scenePos[3].X) / 2.0);
				case 1:
					return Convert.ToInt32((scenePos[2].Y - scenePos[1].Y) / 2.0);
				case 3:
					return Convert.ToInt32((scenePos[3].Y - scenePos[0].Y) / 2.0);
			}
			return 0;
		}

		public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
		{
			deltaPoint = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
			// Only single-point drags are constrained; moves of several points keep the base
			// delta.
			if (movEle.MovedPoints.Count == 1)
			{
				double dx = 0.0;
				double dy = 0.0;
				switch (movEle.MovedPoints[0].Index)
				{
					case 0:
					case 2:
						// Corners 0 and 2 move equally on both axes by the smaller component:
						// dragging by (10,4) becomes (4,4).
						dx = Math.Min(deltaPoint.X, deltaPoint.Y);
						dy = dx;
						break;
					case 1:
					case 3:
						{
							// Corners 1 and 3 move by equal amounts of opposite sign, with the
							// sign taken from X: (10,-4) becomes (4,-4). Any other index leaves dx
							// and dy at 0, so the drag is cancelled.
							double step = Math.Min(Math.Abs(deltaPoint.X), Math.Abs(deltaPoint.Y));
							if (deltaPoint.X > 0.0)
							{
								dx = step;
								dy = 0.0 - step;
							}
							else
							{
								dx = 0.0 - step;
								dy = step;
							}
							break;
						}
				}
				deltaPoint = new Point(dx, dy);
			}
			return deltaPoint;
		}

		public override Point[] GetRevisePoint(Point[] ps)
		{
			// Arrays that do not have exactly four points are returned untouched.
			if (ps.Length != 4)
			{
				return ps;
			}
			double width = ps[1].X - ps[0].X;
			double height = ps[2].Y - ps[1].Y;
			if (width != height)
			{
				// The array is modified in place, squared to the larger side and anchored at
				// ps[0]: (0,0),(40,0),(40,30),(0,30) becomes a 40x40 square.
				double side = Math.Max(width, height);
				ps[1] = new Point(ps[0].X + side, ps[1].Y);
				ps[2] = new Point(ps[1].X, ps[1].Y + side);
				ps[3] = new Point(ps[0].X, ps[2].Y);
			}
			return ps;
		}

		public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0.0)
		{
			return new Size(DefaultWidth, DefaultHeight);
		}

		public override void NotifyConnEndPointLineCreatedCompleted(ILine line)
		{
			// For a non-rectangular line, the end attached to this circle is reset to EmptyPoint.
			// When the start is not attached here, the end is cleared.
			if (line.LineType != LineType.Rectangular)
			{
				if (line.Start.AttachElem == this)
				{
					line.Start.SetPoint(ExtendClass.EmptyPoint);
				}
				else
				{
					line.End.SetPoint(ExtendClass.EmptyPoint);
				}
			}
		}

		public override Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
		{
			if (line.LineType != LineType.Rectangular)
			{
                var point = GetCenterPoint();
				Point[] scenePos = ((IElement)this).GetScenePos(false);
                // Intersects the ellipse with the line from the centre to crossPt and takes the
                // first intersection, or keeps crossPt when there is none.
                var source = GeoToolkit.IntersectEllipseLine(GetCenterPoint(), scenePos[1].X - scenePos[0].X, scenePos[2].Y - scenePos[1].Y, point, crossPt, true);
				if (source.Count() > 0)
				{
					return source.ElementAt(0);
				}
				return crossPt;
			}
			return base.GetPointCorrection(line, ep, crossPt);
		}
	}
}
