/*
 * Draws a circle marker with a border and a white-to-grey fill, then crosses it with an X. Each
 * stroke is a diagonal of the scene bounding box cut to the part inside the ellipse, worked out in
 * diagram coordinates.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia.Media;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
	public class FlowFinal : FixedCircle
	{
		public FlowFinal()
		{
			this.DefaultWidth = FixedDiameter;
			this.DefaultHeight = FixedDiameter;


			this.BorderPattern.IsDraw = true;
			this.BorderPattern.LineColor = Colors.Black;
			this.BorderPattern.LineWidth = 1;

			this.FillPattern.IsFill = true;
			this.FillPattern.FillColor1 = Colors.White;
			this.FillPattern.FillColor2 = Color.FromRgb(215, 219, 223);
			this.FillPattern.FillMode = FillPattern.RegionFillMode.OutSide;
			this.AllowGotoMark = false;
			this.AllowPointMove = false;
			this.VisibleOptimalSize = false;
		}

		protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Avalonia.Point[] screenPoints)
		{
			base.DrawShape(graphics, diagram, screenPoints);

			var fixedSize = this.Size;
			var pc = diagram.GetDiagramPtByScenePt(this.GetCenterPoint());
			var ps = diagram.GetDiagramPtsByScenePts(this.GetScenePos());

			// Diagonal from corner 0 to corner 2; it is drawn only when the intersection yields at
			// least two points, so a null or short result draws nothing.
			var pts = GeoToolkit.IntersectEllipseLine(pc, fixedSize.Width, fixedSize.Height, ps[0], ps[2], true)?.ToArray();
			if (pts != null && pts.Length >= 2)
				graphics.DrawLine(this.BorderPattern.Pen, pts[0], pts[1]);

			// Second diagonal, from corner 3 to corner 1, completing the X.
			pts = GeoToolkit.IntersectEllipseLine(pc, fixedSize.Width, fixedSize.Height, ps[3], ps[1], true)?.ToArray();
			if (pts != null && pts.Length >= 2)
				graphics.DrawLine(this.BorderPattern.Pen, pts[0], pts[1]);
		}
	}
}
