/*
 * Shows a state interaction frame as an unfilled element with a dotted gray border. Its text is
 * placed centered beneath the frame, and it takes part in hit testing only while the diagram is in
 * design mode.
 */
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1200 // Using directives should be placed correctlya

using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using LineDashStyle = MelveRel.DiagramMap.Core.Common.LineDashStyle;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    public class StateInteraction : BaseUI
    {
        public StateInteraction()
        {
            FillPattern.IsFill = false;
            BorderPattern.IsDraw = true;
            BorderPattern.LineColor = Color.FromRgb(170, 170, 170);
            BorderPattern.DashStyle = LineDashStyle.Dot;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Null text yields the empty rectangle, so no label area is reserved.
            if (txtElem.Text != null)
            {
                var pts = GetScenePos(false);
                var sz = dgm.MeasureString(txtElem.Text, txtElem.FontPattern);
                // The label is centered across the width of the top edge and set 1 unit below
                // corner 3's Y, with one unit of padding added to the measured size.
                return new Rect(
                    pts[0].X + ((pts[1].X - pts[0].X - sz.Width) / 2),
                    pts[3].Y + 1,
                    sz.Width + 1,
                    sz.Height + 1);
            }

            return ExtendClass.EmptyRect;
        }

        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            return dgm.DesignMode ? base.OnHitTest(dgm, scenePt, state) : null;
        }
    }
}
