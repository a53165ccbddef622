/*
 * Draws a small fixed circle with an outline and an inner filled disc whose diameter is a clamped
 * percentage of the outer width. The constructor turns fill off so the base pass draws only the
 * border, and DrawShape then paints the disc on top.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;
using System.ComponentModel;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
	public class FinalNode : FixedCircle
	{
		protected const int MAX_PERCENT = 80;
		protected const int MIN_PERCENT = 30;

		public FinalNode() : base()
		{
			// Written to the field directly, so the 30 to 80 clamp in FillPercent does not run for
			// this start value.
			m_fillPercent = 50;

			this.FixedDiameter = 16;
			this.DefaultWidth = FixedDiameter;
			this.DefaultHeight = FixedDiameter;

			this.BorderPattern.IsDraw = true;
			this.BorderPattern.DashStyle = MelveRel.DiagramMap.Core.Common.LineDashStyle.Solid;
			this.BorderPattern.LineColor = Colors.Black;
			this.BorderPattern.LineWidth = 1;

			this.FillPattern.IsFill = false;
			this.FillPattern.FillColor1 = Colors.Black;
			this.FillPattern.FillColor2 = Colors.Black;
			this.FillPattern.FillMode = MelveRel.DiagramMap.Core.Common.FillPattern.RegionFillMode.OutSide;
			this.VisibleOptimalSize = false;
		}


		protected int m_fillPercent;
		[DefaultValue(50)]
		public virtual int FillPercent
		{
			get => this.m_fillPercent; 
			set 
			{
				// Out-of-range values are clamped rather than rejected: 95 becomes 80 and 10
				// becomes 30.
				if (value > MAX_PERCENT)
					this.m_fillPercent = MAX_PERCENT;
				else if (value < MIN_PERCENT)
					this.m_fillPercent= MIN_PERCENT;
				else
					this.m_fillPercent = value;
			}
		}

		protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
		{
			// Fill is forced off so the base pass draws only the ring; the inner disc is painted
			// separately with FillBrush.
			this.FillPattern.IsFill = false;
			base.DrawShape(graphics, diagram, screenPoints);

			var ps = GetScenePos();
			var pc = diagram.GetDiagramPtByScenePt(new Point((ps[0].X + ps[1].X)/2, (ps[1].Y + ps[2].Y)/2));
			// Width times FillPercent over 200 is a radius, so the disc's diameter is FillPercent
			// percent of the width: width 16 at 50 gives radius 4, diameter 8.
			var r = (ps[1].X - ps[0].X)*FillPercent/200;
			Rect rc = new Rect(pc.X - r, pc.Y - r, r*2, r*2);
			graphics.DrawEllipse(FillPattern.FillBrush, null, rc);
		}
	}
}
