/*
 * Draws the sample mark of one legend row: a square or a bar for representAs 0 and 1, a short or
 * long line for 2 and 3, and nothing for other values. Sizes are constants within a 20-unit row
 * that starts 8 units in from the left. The returned tags are left open for style attributes.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class LegendItemSvgElem : BaseShapeSvgElem
    {
        int m_toLeft = 8;

        int m_longLength = 65;
        int m_shortLength = 12;

        int m_itemHeigth = 20;

        int m_representAs = 0;

        bool m_existLongItem = false;
        protected override void AnalysisMainBodyOther()
        {
            // Missing or unparsable attributes leave representAs at 0 and existlongItem at false.
            var strRepAs = Node.GetAttribute("representAs");
            if(!string.IsNullOrEmpty(strRepAs))
            {
                int.TryParse(strRepAs, out m_representAs);
            }

            var strLong = Node.GetAttribute("existlongItem");
            if (!string.IsNullOrEmpty(strLong))
            {
                bool.TryParse(strLong, out m_existLongItem);
            }
        }
        protected override string GetSvgShapeString()
        {
            string str = string.Empty;
            switch(m_representAs)
            {
                case 0:
                case 1:
                    str = GetSvgShapeRectangleString();
                    break;
                case 2:
                case 3:
                    str = GetSvgShapeLineString();
                    break;
                default:
                    break;
            }

            return str;
        }

        private string GetSvgShapeRectangleString()
        {
            double x ;
            // With Location.X at 0, representation 0 starts at 8 and representation 1 at 8 + 65 -
            // 12 = 61.
            if (m_representAs == 0)
                x = Location.X + m_toLeft;
            else
                x = Location.X + m_toLeft + m_longLength - m_shortLength;

            // (20 - 12) / 2 is integer division giving 4, so the 12-unit-high mark is centred in
            // the 20-unit row.
            string str = "<rect x=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + (Location.Y + (m_itemHeigth - m_shortLength) / 2).ToString(CultureInfo.InvariantCulture) + "\" ";
            if(m_representAs == 0)
                str = str + "width=\"" + m_shortLength.ToString() + "\" " + "height=\"" + m_shortLength.ToString() + "\" ";
            else
                str = str + "width=\"" + m_longLength.ToString() + "\" " + "height=\"" + m_shortLength.ToString() + "\" ";

            return str;
        }

        private string GetSvgShapeLineString()
        {
            double x0 = 0;
            // Both line variants start at Location.X + 8 and sit at the row's vertical middle,
            // Location.Y + 10; representation 2 ends 12 units later and representation 3 ends 65
            // units later.
            if (m_representAs == 2)
                x0 = Location.X + m_toLeft + m_shortLength - m_shortLength;
            else
                x0 = Location.X + m_toLeft;

            double y = Location.Y + m_itemHeigth / 2;
            double x1 = x0 + m_shortLength;
            double x2 = x0 + m_longLength;
       
            string str = "<line x1=\"" + x0.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" ";
            if (m_representAs == 2)
                str = str + "x2=\"" + x1.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" ";

            else
                str = str + "x2=\"" + x2.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" ";

            return str;
        }
    }

}
