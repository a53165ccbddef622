/*
 * Renders text as an SVG foreignObject holding an XHTML div, so the browser wraps it inside the
 * element's box. GetSvgForamtString builds a style block and the markup on each call. The
 * alignment passed to the constructor picks the style: Right uses GetSpecialStyleString, and every
 * other value uses GetStyleString, which adds centering only for Center. Subclasses change the
 * output by overriding these style methods.
 */
using Avalonia;
using System.Net;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Text
{
    public class AutoWrapTextSvgElem : BaseTextSvgElem
    {
        private TextAlignStyle m_alignStyle = TextAlignStyle.Left;

        public AutoWrapTextSvgElem(TextAlignStyle alignStyle)
        {
            m_alignStyle = alignStyle;
        }

        public override string GetSvgForamtString(out string defs)
        {
            // No defs are produced, so callers get null here on every path.
            defs = null;

            // Null or empty text gives null, not an empty element.
            if (string.IsNullOrEmpty(Text)) return null;



            // A new GUID on each call gives every rendered text its own class, so styles from
            // several texts do not collide. The leading underscore keeps the name from starting
            // with a digit, which a CSS class selector cannot do.
            string styleName = "_" + System.Guid.NewGuid().ToString();

            var style = (m_alignStyle == TextAlignStyle.Right ? GetSpecialStyleString(styleName) : GetStyleString(styleName)) + "\n";


            // Invariant culture writes decimal points as '.', for example 12.5 and not 12,5.
            // HtmlEncode keeps characters such as < and & in the text from breaking the markup.
            var content = "<foreignObject x = \"" + Location.X.ToString(CultureInfo.InvariantCulture) + "\" y = \"" + Location.Y.ToString(CultureInfo.InvariantCulture) + "\" width = \"" + Width.ToString(CultureInfo.InvariantCulture) + "\" height = \"" + Height.ToString(CultureInfo.InvariantCulture) + "\" >\n" +
                "<div class=\"" + styleName + "\" xmlns=\"http://www.w3.org/1999/xhtml\">\n" + WebUtility.HtmlEncode(Text) + "\n</div>\n</foreignObject>";


            return style + content;
        }

        protected virtual string GetWordBreakStyleString(string styleName)
        {
            var style = "<style>\n";

            var fSize = FontSize;

            style += "." + styleName + " {\n" +
                            "font:" + fSize.ToString(CultureInfo.InvariantCulture) + "px " + FontName + ";\n" +
                            "overflow-wrap: break-word;\n" +
                            "word-break: break-all;\n" +
                            "white-space: normal;\n" +
                            "}\n";

            style += "</style>";

            return style;
        }

        protected virtual string GetSpecialStyleString(string styleName)
        {
            var alignStyle = "text-align:right;\n";

            // Sizes below 11 are raised to 11, so a FontSize of 9 renders at 11px; larger sizes
            // pass through unchanged.
            var fSize = FontSize < 11 ? 11 : FontSize;

            var style = "<style>\n";

            style +=
                "." + styleName + " {\n" +
                "color:" + FontColor.ToString().TrimStart('#') + ";\n" +
                        "font:" + fSize.ToString(CultureInfo.InvariantCulture) + "px " + FontName + ";\n" +
                        "overflow:hidden;\n" +
                        alignStyle +
                        "margin: 0!important;\n"+
                        "padding: 2px 0!important;\n" +
                        "display:table;\n" +
                        "width: 100 %;\n" +
                        "height: 100 %;\n" +
                        "}\n" +
                        "" + styleName + " div {\n" +
                        "display:table-cell;\n" +
                        "height: 15px;\n" +
                        "</style>";
            return style;

        }

        protected virtual string GetStyleString(string styleName)
        {
            var fSize = FontSize < 11 ? 11 : FontSize;
            var style = string.Empty;
            style = "<style>\n";

            style +=
                "." + styleName + " {\n" +
                "color:" + FontColor.ToString().TrimStart('#') + ";\n" +
                        "font:" + fSize.ToString(CultureInfo.InvariantCulture) + "px " + FontName + ";\n" +
                        "overflow:hidden;\n";
            // Left and None add no text-align, so the browser default applies.
            if (m_alignStyle == TextAlignStyle.Center)
            {
                style += "text-align:center;\n";
                        
            }

            style += "}\n";
            style += "</style>";
            return style;
        }
    }
}
