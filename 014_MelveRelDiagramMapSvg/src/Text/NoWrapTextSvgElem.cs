/*
 * Single-line text variant. The constructor passes TextAlignStyle.None, so the inherited
 * GetSvgForamtString always uses this GetStyleString override. Its CSS keeps the text on one line,
 * clipped to Width with an ellipsis.
 */
using Avalonia;
using Avalonia.Media;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Text
{
    public class NoWrapTextSvgElem : AutoWrapTextSvgElem
    {

        public NoWrapTextSvgElem():base(TextAlignStyle.None)
        {
        }
       
        /// <summary>
        /// Unlike the base version, FontSize is used as is, with no 11px minimum.
        /// </summary>
        protected override string GetStyleString(string styleName)
        {
            var style = "<style>\n" +
            "." + styleName + " {\n" +
                    "font:" + FontSize.ToString(CultureInfo.InvariantCulture) + "px " + FontName + ";\n" +
                    "width:" + Width.ToString(CultureInfo.InvariantCulture) + ";\n" +
                    "display:block;\n" +
                    "overflow:hidden;\n" +
                    "white-space: nowrap;\n" +
                    "text-overflow: ellipsis;\n" +
                    "-o-text-overflow: ellipsis;\n" +
                    "}\n" +
            "</style>";

            return style;
        }
    }
}
