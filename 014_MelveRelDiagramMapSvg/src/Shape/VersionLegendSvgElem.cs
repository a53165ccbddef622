/*
 * Renders a version legend whose entries come from the items child, each with a name, a color and
 * a rectangle. Parsing fills three parallel arrays in one loop and adds a text label to the right
 * of each rectangle. FormOtherNode then draws a filled circle in each rectangle, so parsing must
 * run before rendering.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using System.Collections.Generic;
using System.Xml;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class VersionLegendSvgElem : BaseShapeSvgElem
    {
        private string[] m_names;

        private Color[] m_colors;

        private Rect[] m_rects = null;

        protected override void AnalysisMainBodyOther()
        {
            XmlNode itemsNode = Node.SelectSingleNode("items");

            List<string> names = new List<string>();
            List<Color> colors = new List<Color>();
            List<Rect> rects = new List<Rect>();

            // The names, colors and rectangles are appended in the same iteration, so index i
            // refers to the same item in all three arrays.
            foreach (XmlElement ele in itemsNode.ChildNodes)
            {
                names.Add(ele.GetAttribute("name"));

                string strColor = ele.GetAttribute("color");
                // A color that CommonFun.ColorConverter cannot use falls back to black.
                colors.Add(CommonFun.ColorConverter(strColor, Colors.Black));

                rects.Add(AnalysisRect(ele));
            }

            m_names = names.ToArray();
            m_colors = colors.ToArray();
            m_rects = rects.ToArray();

            BaseTextSvgElem te = GetTextSvgElem();
            List<string> strList = new List<string>();
            for (int index = 0; index < m_names.Length; index++)
            {
                BaseTextSvgElem baseTextSvgElem = new BaseTextSvgElem();
                baseTextSvgElem.Text = m_names[index];

                // Each label starts 1 unit right of and below its rectangle's top-right corner,
                // and takes the shape's width minus the rectangle's width.
                baseTextSvgElem.Location = new Point(m_rects[index].Right + 1, m_rects[index].Top + 1);
                baseTextSvgElem.Width = Width - m_rects[index].Width;
                baseTextSvgElem.Height = m_rects[index].Height;
                baseTextSvgElem.HorAlign = StringAlignment.Near;

                baseTextSvgElem.FontColor = te.FontColor;
                baseTextSvgElem.FontName = te.FontName;
                baseTextSvgElem.FontSize = te.FontSize;
                baseTextSvgElem.FontStyle = te.FontStyle;

                TextElems.Add(baseTextSvgElem);
            }
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = null;
            string svgStr = null;
            // Nothing is drawn when there are no items.
            if (m_names.Length > 0 && m_names.Length == m_colors.Length)
            {
                for (int index = 0; index < m_names.Length; index++)
                {
                    // The circle's radius is half the rectangle's width, so a rectangle at (10,10)
                    // of size 20x20 gives center (20,20) and radius 10. For a non-square rectangle
                    // the height is ignored.
                    Point center = new Point(m_rects[index].X + m_rects[index].Width / 2d, m_rects[index].Y + m_rects[index].Height / 2d);

                    svgStr += GetCircleSvgFormat(center, m_rects[index].Width / 2d) + GetFillColorString(m_colors[index]) + GetBorderStyle() + GetBelongIDString(ID) + "/>";
                    if (index < m_names.Length - 1) svgStr += "\n";
                }
            }
            return svgStr;
        }
    }
}
