/*
 * Draws a region as an optional dashed line along its top edge, with the lowercased region type as
 * a label near its top-left corner. AnalysisMainBodyOther reads the showSplitLine and regionType
 * attributes, AnalysisTextSvgElemComplete adds the label, and GetSvgShapeString emits the line.
 */
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;
using System;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 区域单元
    /// </summary>
    public class RegionSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// 分析形状单元的主体部分其他的子节点 
        /// </summary>
        protected override void AnalysisMainBodyOther()
        {
            string showSlinestr = Node.GetAttribute("showSplitLine");
            // bool.TryParse writes false on a missing or unparsable value, so the default of true
            // is kept unless parsing succeeds.
            if (bool.TryParse(showSlinestr, out bool showSplitLine))
                m_showSplitLine = showSplitLine;

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so
            // m_regionName is never null and ToLower below cannot fail.
            m_regionName = Node.GetAttribute("regionType");
        }

        /// <summary>
        /// 文本单元创建后
        /// </summary>
        protected override void AnalysisTextSvgElemComplete()
        {
            var textS = GetTextSvgElem();
            // The label is offset 2 units right and down from the region's corner and aligned to
            // the near edges.
            textS.Location = new Point(Location.X + 2, Location.Y + 2);
            textS.Text = m_regionName.ToLower();
            textS.Visible = true;
            textS.HorAlign = StringAlignment.Near;
            textS.VerAlign = StringAlignment.Near;
            textS.IsBold = false;
            TextElems.Add(textS);
        }

        protected override string GetSvgShapeString()
        {
            if (m_showSplitLine)
            {
                Point sPt = Location;
                Point ePt = new Point(Location.X + Width, sPt.Y);
                string str = GetLineSvgFormat(sPt, ePt);
                // Besides building the line, this sets the border to a custom dash of 10 on and 5
                // off, so the style appended later uses that dash.
                IsDrawBorder = true;
                BorderDashStyle = LineDashStyle.Custom;
                DashPattern = new int[] { 10, 5 };
                return str;
            }
            else
            {
                // With the split line hidden there is no shape markup at all, and the border
                // settings above are left as they were.
                return string.Empty;
            }
        }

        bool m_showSplitLine = true;

        /// <summary>
        /// 区域名字
        /// </summary>
        private string m_regionName = string.Empty; 
    }
}
