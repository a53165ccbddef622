/*
 * Adds a filled black inner circle, stroked with the element's border size and colour and tagged
 * with its owner ID.
 */
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class FinalNodeSvgElem : BaseCircleSvgElem
    {
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            // The radius is Width/4 truncated and the centre is Location+2r, so Width 30 gives r 7
            // and centre Location+14, one unit short of the true middle.
            int r = (int)(Width / 4);


            double x = Location.X + r * 2;
            double y = Location.Y + r * 2;
            var fillColor = Avalonia.Media.Colors.Black;

            string str = "<circle ";
            str = str + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";
            str = str + "fill=\"rgb(" + fillColor.R.ToString() + "," + fillColor.G.ToString() + "," + fillColor.B.ToString() + ")\" ";
            str = str + "stroke-width=\"" + BorderSize.ToString() + "\" ";
            str = str + "stroke=\"rgb(" + BorderColor.R.ToString() + "," + BorderColor.G.ToString() + "," + BorderColor.B.ToString() + ")\" " + GetBelongIDString(ID) + "/>";

            return str;
        }
    }
}
