/*
 * Base for circular activity markers whose width and height stay equal and tied to FixedDiameter.
 * Setting either default dimension writes both plus FixedDiameter, and LoadCompleted re-reads the
 * diameter from the loaded scene width. Grid alignment, marks and point moves are turned off.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;
using System.ComponentModel;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
	public class FixedCircle : SmallCircle
	{
		[Browsable(false)]
		public virtual int FixedDiameter { get; protected set; } = 18;

		public override int DefaultHeight
		{
			get => base.DefaultHeight;
			// Writing one dimension also writes the other and FixedDiameter, so the shape stays a
			// circle; DefaultWidth mirrors this.
			set { base.DefaultHeight = value; base.DefaultWidth = value; this.FixedDiameter = value; }
		}

		public override int DefaultWidth 
		{
			get => base.DefaultWidth;
			set { base.DefaultWidth = value; base.DefaultHeight = value; this.FixedDiameter = value; }
		}
		

		public FixedCircle() : base()
		{
			this.DefaultWidth = FixedDiameter;
			this.DefaultHeight = FixedDiameter;

			this.BorderPattern.IsDraw = false;

			this.FillPattern.IsFill = true;
			this.FillPattern.FillColor1 = Colors.Black;
			this.FillPattern.FillColor2 = Colors.Black;
			this.FillPattern.FillMode = MelveRel.DiagramMap.Core.Common.FillPattern.RegionFillMode.None;
			this.AllowAlignByGrid = false;
			this.AllowGotoMark = false;
			this.AllowPointMove = false;
			this.VisibleOptimalSize = false;

			this.ToAttachElemEdgeDistance = 0;
		}

		public override void LoadCompleted(IDiagram dgm)
		{
			base.LoadCompleted(dgm);

			var ps = GetScenePos();

			// Keeps FixedDiameter in step with the width actually loaded; the cast truncates, so a
			// width of 20.6 gives 20.
			if (this.FixedDiameter != ps[1].X - ps[0].X)
				this.FixedDiameter = (int)(ps[1].X - ps[0].X);
		}
	}
}
