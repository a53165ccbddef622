/*
 * Draws a port as four parallel strips, each with an arrow and a line, laid out vertically or
 * horizontally depending on the border the port sits on. Analysis reads whether the port is an
 * output and picks the arrow type. FormOtherNode then chooses the layout from m_borderNo, and
 * GetArrowString emits one arrow and one line per strip.
 */
using MelveRel.DiagramMap.Svg.Common;
using Avalonia;
using Avalonia.Data;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 扩展端口
    /// </summary>
    public class ExpansionRegionPortSvgElem : PortSvgElem
    {
        bool m_isOutput;

        protected override void AnalysisMainBodyOther()
        {
            base.AnalysisMainBodyOther();

            string strIsOutput = Node.GetAttribute("isOutput");
            // A missing or unparsable value leaves m_isOutput false, which gives arrow type 1.
            bool.TryParse(strIsOutput, out m_isOutput);
            m_arrowType = m_isOutput ? 2 : 1;
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            switch (m_borderNo)
            {
                case 0:
                case 2:
                    return GetVerDirSvgString();
                case 1:
                case 3:
                    return GetHorDirSvgString();
                // Border numbers outside 0 to 3 produce no markup.
                default:
                    return null;
            }
        }

        private string GetVerDirSvgString()
        {
            var pt = Location;
            // Width 40 gives strips starting at X+0, 10, 20 and 30, each 10 wide and full height.
            double width = Width / 4;

            var sz = new Size(width, Height);
            var list = new List<Point>(4);
            list.Add(pt);
            list.Add(new Point(pt.X + width, pt.Y));
            list.Add(new Point(pt.X + width * 2, pt.Y));
            list.Add(new Point(pt.X + width * 3, pt.Y));

            return GetArrowString(list, sz, true);
        }

        private string GetArrowString(List<Point> list, Size sz, bool isVer)
        {
            string str = null;
            for (int i = 0; i < list.Count; i++)
            {
                // str starts null; C# concatenation treats null as empty, so the first += works,
                // and no newline follows the last line.
                str += GetArrowString(list[i], sz) + "\n";

                Point pt1 = list[i];
                Point pt2;
                if (isVer) pt2 =  new Point(pt1.X, pt1.Y + sz.Height);
                else pt2 = new Point(pt1.X + sz.Width, pt1.Y);
                string br = i == (list.Count - 1) ? null : "\n";
                str += GetLineSvgFormat(pt1, pt2) + GetBorderStyle() + GetBelongIDString(ID)  + "/>" + br;
            }
            return str;
        }

        private string GetHorDirSvgString()
        {
            var pt = Location;
            // The horizontal layout stacks four bands of Height/4, and each line runs along a
            // band's top edge across the full width.
            double height = Height / 4;

            var sz = new Size(Width, height);
            var list = new List<Point>(4);
            list.Add(pt);
            list.Add(new Point(pt.X, pt.Y + height));
            list.Add(new Point(pt.X, pt.Y + height * 2));
            list.Add(new Point(pt.X, pt.Y + height * 3));

            return GetArrowString(list, sz, false);
        }
    }
}
