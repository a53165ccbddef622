/*
 * Draws a thin filled bar that can lie horizontally or vertically, and centers its texts beneath
 * it. The Rotated flag drives GetOptimalSize and UpdateSize, which swap the long and short sides.
 * Rotate flips the flag through the diagram and then rotates the current border points.
 * ReadValueFrom and WriteValueTo keep the flag under the "rotated" key. The text overrides stack
 * on one another: the main text goes below the bar, stereotype text below the main text,
 * constraint text below either, and tag values below the first Merge text.
 */
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class Join : Rectangle, IRotate
    {
        public Join()
        {
            // Defaults give a 150 by 9 bar, and OPTIMAL_WIDTH is the shorter 60 length that
            // GetOptimalSize offers.
            DEFAULT_WIDTH = 150;
            OPTIMAL_WIDTH = 60;
            FILL_MARGIN = 2;
            MIN_HEIGHT = 9;
            MinSize = new Size(6, 6);
            BorderPattern.IsDraw = true;
            BorderPattern.LineWidth = 1;
            BorderPattern.LineColor = Colors.Black;
            AllowChangeBorderByTextChanged = false;
            AllowExpandParentWhenAttach = false;
        }

        private int DEFAULT_WIDTH;
        private int OPTIMAL_WIDTH;
        private int FILL_MARGIN;
        private int MIN_HEIGHT;

        public virtual bool Rotated { get; set; }

        protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            base.DrawShape(graphics, diagram, screenPoints);
            // The base border is drawn first, then a solid rectangle in the line color is filled
            // inside it, inset by line width plus margin from corners 0 and 2. With LineWidth 1
            // and margin 2, corners (0,0) and (60,9) give a fill from (3,3) to (57,6).
            var center = new Point(screenPoints[0].X + BorderPattern.LineWidth + FILL_MARGIN,
                screenPoints[0].Y + BorderPattern.LineWidth + FILL_MARGIN);
            var p2 = new Point(screenPoints[2].X - BorderPattern.LineWidth - FILL_MARGIN,
                screenPoints[2].Y - BorderPattern.LineWidth - FILL_MARGIN);
            var brush = new SolidColorBrush(BorderPattern.LineColor, 1);
            var rc = new Rect(center.X, center.Y, p2.X - center.X, p2.Y - center.Y);
            graphics.DrawRectangle(brush, null, rc);
        }

        /// <summary>
        /// Returns 60 by 9, or 9 by 60 when rotated, and ignores both arguments.
        /// </summary>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, double cwidth = 0)
        {
            if (Rotated)
                return new Size(MIN_HEIGHT, OPTIMAL_WIDTH);
            else
                return new Size(OPTIMAL_WIDTH, MIN_HEIGHT);
        }

        protected override Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (string.IsNullOrEmpty(txtElem.Text) || !txtElem.Visible)
                return ExtendClass.EmptyRect;
            var rc = this.GetScenePos();
            var size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);

            // Centers the text between the X of points 0 and 1 and puts it one unit below point 2.
            // For a bar from 0 to 60 and a text width of 20, x = (60 - 20) / 2 = 20.
            var x = rc[0].X + (rc[1].X - rc[0].X - size.Width) / 2;
            return new Rect(x, rc[2].Y + 1, size.Width, size.Height);
        }

        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            Point[] ps;
            if (TextMeta != null && !string.IsNullOrEmpty(TextMeta.Text) && TextMeta.Visible)
                ps = TextMeta.GetScenePos();
            else
                ps = this.GetScenePos();

            double x;
            // With stereotype names, the 16-unit icon sits one unit right of the centered
            // stereotype text, so an anchor of 0..60 and a text width of 20 give (0 + 60 + 20) / 2
            // + 1 = 41. Without names the icon is centered: (60 - 16) / 2 = 22.
            if (ExtendClass.IsNotEmpty(Stereotype.Names))
            {
                var size = Stereotype.GetSize();
                x = (ps[0].X + ps[1].X + size.Width) / 2 + 1;
            }
            else
            {
                x = (ps[0].X + ps[1].X - 16) / 2;
            }
            var y = ps[2].Y + 1;
            return new Rect(x, y, 16, 16);
        }

        protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            // The passed points are replaced, so the stereotype text is centered below the visible
            // main text or, when there is none, below the bar.
            if (TextMeta != null && !string.IsNullOrEmpty(TextMeta.Text) && TextMeta.Visible)
                ps = TextMeta.GetScenePos();
            else
                ps = this.GetScenePos();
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
            var ps = this.GetScenePos();
            // The anchor is the stereotype text rectangle when names exist and the style shows
            // text. Otherwise it is the main text when that is visible and non-empty, and
            // otherwise the bar.
            if (ExtendClass.IsNotEmpty(Stereotype.Names) && (Stereotype.VisibleStyle == StereotypeVisibleStyle.Default ||
                                                             Stereotype.VisibleStyle ==
                                                             StereotypeVisibleStyle.Text))
                ps = GetStereotypeTextRectangle(dgm, ps).GetPoints();
            else if (TextMeta.Visible && !string.IsNullOrEmpty(TextMeta.Text))
                ps = TextMeta.GetScenePos();

            var size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);

            return new Rect(ps[0].X + (ps[1].X - ps[0].X - size.Width) / 2, ps[2].Y + 1, size.Width,
                size.Height);
        }

        protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            // Tag values go under the first Merge text when there is one; otherwise they share the
            // constraint placement.
            var textMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Merge);
            if (textMeta != null)
            {
                Point[] ps = textMeta.GetScenePos();
                var size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                return new Rect(ps[0].X + (ps[1].X - ps[0].X - size.Width) / 2, ps[2].Y + 1, size.Width,
                    size.Height);
            }

            return GetConstraintTextMetaRectangle(dgm, txtElem, rc);
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("rotated", (ed) =>
            {
                if (bool.TryParse(ed.Value, out var val))
                    Rotated = val;
            }, !isTemplate);
            // An unparsable "rotated" value leaves the flag unchanged. Default sizes are
            // recomputed only when no diagram is set or the diagram does not yet hold this
            // element's ID.
            if (Diagram == null || Diagram.GetElement(ID) == null)
                UpdateSize();
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Write("rotated", Rotated);
        }

        public virtual void Rotate()
        {
            // Requires Diagram to be set. The flag is flipped through UpdateValue before the
            // current scene corners are rotated and applied as the new border.
            Diagram.UpdateValue(this, "Rotated", !Rotated);
            var newPoints = CommonFun.GetRotate(this.GetScenePos());
            Diagram.UpdateBorderPoints(this, newPoints);
        }

        protected virtual void UpdateSize()
        {
            // Rotated defaults swap the sides, giving a bar 9 wide by 150 tall.
            if (Rotated)
            {
                DefaultWidth = MIN_HEIGHT;
                DefaultHeight = DEFAULT_WIDTH;
            }
            else
            {
                DefaultWidth = DEFAULT_WIDTH;
                DefaultHeight = MIN_HEIGHT;
            }
        }
    }
}
