/*
 * Builds a legend: a bold "Legend" title followed by one text element and one sample line for each
 * child of the node's items element. AnalysisTextSvgElemComplete creates the texts, copying the
 * title's font onto every item label. FormOtherNode runs separately and appends each item's line
 * after the base markup. AnalysisLine reads the color, width, dash style and endpoints, and
 * GetPoints parses "x,y" pairs.
 */
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia.Media;
using Avalonia;
using System.Xml;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 图例
    /// </summary>
    public class RelatonLegendSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// 文本单元创建后
        /// </summary>
        protected override void AnalysisTextSvgElemComplete()
        {
            base.AnalysisTextSvgElemComplete();

            // Without an items child there is no title, no labels and no lines.
            if (Node.SelectSingleNode("items") is XmlElement itemNode)
            {
                BaseTextSvgElem titleText = GetTextSvgElem();
                titleText.Text = "Legend";
                titleText.Height=36;
                titleText.IsBold = true;
                TextElems.Add(titleText);

                foreach (XmlElement el in itemNode.ChildNodes)
                {
                    string relName = el.GetAttribute("relationgName");
                    // Each label takes its position and size from the rectangle AnalysisRect reads
                    // from the item element.
                    Avalonia.Rect rect=  AnalysisRect(el);
                    BaseTextSvgElem relText=new BaseTextSvgElem();
                    relText.Text=  relName;
                    relText.Location=rect.TopLeft ;
                    relText.Width=rect.Width ;
                    relText.Height =rect.Height;
                    relText.FontName = titleText.FontName;
                    relText.FontColor = titleText.FontColor;
                    relText.FontSize = titleText.FontSize;
                    relText.FontStyle = titleText.FontStyle;
                    TextElems.Add(relText);
                }
            }
        }

        protected override string FormOtherNode(out string defs)
        {
            string str = base.FormOtherNode(out defs);

            if (Node.SelectSingleNode("items") is XmlElement itemNode)
            {
                BaseTextSvgElem textS = GetTextSvgElem();
                // Lines are generated in the same child order as the labels.
                foreach (XmlElement itemEl in itemNode.ChildNodes)
                {
                    str += AnalysisLine(itemEl);
                }
            }
            return str;
        }

        private string AnalysisLine(XmlElement nd)
        {
            string startStr = nd.GetAttribute("start");
            string endStr = nd.GetAttribute("end");
            string lineColorStr = nd.GetAttribute("lineColor");
            string lineWithStr = nd.GetAttribute("lineWidth");
            string dashStyleStr = nd.GetAttribute("dashStyle");

            // Defaults are a solid, 1-unit, black line; each default is replaced only when its
            // attribute is present and parses.
            LineDashStyle dashStyle = LineDashStyle.Solid;
            if (!string.IsNullOrEmpty(dashStyleStr))
            {
                if (int.TryParse(dashStyleStr, out int ds))
                {
                    // The parsed int is cast directly to LineDashStyle.
                    dashStyle = (LineDashStyle)ds;
                }
            }

            int lineWidth = 1;
            if (!string.IsNullOrEmpty(lineWithStr))
            {
                if (int.TryParse(lineWithStr, out int lw))
                {
                    lineWidth = lw;
                }
            }

            Color lineColor = Colors.Black;
            if (!string.IsNullOrEmpty(lineColorStr))
            {
                lineColor = MelveRel.DiagramMap.Svg.Common.CommonFun.ColorConverter(lineColorStr, Colors.Black);
            }

            Point sPt = GetPoints(startStr);
            Point ePt = GetPoints(endStr);

            // The color is written as rgb(R,G,B); the alpha channel is not emitted.
            string str = "<line x1=\"" + sPt.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + sPt.Y.ToString(CultureInfo.InvariantCulture) + "\" x2=\""
                                      + ePt.X.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + ePt.Y.ToString(CultureInfo.InvariantCulture) + "\"  fill=\"none\" stroke-width=\""
                                      + lineWidth.ToString() + "\" stroke=\"rgb(" + lineColor.R.ToString() + "," + lineColor.G.ToString() + "," + lineColor.B.ToString() + ")\" " + GetLineDashStyleString(dashStyle) + "/>\n";
            return str;

        }

        private Point GetPoints(string strPt)
        {
            // "10,20" gives (10, 20). A part that is not an int, such as "10.5", becomes 0. A
            // string that does not split into exactly two parts, including an empty string, gives
            // ExtendClass.EmptyPoint.
            string[] strArry = strPt.Split(',');
            if (strArry.Length == 2)
            {
                int.TryParse(strArry[0], out int x);
                int.TryParse(strArry[1], out int y);
                return new Point(x, y);
            }
            else return ExtendClass.EmptyPoint;

        }
    }
}
