/*
 * Builds an SVG marker element that draws the start or end cap of a connector from a node's
 * capType, width, height and isFill attributes. The constructor parses those values and stores
 * them with the cap's direction and the line colour. GetLineCapString asks GetShapeString for the
 * shape markup, which uses GetCircleString and GetColorString, and wraps it in a marker whose
 * reference point sits on the shape's tip. A cap type that yields no shape produces no marker, and
 * the caller gets null.
 */
using System;
using System.Xml;

using Avalonia.Media;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// 连接线的端点样式（箭头等），输出为SVG的marker定义。
    /// 解析 startCap/endCap 节点的 capType、width、height、isFill 属性
    /// </summary>
    public class EndPointCap
    {
        /// <summary>
        /// capType 的取值
        /// </summary>
        private enum CapType
        {
            None = 0,
            Arrow = 1,
            Triangle = 2,
            Rhombus = 3,
            Circle = 4,
            CirclePlus = 5,
        }

        /// <summary>
        /// These defaults stay in place unless the node supplies a parsable value: no cap, and a 12
        /// by 12 box.
        /// </summary>
        private readonly CapType m_capType = CapType.None;
        private readonly double m_width = 12;
        private readonly double m_height = 12;
        private readonly bool m_isFill;
        private readonly bool m_isStart;
        private readonly Color m_color;

        public EndPointCap(XmlElement node, bool isStart, Color lineColor)
        {
            m_isStart = isStart;
            m_color = lineColor;
            // The integer is cast without a range check; a value outside 1 to 5 falls to the
            // default branch of GetShapeString, so no marker is emitted.
            if (int.TryParse(node.GetAttribute("capType"), out int capType))
                m_capType = (CapType)capType;
            // Missing, unparsable, zero or negative sizes keep the default of 12, so the viewBox
            // and the shape coordinates never collapse to zero.
            if (double.TryParse(node.GetAttribute("width"), out double w) && w > 0)
                m_width = w;
            if (double.TryParse(node.GetAttribute("height"), out double h) && h > 0)
                m_height = h;
            // If parsing fails, TryParse writes false, so a missing or misspelled isFill gives a
            // hollow, white-filled shape.
            bool.TryParse(node.GetAttribute("isFill"), out m_isFill);
        }

        /// <summary>
        /// 获取端点的marker定义；无端点样式时返回 null。
        /// 图形按线的方向绘制，尖端落在线的端点上（起点的图形朝反方向）
        /// </summary>
        public string GetLineCapString(string id)
        {
            string shape = GetShapeString();
            if (shape == null) return null;

            // The reference point is the tip, so the tip touches the line's endpoint. For an end
            // cap 12 wide, refX is 12 and refY is half the height, 6.
            double refX = m_isStart ? 0 : m_width;
            // With userSpaceOnUse the marker is sized in user units and does not scale with stroke
            // width. With orient auto it turns to follow the line direction.
            string marker = "  <marker id=\"" + id + "\" markerUnits=\"userSpaceOnUse\" orient=\"auto\" overflow=\"visible\"" +
                " markerWidth=\"" + m_width.ToString(CultureInfo.InvariantCulture) + "\" markerHeight=\"" + m_height.ToString(CultureInfo.InvariantCulture) + "\"" +
                " viewBox=\"0 0 " + m_width.ToString(CultureInfo.InvariantCulture) + " " + m_height.ToString(CultureInfo.InvariantCulture) + "\"" +
                " refX=\"" + refX.ToString(CultureInfo.InvariantCulture) + "\" refY=\"" + (m_height / 2).ToString(CultureInfo.InvariantCulture) + "\">\n";
            marker += "    " + shape + "\n";
            marker += "  </marker>\n";
            return marker;
        }

        private string GetShapeString()
        {
            double w = m_width;
            double h = m_height;
            // 尖端的X坐标，以及另一端的X坐标
            double tip = m_isStart ? 0 : w;
            // For an end cap with w=12, tip is 12 and back is 0, so the point faces forward; a
            // start cap swaps them and points backward.
            double back = m_isStart ? w : 0;
            string stroke = "stroke=\"" + GetColorString(m_color) + "\" stroke-width=\"1\" ";
            // 空心图形用白色填充，遮住其下的线
            string fill = "fill=\"" + (m_isFill ? GetColorString(m_color) : "rgb(255,255,255)") + "\" ";
            switch (m_capType)
            {
                case CapType.Arrow:
                    // The arrow is an open two-segment stroke with fill none, so isFill has no
                    // effect on it.
                    return "<path d=\"M" + back.ToString(CultureInfo.InvariantCulture) + "," + "0 L" + tip.ToString(CultureInfo.InvariantCulture) + "," + (h / 2).ToString(CultureInfo.InvariantCulture) + " L" + back.ToString(CultureInfo.InvariantCulture) + "," + h.ToString(CultureInfo.InvariantCulture) + "\" fill=\"none\" " + stroke + "/>";
                case CapType.Triangle:
                    return "<path d=\"M" + back.ToString(CultureInfo.InvariantCulture) + "," + "0 L" + tip.ToString(CultureInfo.InvariantCulture) + "," + (h / 2).ToString(CultureInfo.InvariantCulture) + " L" + back.ToString(CultureInfo.InvariantCulture) + "," + h.ToString(CultureInfo.InvariantCulture) + " Z\" " + fill + stroke + "/>";
                case CapType.Rhombus:
                    // The rhombus is symmetric about its centre, so it ignores tip and back and
                    // uses the same points for a start cap and an end cap.
                    return "<path d=\"M0," + (h / 2).ToString(CultureInfo.InvariantCulture) + " L" + (w / 2).ToString(CultureInfo.InvariantCulture) + ",0 L" + w.ToString(CultureInfo.InvariantCulture) + "," + (h / 2).ToString(CultureInfo.InvariantCulture) + " L" + (w / 2).ToString(CultureInfo.InvariantCulture) + "," + h.ToString(CultureInfo.InvariantCulture) + " Z\" " + fill + stroke + "/>";
                case CapType.Circle:
                    return GetCircleString(fill + stroke);
                case CapType.CirclePlus:
                    {
                        // The cross spans the full diameter of the inscribed circle. With w=12 and
                        // h=8, r is 4, and the arms run from x=2 to x=10 and from y=0 to y=8.
                        double r = Math.Min(w, h) / 2;
                        string plus = "<path d=\"M" + (w / 2 - r).ToString(CultureInfo.InvariantCulture) + "," + (h / 2).ToString(CultureInfo.InvariantCulture) + " L" + (w / 2 + r).ToString(CultureInfo.InvariantCulture) + "," + (h / 2).ToString(CultureInfo.InvariantCulture) +
                            " M" + (w / 2).ToString(CultureInfo.InvariantCulture) + "," + (h / 2 - r).ToString(CultureInfo.InvariantCulture) + " L" + (w / 2).ToString(CultureInfo.InvariantCulture) + "," + (h / 2 + r).ToString(CultureInfo.InvariantCulture) + "\" fill=\"none\" " + stroke + "/>";
                        // The circle is drawn first with a white fill whatever isFill says, so the
                        // plus strokes stay visible on top of it.
                        return GetCircleString("fill=\"rgb(255,255,255)\" " + stroke) + plus;
                    }
                default:
                    return null;
            }
        }

        private string GetCircleString(string style)
        {
            double r = Math.Min(m_width, m_height) / 2;
            return "<circle cx=\"" + (m_width / 2).ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + (m_height / 2).ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" " + style + "/>";
        }

        private static string GetColorString(Color c)
        {
            // Only the red, green and blue channels are written, so the colour's alpha does not
            // appear in the SVG.
            return "rgb(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }
    }
}
