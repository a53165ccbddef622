/*
 * Renders an image element that is either a summary picture or an overview of another diagram,
 * choosing its content by image type and by SvgCreateor.ClientRun. In client runs, an overview
 * becomes a PNG data URI image plus a caption polyline. Otherwise an overview shows the bound
 * diagram's SVG, fetched through SvgCreateor.OnGetDiagramSvg and rewritten into a nested,
 * positioned svg element. Text is drawn for summaries and in client runs, and the stereotype
 * string is appended in every case.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 摘要或总览图图元
    /// </summary>
    public class ImageSummarySvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// Parsed from imgType: "0" is Summary and "1" is Overview; any other value leaves the
        /// field at its default, Summary.
        /// </summary>
        public enum ImageType
        {
            Summary = 0,
            Overview
        }
        //标题点字符串
        string _captionPts = string.Empty;
        //红框标识的图ID
        string _bindingDgmID = string.Empty;
        ImageType _imageType;
        private List<Point> _captionPoints = new List<Point>();

        protected override void AnalysisMainBodyOther()
        {
            base.AnalysisMainBodyOther();
          
            string strType = Node.GetAttribute("imgType");
            if (strType == "0")
                 _imageType = ImageType.Summary;
            else if (strType == "1")
                _imageType = ImageType.Overview;
          
            string strPts = Node.GetAttribute("captionPts");
            _captionPoints = AnalysisPoints(strPts);
            _bindingDgmID = Node.GetAttribute("bindingDgmID");
            
            // Summaries start with the border turned off, and GetBaseElementSvgForamtString then
            // replaces it with a transparent border.
            if (_imageType == ImageType.Summary)
            {
                this.IsDrawBorder = false;
            }
        }

        protected override string GetBaseElementSvgForamtString(out string defs)
        {
            // A hidden border is turned into a transparent one so that border attributes are still
            // emitted; this mutates IsDrawBorder, so later calls see it as on.
            if (!this.IsDrawBorder) {
                this.IsDrawBorder = true;
                this.BorderColor = Avalonia.Media.Colors.Transparent;
            }
            return base.GetBaseElementSvgForamtString(out defs);
        }
        /// <summary>
        /// 获取图片元素字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetImageString()
        {
            if (_imageType == ImageType.Summary) {
                return base.GetImageString();
            }
            else if (SvgCreateor.ClientRun){
                // The client path embeds ImageBase64 as a PNG data URI at the element's bounds; it
                // returns null when there is no image data and prefixes a newline otherwise.
                string dataUri = string.Empty;
                if (!string.IsNullOrEmpty(ImageBase64)) {
                    dataUri = "data:image/png;base64," + ImageBase64;
                }
                string str = string.Empty;
                if(!string.IsNullOrEmpty(dataUri))
                    str = "<image href=\"" + dataUri + "\" x=\"" + Location.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + Location.Y.ToString(CultureInfo.InvariantCulture) + "\" width=\"" + Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + Height.ToString(CultureInfo.InvariantCulture) + "\" />";
                if (string.IsNullOrEmpty(str))
                    return null;
                else return "\n" + str;
            }
            else {
                // Otherwise the bound diagram's SVG is fetched by ID and placed at the element's
                // bounds cast to integers; an empty result yields null.
                string svg = SvgCreateor.OnGetDiagramSvg(_bindingDgmID);
                if (!string.IsNullOrEmpty(svg)) {
                    string str = PrepareSvgWithPosition(svg, (int)Location.X, (int)Location.Y, (int)Width, (int)Height);
                    return str;
                }
                else
                {
                    return null;
                }
            }
        }
        public string PrepareSvgWithPosition(string svgText, int x = 50, int y = 50, int width = 540, int height = 340)
        {
            // 1. 解析SVG尺寸信息
            var sizeCalc = new global::MelveRel.DiagramMap.Svg.Common.SvgSizeCalculator();
            var sizeInfo = sizeCalc.CalculateBoundingBox(svgText);
            // The measured box is widened so its minimum never exceeds 0 and its maximum gains 20
            // units on each axis; the viewBox width and height are then taken directly from those
            // maximum values.
            sizeInfo.MinX = Math.Min(0, sizeInfo.MinX);
            sizeInfo.MinY = Math.Min(0, sizeInfo.MinY);
            sizeInfo.MaxX = sizeInfo.MaxX + 20; //因为拉应力线条加粗外置的角部会露出来，可能需要缩放；
            sizeInfo.MaxY = sizeInfo.MaxY + 20;
            Avalonia.Rect vbRc = new Avalonia.Rect(sizeInfo.MinX, sizeInfo.MinY, sizeInfo.MaxX, sizeInfo.MaxY);

            svgText = RemoveXmlDeclaration(svgText);
            svgText = svgText.Trim();

            // A root svg element has its attributes rewritten in place; any other content is
            // wrapped in a new svg element with no viewBox.
            if (svgText.StartsWith("<svg", StringComparison.OrdinalIgnoreCase))
            {
                return UpdateSvgAttributes(svgText, x, y, width, height, vbRc);
            }
            else
                return WrapSvgContent(svgText, x, y, width, height);
        }

        private string RemoveXmlDeclaration(string svgText)
        {
            svgText = svgText.Trim();
            // Only a leading, lower-case "<?xml" declaration is removed, up to its closing "?>".
            if (svgText.StartsWith("<?xml"))
            {
                int endPos = svgText.IndexOf("?>");
                if (endPos > 0)
                {
                    svgText = svgText.Substring(endPos + 2).Trim();
                }
            }
            return svgText;
        }

        private string UpdateSvgAttributes(string svgText, int x, int y, int width, int height, Avalonia.Rect vbRc)
        {
            // The first '>' ends the opening svg tag; only that tag is edited, and the children
            // are appended unchanged.
            int tagEnd = svgText.IndexOf('>');
            if (tagEnd <= 0) return svgText;

            // Set viewBox string
            string ViewBox = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}"
                    , vbRc.X, vbRc.Y, vbRc.Width, vbRc.Height);

            string svgTag = svgText.Substring(0, tagEnd + 1);
            string restContent = svgText.Substring(tagEnd + 1);

            // The leading spaces on x, y, width and height keep the search from matching inside
            // names such as stroke-width.
            svgTag = ProcessSingleAttribute(svgTag, " x", x.ToString());
            svgTag = ProcessSingleAttribute(svgTag, " y", y.ToString());
            svgTag = ProcessSingleAttribute(svgTag, " width", width.ToString());
            svgTag = ProcessSingleAttribute(svgTag, " height", height.ToString());
            svgTag = ProcessSingleAttribute(svgTag, "overflow", "visible");
            svgTag = ProcessSingleAttribute(svgTag, "preserveAspectRatio", "xMinYMin  meet");
            svgTag = ProcessSingleAttribute(svgTag, "viewBox", ViewBox);
            return svgTag + restContent;
        }

        private string RemoveViewBoxAttribute(string svgTag)
        {
            int start = svgTag.IndexOf("viewBox=", StringComparison.OrdinalIgnoreCase);
            if (start < 0) return svgTag;

            int valueStart = svgTag.IndexOf('"', start);
            if (valueStart < 0) valueStart = svgTag.IndexOf('\'', start);
            if (valueStart < 0) return svgTag;

            char quoteChar = svgTag[valueStart];
            int valueEnd = svgTag.IndexOf(quoteChar, valueStart + 1);
            if (valueEnd < 0) return svgTag;

            int start1 = start;
            for (int i = start - 1; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(svgTag[i]))
                {
                    start1 = i + 1;
                    break;
                }
            }
            string before = svgTag.Substring(0, start1);
            string after = svgTag.Substring(valueEnd + 1);
            svgTag = before + after;
            return svgTag;
        }

        private string ProcessSingleAttribute(string svgTag, string attrName, string attrValue)
        {
            string attrStart = attrName + "=\"";
            // The search ignores case and needs a double-quoted value; for <svg width="100">,
            // valStart is 12 and valEnd is 15, so "100" is replaced and the rest of the tag is
            // kept.
            int start = svgTag.IndexOf(attrStart, StringComparison.OrdinalIgnoreCase);
            if (start >= 0)
            {
                int valStart = start + attrStart.Length;
                int valEnd = svgTag.IndexOf('"', valStart);
                if (valEnd > valStart)
                {
                    string before = svgTag.Substring(0, valStart);
                    string after = svgTag.Substring(valEnd);
                    return before + attrValue + after;  // 直接替换
                }
            }
            // When the attribute is not found, it is inserted right after "<svg"; callers pass
            // only tags that start with "<svg", so the insertion lands at index 4.
            int insertPos = svgTag.IndexOf("<svg") + 4;
            return svgTag.Insert(insertPos, $" {attrName}=\"{attrValue}\"");
        }


        private string WrapSvgContent(string content, double x, double y,double width, double height)
        {
            // Invariant formatting keeps decimal points as dots, and overflow hidden clips the
            // content to the given box.
            return FormattableString.Invariant($"<svg x=\"{x}\" y=\"{y}\" width=\"{width}\" height=\"{height}\" overflow=\"hidden\">\r\n{content}\r\n</svg>");
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            // Only a client run of an overview with caption points draws the caption polyline,
            // unfilled; every other case adds nothing.
            if (SvgCreateor.ClientRun) {
                if (_imageType == ImageType.Overview
                    && _captionPoints.Count > 0) {
                    string str = GetPolylineSvgFormat(_captionPoints.ToArray());
                    str += GetBorderStyle() + " fill=\"none\" />";
                    return str;
                }
                else {
                    return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        protected override string GetAllTextSvgString()
        {           
            string str = (_imageType == ImageType.Summary || SvgCreateor.ClientRun) ? GetTextSvgString():string.Empty;
           
            str += GetStereotypeString();

            return str;
        }
    }
}
