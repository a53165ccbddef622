/*
 * Renders a circle sized from the element's width with a centred label, "H*" when IsDeepth is set
 * and "H" otherwise; GetSvgShapeString supplies the circle and FormOtherNode the label.
 */
using MelveRel.DiagramMap.Svg.Common;
using Avalonia;
using Newtonsoft.Json;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 活动子图的深度或浅度历史连接器
    /// </summary>
    public class DepthOrShallowHisConnector : BaseShapeSvgElem
    {
        public bool IsDeepth {
            get;
            set;
        }

        public DepthOrShallowHisConnector(bool isDeepth) {
            IsDeepth = isDeepth;
        }

        string Text {
            get;
            set;
        }

        protected override string GetSvgShapeString() {
            // The radius is truncated to an integer, so for Width 25 r is 12 and the circle centre
            // sits at Location+12, half a unit off the label's centre at Location+12.5.
            int r = (int)(Width/2);
          

            double x = Location.X + r;
            double y = Location.Y + r;

            string str = "<circle ";
            str = str + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";

            // Returned without a closing tag so style attributes can be appended.
            return str ;
        }

        protected override string FormOtherNode(out string def)
        {
            def = string.Empty;
            string text = IsDeepth ? "H*":"H";
            Point pt = new Point(Location.X + Width / 2 , Location.Y +Height / 2);
           
            string str = "<text x=\"" + pt.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + pt.Y.ToString(CultureInfo.InvariantCulture) + "\" font-family=\"Tahoma\" fill=\"rgb(51,51,51)\" font-size=\"9pt\" text-anchor=\"middle\" dominant-baseline=\"middle\" >" + text + "</text>";
          return str;
        }
    }
}
