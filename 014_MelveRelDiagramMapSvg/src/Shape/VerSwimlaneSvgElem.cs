/*
 * Lays out a swimlane with a horizontal header before the base text rendering runs. All texts are
 * kept horizontal, and the title is placed at the top-left and shifted down by its height. The
 * stereotype is left unrotated, aligned far vertically and centred horizontally.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public partial class VerSwimlaneSvgElem : BaseShapeSvgElem
    {
        protected override void SplitComplete()
        {
            foreach (var t in TextElems)
            {
                t.IsVer = false;
            }
        }

        protected override string GetAllTextSvgString()
        {
            if(TextElems.Count > 0)
            {           
                TextElems[0].VerAlign = StringAlignment.Near;
                TextElems[0].HorAlign = StringAlignment.Near;
                // The title moves down by exactly its own height; for example, a text at Y 10 with
                // height 16 moves to Y 26.
                TextElems[0].Location = new Point(TextElems[0].Location.X, TextElems[0].Location.Y + TextElems[0].Height);
            }

            if(StereotypeTextSvgElem != null)
            {   
                StereotypeTextSvgElem.IsVer = false;
                StereotypeTextSvgElem.VerAlign = StringAlignment.Far;
                StereotypeTextSvgElem.HorAlign = StringAlignment.Center;
                StereotypeTextSvgElem.IsRotate = false;
                StereotypeTextSvgElem.RotateAngle = 0;
            }

            return base.GetAllTextSvgString();
        }
    }
}
