/*
 * Parses a diagram node's visible compartments into name text elements and divider offsets, then
 * draws the shape's text with one full-width horizontal line per offset. SplitComplete runs the
 * base split and then AnalysisComparts, which fills TextElems with compartment names styled from
 * the node's stereotype font. It also fills ToTops with each visible compartment's toTop value.
 * GetTextSvgString later turns every ToTops entry into a line through AddLine, so ToTops must be
 * filled before text output is built.
 */
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    ///  元类单元
    /// </summary>
    public class MetaClassSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// Backing list for Comparts, created on first access so the getter never returns null.
        /// </summary>
        private List<BaseTextSvgElem> m_list;
        /// <summary>
        /// Vertical offsets, measured down from Location.Y, at which GetTextSvgString draws divider
        /// lines; created lazily like m_list.
        /// </summary>
        private List<int> m_toTops;

        /// <summary>
        /// 文本区
        /// </summary>
        public List<BaseTextSvgElem> Comparts
        {
            get
            {
                if (m_list == null) m_list = new List<BaseTextSvgElem>();
                return m_list;
            }
        }

        public List<int> ToTops
        {
            get
            {
                if (m_toTops == null) m_toTops = new List<int>();
                return m_toTops;
            }
        }

        protected override void SplitComplete()
        {
            base.SplitComplete();

            // A node with no compartments child adds no text elements and no divider lines.
            XmlElement comNode = Node.SelectSingleNode("compartments") as XmlElement;
            if (comNode != null)
                AnalysisComparts(comNode);
        }

        /// <summary>
        /// 分析文本集合
        /// </summary>
        /// <param name="compartNode"></param>
        private void AnalysisComparts(XmlElement compartNode)
        {
            // Defaults for nodes with no stereotype child are no font name, size 8 and black.
            string stereFonName = null;
            float stereFonSize = 8;
            var stereFonColor = Avalonia.Media.Colors.Black;
            XmlElement stereType = Node.SelectSingleNode("stereotype") as XmlElement;
            if (stereType != null)
            {
                stereFonName = stereType.GetAttribute("fontName");
                // float.Parse throws when fontSize is missing or not a number, so a stereotype
                // element is expected to carry a numeric fontSize.
                stereFonSize = float.Parse(stereType.GetAttribute("fontSize"));
                stereFonColor = CommonFun.ColorConverter(stereType.GetAttribute("fontColor"), Avalonia.Media.Colors.Black);
            }

            foreach (XmlElement el in compartNode.ChildNodes)
            {
                string visName = el.GetAttribute("visName");
                string visible = el.GetAttribute("visible");
                // visName must be exactly "True", while visible is compared after ToLower, so
                // "TRUE" passes for visible only.
                if (visName == "True" && visible.ToLower() == "true")
                {
                    string name = el.GetAttribute("name");
                    // A visible compartment with an empty name gets no text element, but its toTop
                    // is still collected below.
                    if (!string.IsNullOrEmpty(name))
                    {
                        string ID = el.GetAttribute("ID");
                        BaseTextSvgElem svgElem = new BaseTextSvgElem();
                        svgElem.UsingName = true;
                        svgElem.InitParam(el, ID, "3");
                        // The stereotype font is set after InitParam, so it replaces whatever font
                        // InitParam set from the element.
                        svgElem.FontName = stereFonName;
                        svgElem.FontSize = stereFonSize;
                        svgElem.FontColor = stereFonColor;
                        TextElems.Add(svgElem);
                    }
                }

                // Dividers depend only on visibility, not on visName or name; a toTop that fails
                // to parse as an int adds nothing.
                if (visible.ToLower() == "true")
                {
                    string toTopStr = el.GetAttribute("toTop");
                    if (int.TryParse(toTopStr, out var toTop))
                        ToTops.Add(toTop);
                }
            }
        }


        public override string GetTextSvgString()
        {
            // The newline goes after the base text only when at least one divider follows, and the
            // loop adds none after the last line. For ToTops [20, 45] the result is base, "\n",
            // line at 20, "\n", line at 45.
            string str = base.GetTextSvgString() + (ToTops.Count > 0 ? "\n" : null);
            for (int i = 0; i < ToTops.Count; i++)
            {
                str += AddLine(ToTops[i]) + (i == ToTops.Count - 1 ? null : "\n");
            }
            return str;
        }

        private string AddLine(int toTop)
        {
            // With Location (100, 50), Width 80 and toTop 20, the line runs from (100, 70) to
            // (180, 70), spanning the full shape width.
            Avalonia.Point sPt = new Avalonia.Point(Location.X, Location.Y + toTop);
            Avalonia.Point ePt = new Avalonia.Point(Location.X + Width, sPt.Y);
            string str = "<line x1=\"" + sPt.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + sPt.Y.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + ePt.X.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + ePt.Y.ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";
            return str;
        }
    }
}
