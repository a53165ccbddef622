/*
 * Draws a frame's name tab in the top-left corner with a chamfered lower-right edge, small hollow
 * circles along the top edge, and a text element for the fragment name. AnalysisMainBodyOther
 * reads the tab size, the circle X positions and the name from node attributes. FormOtherNode and
 * GetLastOtherSvgFormatString both render from that stored state, so analysis must run first.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class FragmentSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// Size of the chamfer cut into the tab's lower-right corner.
        /// </summary>
        int m_len = 4;
        int m_refWidth = 0;
        int m_refHeight = 0;
        string m_fragmentName = string.Empty;
        Point[] m_ps = null;

        Size m_size = Base.ExtendClass.EmptySize;
        protected override void AnalysisMainBodyOther()
        {
            base.AnalysisMainBodyOther();
            string strTabWidth = Node.GetAttribute("tw");
            // A missing or unparsable tw or th leaves the tab width or height at 0.
            int.TryParse(strTabWidth, out m_refWidth);
            string strTabHeight = Node.GetAttribute("th");
            int.TryParse(strTabHeight, out m_refHeight);
            string strCircleXs = Node.GetAttribute("csp");
            if (!string.IsNullOrEmpty(strCircleXs))
            {
                var tmpPts = new List<Point>();
                // Each comma-separated integer becomes a circle centre on the top edge, with Y
                // taken from Location.Y when parsed; entries that are not integers are dropped, so
                // "10,x,30" yields two points.
                string[] xs = strCircleXs.Split(',');
                foreach (var x in xs)
                {
                    int intVal;
                    if (int.TryParse(x, out intVal))
                    {
                        tmpPts.Add(new Point(intVal, Location.Y));
                    }
                }
                m_ps = tmpPts.ToArray();
            }

            m_fragmentName = Node.GetAttribute("fragmentName");
            if (!string.IsNullOrEmpty(m_fragmentName))
            {
                // The name label is added only when a text element already exists, because it
                // copies that element's font colour, name, size and style; the label fills the tab
                // rectangle.
                var textSvgElem = GetTextSvgElem();
                if (textSvgElem != null)
                {
                    var fragmentTextSvg = new BaseTextSvgElem();
                    fragmentTextSvg.Text = m_fragmentName;
                    fragmentTextSvg.Location = Location;
                    fragmentTextSvg.Width = m_refWidth;
                    fragmentTextSvg.Height = m_refHeight;
                    fragmentTextSvg.FontColor = textSvgElem.FontColor;
                    fragmentTextSvg.FontName = textSvgElem.FontName;
                    fragmentTextSvg.FontSize = textSvgElem.FontSize;
                    fragmentTextSvg.FontStyle = textSvgElem.FontStyle;

                    TextElems.Add(fragmentTextSvg);
                }
            }

        }

        protected override string FormOtherNode(out string defs)
        {
            defs = null;

            // With Location (0,0), tw 50 and th 20, the tab polyline runs (50,0), (50,16),
            // (46,20), (0,20).
            Point pt1 = new Point(Location.X + m_refWidth, Location.Y);
            Point pt2 = new Point(pt1.X, pt1.Y + m_refHeight - m_len);
            Point pt3 = new Point(pt1.X - m_len, pt1.Y + m_refHeight);
            Point pt4 = new Point(Location.X, pt3.Y);

            string strRc = "<polyline points=\"" + pt1.X.ToString(CultureInfo.InvariantCulture) + "," + pt1.Y.ToString(CultureInfo.InvariantCulture) + " " + pt2.X.ToString(CultureInfo.InvariantCulture) + "," + pt2.Y.ToString(CultureInfo.InvariantCulture) + " "
                                    + pt3.X.ToString(CultureInfo.InvariantCulture) + "," + pt3.Y.ToString(CultureInfo.InvariantCulture) + " " + pt4.X.ToString(CultureInfo.InvariantCulture) + ","
                                    + pt4.Y.ToString(CultureInfo.InvariantCulture) + "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";

            string str = null;
            if (m_ps !=null)
            {
                for (int i = 0; i < m_ps.Length; i++)
                {
                    // Circles have radius 3 and are joined by newlines, with none after the last;
                    // when m_ps is null or empty, str stays null and the tab outline is returned
                    // alone.
                    str +=  GetCircleSvgFormat(m_ps[i],3) + GetBorderStyle() + "fill=\"none\" " + GetBelongIDString(ID) + "/>" + (i == m_ps.Length - 1 ? null : "\n");
                }
            }

            return strRc + ((str == null)? str : "\n" + str);
        }

        public override string GetLastOtherSvgFormatString()
        {
          

            Point pt1 = new Point(Location.X + m_refWidth, Location.Y);
            Point pt2 = new Point(pt1.X, pt1.Y + m_refHeight - m_len);
            Point pt3 = new Point(pt1.X - m_len, pt1.Y + m_refHeight);
            Point pt4 = new Point(Location.X, pt3.Y);

            string str = string.Empty;
            if (m_ps != null)
            {
                for (int i = 0; i < m_ps.Length; i++)
                {
                    // Returns only the circles, or an empty string when there are none.
                    str += GetCircleSvgFormat(m_ps[i],3) + GetBorderStyle() + "fill=\"none\" " + GetBelongIDString(ID) + "/>" + (i == m_ps.Length - 1 ? null : "\n");
                }
            }

            return str;
        }
    }
}
