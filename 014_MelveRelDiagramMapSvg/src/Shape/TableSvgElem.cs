/*
 * Renders a two-column name/value table inside a shape. Parsing adds two text elements for each
 * child row of the table node. FormOtherNode draws the column divider and the row separators. Both
 * steps recompute the same name-column width and equal row height from the same rows, so text and
 * lines stay aligned.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using System;
using System.Xml;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class TableSvgElem : BaseShapeSvgElem
    {
        protected override void AnalysisMainBodyOther()
        {
            // The base parsing runs first, so the main text element is available before the row
            // texts are added.
            base.AnalysisMainBodyOther();

            XmlNode tableNode = Node.SelectSingleNode("table");
            if (tableNode != null)
            {
                // The name column is as wide as the largest valid "nw" across all rows. For
                // example, rows with 40, 60 and "abc" give 60. With no valid value it is 0, and
                // the name texts get zero width.
                int nameWidth = GetNameColumnWidth(tableNode);

                // Every row gets the same height, e.g. Height 90 over 3 rows gives 30.
                double eachHeight = Height / tableNode.ChildNodes.Count;
                double valueWidth = Width - nameWidth;

                // Each cell copies its font name, size, style and color from the shape's main text
                // element.
                BaseTextSvgElem te = GetTextSvgElem();
                int index = 0;
                foreach (XmlElement xele in tableNode.ChildNodes)
                {
                    BaseTextSvgElem baseTextSvgElem = new BaseTextSvgElem();
                    baseTextSvgElem.Text = xele.GetAttribute("friendName");
                    // The 1-unit offset insets each name cell from the left border. The value cell
                    // is placed the same amount after the divider.
                    baseTextSvgElem.Location = new Point(Location.X + 1, Location.Y + index * eachHeight);
                    baseTextSvgElem.Width = nameWidth;
                    baseTextSvgElem.Height = eachHeight;
                    baseTextSvgElem.FontName = te.FontName;
                    baseTextSvgElem.FontSize = te.FontSize;
                    baseTextSvgElem.FontStyle = te.FontStyle;
                    baseTextSvgElem.FontColor = te.FontColor;
                    baseTextSvgElem.HorAlign = StringAlignment.Near;
                    TextElems.Add(baseTextSvgElem);

                    BaseTextSvgElem valueTextSvgElem = new BaseTextSvgElem();
                    valueTextSvgElem.Text = xele.GetAttribute("value");
                    valueTextSvgElem.Location = new Point(Location.X + 1 + nameWidth, Location.Y + index * eachHeight);
                    valueTextSvgElem.Width = valueWidth;
                    valueTextSvgElem.Height = eachHeight;
                    valueTextSvgElem.FontName = te.FontName;
                    valueTextSvgElem.FontSize = te.FontSize;
                    valueTextSvgElem.FontStyle = te.FontStyle;
                    valueTextSvgElem.FontColor = te.FontColor;
                    valueTextSvgElem.HorAlign = StringAlignment.Near;
                    TextElems.Add(valueTextSvgElem);

                    index++;
                }
            }
        }

        private int GetNameColumnWidth(XmlNode tableNode)
        {
            int nameColumnWidth = 0;
            if (tableNode != null)
            {
                foreach (XmlElement xele in tableNode.ChildNodes)
                {
                    string strNameWidth = xele.GetAttribute("nw");
                    int nameWidth;
                    if (int.TryParse(strNameWidth, out nameWidth))
                    {
                        nameColumnWidth = Math.Max(nameColumnWidth, nameWidth);
                    }
                }
            }
            return nameColumnWidth;
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = null;

            XmlNode tableNode = Node.SelectSingleNode("table");
            if (tableNode != null)
            {
                int nameWidth = GetNameColumnWidth(tableNode);

                double eachHeight = Height / tableNode.ChildNodes.Count;

                // 第一条线样式与表格轮廓一样
                Point startPt = new Point(Location.X + nameWidth, Location.Y);
                Point endPt = new Point(startPt.X, startPt.Y + Height);

                // The vertical column divider sits at Location.X + nameWidth and spans the full
                // height.
                string nodeStr = "<line x1=\"" + startPt.X.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + endPt.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + startPt.Y.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + endPt.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                nodeStr += GetBorderStyle() + GetBelongIDString(ID) + "/>\n";

                // 以下是其后分层线
                for (int index = 0; index < tableNode.ChildNodes.Count - 1; index++)
                {
                    startPt = new Point(Location.X, Location.Y + (index + 1) * eachHeight);
                    endPt = new Point(Location.X + Width, startPt.Y);

                    nodeStr += "<line x1=\"" + startPt.X.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + endPt.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" +
                        startPt.Y.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + endPt.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                    nodeStr += GetBorderStyle() + GetBelongIDString(ID) + "/>\n";
                }
                return nodeStr;
            }
            return null;
        }
    }
}
