/*
 * Parses one line element's XML node into its geometry, style, end caps, flow arrows and
 * attachment IDs, then renders it as SVG markup. Split runs the parsers in a fixed order. The
 * tips-frame type is read first because the width and color parsers branch on it. UsingLegend is
 * read before the style, width and color so the legend-specific attributes can take precedence.
 * The caps are built after LineColor so their constructor receives the parsed color.
 * GetSvgForamtString then puts cap markers into defs and emits, in order, an optional wide
 * background stroke, the main line, flow-arrow polygons, text and any subclass extras. Subclasses
 * hook in through AnalysisMainBodyOther, SplitComplete, FormOtherNode and the virtual string
 * builders.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Line
{
    public class BaseLineSvgElem : MultipleTextSvgElem
    {
        /// <summary>
        /// Backing list for SegmentInfos; it stays null until the getter first creates it.
        /// </summary>
        private List<SegmentInfo> m_segments = null;

        /// <summary>
        /// 起点
        /// </summary>
        public Point StartPoint { get; set; } = default(Point);

        /// <summary>
        /// 终点
        /// </summary>
        public Point EndPoint { get; set; } = default(Point);

        /// <summary>
        /// 折点
        /// </summary>
        public Point[] Points { get; set; } = null;

        /// <summary>
        /// 线段样式
        /// </summary>
        public LineDashStyle LineStyle { get; set; }

        /// <summary>
        /// 线条的线段表现类型
        /// </summary>
        public int[] DashPattern { get; private set; } = null;

        /// <summary>
        /// 线段粗细
        /// </summary>
        public int LineSize { get; set; }

        /// <summary>
        /// 线段颜色
        /// </summary>
        public Color LineColor { get; set; }

        /// <summary>
        /// 路径线的类型
        /// <para>3：曲线</para>
        /// </summary>
        public int LineType { get; set; } = 0;

        public int Directiontype { get; private set; } = 1;

        /// <summary>
        /// 起始结束样式
        /// </summary>
        public EndPointCap StartCap { get; private set; }

        public EndPointCap EndCap { get; private set; }

        /// <summary>
        /// Taken from the attachID attribute of the sEndPoint child. It stays null when that child
        /// is absent and becomes an empty string when the child exists without the attribute,
        /// because XmlElement.GetAttribute returns an empty string for a missing attribute.
        /// </summary>
        public string SEndPontAttachID { get; set; } = null;

        /// <summary>
        /// Same rule as SEndPontAttachID, but read from the eEndPoint child.
        /// </summary>
        public string EEndPointAttachID { get; set; } = null;

        /// <summary>
        /// Raw text of the "st" attribute, emitted unchanged (escaped) as a polygon point list in
        /// GetFlowArrowString. It is an empty string when the attribute is missing, which
        /// suppresses that arrow.
        /// </summary>
        public string FromSrcToTrg { get; private set; } = null;

        /// <summary>
        /// Raw text of the "ts" attribute, used the same way as FromSrcToTrg for the arrow in the
        /// opposite direction.
        /// </summary>
        public string FromTrgToSrc { get; private set; } = null;

        /// <summary>
        /// 折线段信息
        /// </summary>
        public List<SegmentInfo> SegmentInfos
        {
            get
            {
                // Lazy creation means callers never see null: Count is 0 until segments are added,
                // and that zero selects the single-element rendering path.
                if (m_segments == null) m_segments = new List<SegmentInfo>();
                return m_segments;
            }
        }

        public bool UsingLegend { get; set; } = false;

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color BackColor { get; set; } = default(Color);

        /// <summary>
        /// 获取TextMap的类型
        /// </summary>
        /// <returns></returns>
        protected override string GetTextMapType()
        {
            return "4";
        }

        /// <summary>
        /// 拆分节点
        /// </summary>
        protected override void Split()
        {
            // Must run before AnalysisLineSize and AnalysisLineColor, which ignore the XML values
            // whenever TipsFrameType is not None.
            AnalysisTipsFrameType();
            // 核心部分
            AnalysisStartPoint();
            AnalysisEndPoint();
            AnalysisPoints();
            AnalysisLineType();

            // All style attributes live on the optional linePattern child. Without it, LineStyle,
            // LineSize and LineColor keep their default values, so LineColor is all-zero and the
            // stroke renders as rgb(0,0,0).
            XmlElement linePattern = GetLinePatternNode();
            if (linePattern != null)
            {
                // Must precede the style, width and color parsers, because each of them first
                // tries a legd-prefixed attribute only when UsingLegend is already true.
                AnalysisUsingLegend(linePattern);
                AnalysisBackColor(linePattern);
                AnalysisLineStyle(linePattern);
                AnalysisDashPattern(linePattern);
                AnalysisLineSize(linePattern);
                AnalysisLineColor(linePattern);
            }

            AnalysisFlow();

            // Placed after AnalysisLineColor so that EndPointCap is constructed with the parsed or
            // tips-frame color rather than the default.
            AnalysisStartCap();
            AnalysisEndCap();

            AnalysisSegments();

            // 以下核心部分衍生的一些其他内容，如这条路线连接的链路
            AnalysisStartPontAttachID();
            AnalysisEndPontAttachID();

            AnalysisMainBodyOther();

            // 解析文字
            AnalysisTextSvgElem(true, false);

            // Last hook, called after every parser and the text parsing have finished.
            SplitComplete();
        }

        protected virtual void SplitOther(XmlDocument xmlDoc)
        {
        }

        // ----------------------------------------------核心部分----------------------------------------

        /// <summary>
        /// 解析起点
        /// </summary>
        protected void AnalysisStartPoint()
        {
            // Expects "x,y" in invariant culture, e.g. "10.5,20" gives (10.5, 20). A value without
            // exactly one comma leaves StartPoint unchanged. An unparsable coordinate becomes 0,
            // so "abc,5" gives (0, 5).
            string strStartPoint = Node.GetAttribute("start");
            if (!string.IsNullOrEmpty(strStartPoint))
            {
                string[] temp = strStartPoint.Split(',');
                if (temp.Length == 2)
                {
                    double.TryParse(temp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                    double.TryParse(temp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
                    StartPoint = new Point(x, y);
                }
            }
        }

        /// <summary>
        /// 解析终点
        /// </summary>
        protected void AnalysisEndPoint()
        {
            // Same format and failure rules as the start attribute.
            string strEndPoint = Node.GetAttribute("end");
            if (!string.IsNullOrEmpty(strEndPoint))
            {
                string[] temp = strEndPoint.Split(',');
                if (temp.Length == 2)
                {
                    double.TryParse(temp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                    double.TryParse(temp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
                    EndPoint = new Point(x, y);
                }
            }
        }

        /// <summary>
        /// 解析折点
        /// </summary>
        protected void AnalysisPoints()
        {
            // Points are semicolon-separated "x,y" pairs, e.g. "1,2;3,4" gives two points. Entries
            // without exactly one comma are skipped, including the empty entry left by a trailing
            // ";". Points is always assigned an array, possibly empty, which GetPointsString
            // relies on when it enumerates it.
            List<Point> points = new List<Point>();
            string strPoints = Node.GetAttribute("points");
            if (!string.IsNullOrEmpty(strPoints))
            {
                string[] arrPoints = strPoints.Split(';');
                foreach (string point in arrPoints)
                {
                    string[] temp = point.Split(',');
                    if (temp.Length == 2)
                    {
                        double.TryParse(temp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                        double.TryParse(temp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
                        points.Add(new Point(x, y));
                    }
                }
            }
            Points = points.ToArray();
        }

        /// <summary>
        /// 得到LinePattern节点
        /// </summary>
        public XmlElement GetLinePatternNode()
        {
            // The relative XPath matches only a direct child named linePattern. The "as" cast
            // yields null when there is no such child.
            XmlElement xe = Node.SelectSingleNode("linePattern") as XmlElement;
            return xe;
        }

        /// <summary>
        /// 解析样式
        /// </summary>
        protected void AnalysisLineStyle(XmlElement node)
        {
            string strLineStyle = null;
            // When UsingLegend is true, legdDashStyle wins. A blank value falls back to dashStyle.
            // A non-numeric value leaves LineStyle unchanged, and a numeric one is cast to
            // LineDashStyle without a range check.
            if (UsingLegend) strLineStyle = node.GetAttribute("legdDashStyle");
            if (string.IsNullOrWhiteSpace(strLineStyle)) strLineStyle = node.GetAttribute("dashStyle");

            if (!string.IsNullOrEmpty(strLineStyle))
            {
                if (int.TryParse(strLineStyle, out int endPointCapType))
                {
                    LineStyle = (LineDashStyle)endPointCapType;
                }
            }
        }

        /// <summary>
        /// 解析LineLength
        /// </summary>
        /// <param name="node"></param>
        protected virtual void AnalysisDashPattern(XmlElement node)
        {
            // Comma-separated integers. An unparsable entry becomes 0 but keeps its position, so
            // "4,x,2" gives [4, 0, 2]. A missing attribute leaves DashPattern null.
            string strDashPattern = node.GetAttribute("dashLength");
            if (!string.IsNullOrEmpty(strDashPattern))
            {
                List<int> dashPattern = new List<int>();
                string[] temp = strDashPattern.Split(',');
                foreach (string str in temp)
                {
                    int.TryParse(str, out int num);
                    dashPattern.Add(num);
                }
                DashPattern = dashPattern.ToArray();
            }
        }

        /// <summary>
        /// 解析线条粗细
        /// </summary>
        protected void AnalysisLineSize(XmlElement node)
        {
            // Tips frames ignore the XML width and always use 2. Otherwise legdLineWidth is tried
            // first under UsingLegend, then lineWidth, and a non-integer keeps the previous
            // LineSize.
            if (TipsFrameType == TipsFrameType.None)
            {
                string strLineSize = null;
                if (UsingLegend) strLineSize = node.GetAttribute("legdLineWidth");
                if (string.IsNullOrWhiteSpace(strLineSize)) strLineSize = node.GetAttribute("lineWidth");

                if (!string.IsNullOrEmpty(strLineSize))
                {
                    if (int.TryParse(strLineSize, out int lineSize))
                    {
                        LineSize = lineSize;
                    }
                }
            }
            else
            {
                LineSize = 2;
            }
        }

        /// <summary>
        /// 解析线条颜色
        /// </summary>
        protected void AnalysisLineColor(XmlElement node)
        {
            if (TipsFrameType == TipsFrameType.None)
            {
                string strLineColor = null;

                if (UsingLegend) strLineColor = node.GetAttribute("legdLineColor");
                // A legend color of "0" also falls back to lineColor, in addition to a blank one.
                if (string.IsNullOrWhiteSpace(strLineColor) || strLineColor == "0") strLineColor = node.GetAttribute("lineColor");

                if (!string.IsNullOrEmpty(strLineColor))
                {
                    // The value is a decimal uint that Color.FromUInt32 reads as 0xAARRGGBB. For
                    // example, 4294901760 (0xFFFF0000) is opaque red. 255 has alpha 0, but
                    // GetLineColorString drops alpha, so it still renders as rgb(0,0,255).
                    if (uint.TryParse(strLineColor, out uint lineColor))
                    {
                        LineColor = Color.FromUInt32(lineColor);
                    }
                }
            }
            else
            {
                LineColor = CommonFun.GetTipsFrameColor(TipsFrameType);
            }
        }

        /// <summary>
        /// 解析线条类型
        /// </summary>
        protected void AnalysisLineType()
        {
            // A value of 4 later selects the quadratic path output. Any other value, or none,
            // renders a polyline. A non-integer keeps the default 0.
            string strLineType = Node.GetAttribute("lineType");
            if (!string.IsNullOrEmpty(strLineType))
            {
                if (int.TryParse(strLineType, out int lineType))
                {
                    LineType = lineType;
                }
            }
        }

        private void AnalysisUsingLegend(XmlElement node)
        {
            // bool.TryParse accepts "true" or "false" in any letter case. Any other non-empty text
            // sets UsingLegend to false, and a missing attribute keeps the current value.
            string strUsingLegend = node.GetAttribute("UsingLegend");
            if (!string.IsNullOrEmpty(strUsingLegend))
            {
                bool.TryParse(strUsingLegend, out bool usingLegend);

                UsingLegend = usingLegend;
            }
        }

        private void AnalysisBackColor(XmlElement node)
        {
            // Empty and "0" leave BackColor at its default. BackColor is used only for the legend
            // background stroke.
            string strBackColor = node.GetAttribute("backColor");
            if (!string.IsNullOrEmpty(strBackColor) && strBackColor != "0")
            {
                if (uint.TryParse(strBackColor, out uint backColor))
                {
                    BackColor = Color.FromUInt32(backColor);
                }
            }
        }

        /// <summary>
        /// 解析起始端点
        /// </summary>
        private void AnalysisStartCap()
        {
            // A cap exists only if the startCap child exists. A null cap means no marker
            // definition and no marker-start attribute.
            XmlElement xe = Node.SelectSingleNode("startCap") as XmlElement;
            if (xe != null)
            {
                StartCap = new EndPointCap(xe, true, LineColor);
            }
        }

        /// <summary>
        /// 解析终止端点
        /// </summary>
        private void AnalysisEndCap()
        {
            XmlElement xe = Node.SelectSingleNode("endCap") as XmlElement;
            if (xe != null)
            {
                EndCap = new EndPointCap(xe, false, LineColor);
            }
        }

        private void AnalysisStartPontAttachID()
        {
            XmlElement xe = Node.SelectSingleNode("sEndPoint") as XmlElement;
            if (xe != null)
            {
                SEndPontAttachID = xe.GetAttribute("attachID");
            }
        }

        private void AnalysisEndPontAttachID()
        {
            XmlElement xe = Node.SelectSingleNode("eEndPoint") as XmlElement;
            if (xe != null)
            {
                EEndPointAttachID = xe.GetAttribute("attachID");
            }
        }

        /// <summary>
        /// 解析流量
        /// </summary>
        private void AnalysisFlow()
        {
            FromSrcToTrg = Node.GetAttribute("st");
            FromTrgToSrc = Node.GetAttribute("ts");
        }

        /// <summary>
        /// 解析其他节点
        /// </summary>
        protected virtual void AnalysisMainBodyOther()
        {

        }

        /// <summary>
        /// 拆分节点的有效解析都进行完后执行
        /// </summary>
        protected virtual void SplitComplete()
        {
        }

        /// <summary>
        /// 解析折线段
        /// </summary>
        private void AnalysisSegments()
        {
        }

        /// <summary>
        /// 获取节点上的两个点
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private Point GetPoint(string str)
        {
            // Expects at least one comma, because temp[1] is indexed unconditionally. Parsing uses
            // the current culture, and Convert.ToInt32 rounds half to even, so "2.5,3.5" gives (2,
            // 4).
            string[] temp = str.Split(',');
            float.TryParse(temp[0], out float x);
            float.TryParse(temp[1], out float y);
            return new Point(Convert.ToInt32(x), Convert.ToInt32(y));
        }

        /// <summary>
        /// 获取角度参数
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private AngleParam AnalysisAngleParam(XmlElement ele)
        {
            // Returns null as soon as any of centerPt, radius, startarc or sweeparc is missing or
            // empty. An unparsable number becomes 0.
            string strCenter = ele.GetAttribute("centerPt");
            if (string.IsNullOrEmpty(strCenter)) return null;

            string strRadius = ele.GetAttribute("radius");
            if (string.IsNullOrEmpty(strRadius)) return null;

            string strStart = ele.GetAttribute("startarc");
            if (string.IsNullOrEmpty(strStart)) return null;

            string strSwepp = ele.GetAttribute("sweeparc");
            if (string.IsNullOrEmpty(strSwepp)) return null;

            Point point = GetPoint(strCenter);

            float.TryParse(strRadius, out float radius);
            float.TryParse(strStart, out float start);
            float.TryParse(strSwepp, out float swepp);

            var angleParam = new AngleParam(point, radius, start, swepp);

            return angleParam;
        }

        /// <summary>
        /// 拼接路径线的SVG代码
        /// </summary>
        /// <param name="defs"></param>
        /// <returns></returns>
        public override string GetSvgForamtString(out string defs)
        {
            // defs starts null; string += treats null as empty. Each cap gets a fresh GUID so
            // marker IDs stay unique across every line in the same SVG document.
            defs = null;
            string startMarkID = null;
            string endMarkID = null;
            if (StartCap != null)
            {
                startMarkID = Guid.NewGuid().ToString();
                defs += StartCap.GetLineCapString(startMarkID);
            }
            if (EndCap != null)
            {
                endMarkID = Guid.NewGuid().ToString();
                defs += EndCap.GetLineCapString(endMarkID);
            }

            string backLineStr = null;
            // The background stroke is emitted before the main line. SVG paints in document order,
            // so the main line draws on top of it.
            if (UsingLegend)
            {
                if (SegmentInfos.Count == 0)
                {
                    backLineStr = GetBackLineStringWhenSegmentIsNull();
                }
                else
                {
                    backLineStr = GetBackSimpleLineWhenSegmentIsNotNull();
                }
            }

            // 正常线
            string lineStr = null;
            // An empty SegmentInfos produces one element for the whole line. Otherwise each
            // segment becomes its own element.
            if (SegmentInfos.Count == 0)
            {
                lineStr += GetLineStringWhenSegmentIsNull(startMarkID, endMarkID);
            }
            else
            {
                lineStr += GetSimpleLineWhenSegmentIsNotNull(startMarkID, endMarkID);
            }

            // 流向箭头
            string flowArrowStr = GetFlowArrowString();
            if (!string.IsNullOrEmpty(flowArrowStr))
            {
                lineStr += "\n" + flowArrowStr;
            }

            // 文本
            string strTextStr = GetTextSvgString();
            if (!string.IsNullOrEmpty(strTextStr)) lineStr += "\n" + strTextStr;

            string otherDefs;
            // 扩展部分
            string otherStr = FormOtherNode(out otherDefs);
            if (!string.IsNullOrEmpty(otherStr)) lineStr += "\n" + otherStr;

            defs += otherDefs;

            // Concatenating a null backLineStr adds nothing, so without a legend only the main
            // line and its extras remain.
            return backLineStr + lineStr;
        }

        /// <summary>
        /// 获取SVG格式，当这天线段没有被打断
        /// </summary>
        /// <returns></returns>
        private string GetLineStringWhenSegmentIsNull(string startMarkID, string endMarkID)
        {
            string lineStr;
            // Line type 4 (013 LineType.Bezier) is written as a quadratic Bezier path whose control
            // and end points come from the bends. With no bends, "Q" is followed by only the end point.
            if (LineType == 4)
            {
                lineStr = GetBezierLine();
            }
            else
            {
                lineStr = GetSimpleLine();
            }

            string result = null;
            // For example, Start (0,0), Points [(10,0)] and End (10,10) give `<polyline
            // points="0,0 10,0 10,10" ` for a polyline, and `<path d="M0,0  Q10,0 10,10" ` for
            // line type 4.
            result = lineStr + GetPointsString(Points) + GetEndPointString() + "\" ";
            result += GetBorderStyle();

            // These url(#id) references point to the marker definitions placed in defs by
            // GetSvgForamtString.
            if (!string.IsNullOrEmpty(startMarkID)) result += "marker-start=\"url(#" + startMarkID + ")\" ";
            if (!string.IsNullOrEmpty(endMarkID)) result += "marker-end=\"url(#" + endMarkID + ")\" ";
            result += GetIDString();
            result += "/>";
            return result;
        }

        /// <summary>
        /// 获取SVG格式，当这条线段被打断时
        /// </summary>
        /// <returns></returns>
        private string GetSimpleLineWhenSegmentIsNotNull(string startMarkID, string endMarkID)
        {
            string str = null;

            // Only the first segment carries the element's own ID and the start marker, and only
            // the last carries the end marker. Every other segment is tagged through
            // GetBelongIDString(ID) so it stays tied to the line.
            for (int index = 0; index < SegmentInfos.Count; index++)
            {
                SegmentInfo segmentInfo = SegmentInfos[index];
                if (segmentInfo.SegmentType == SegmentType.Line)
                {
                    str += GetLineSvgFormat(segmentInfo.Start, segmentInfo.End);
                }
                else if (segmentInfo.SegmentType == SegmentType.HalfCircle)
                {
                    char arcType;
                    // The half circle has a fixed radius 5 and large-arc flag 1. The sweep flag is
                    // 1 when heading right, so start (0,0) and end (10,0) give "A5 5 0 1 1 10 0".
                    if (segmentInfo.Start.X < segmentInfo.End.X) arcType = '1'; else arcType = '0';

                    str += "<path d=\"M" + segmentInfo.Start.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.Start.Y.ToString(CultureInfo.InvariantCulture) + " A5 5 0 1 " + arcType.ToString() + " " + segmentInfo.End.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.End.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }
                else if (segmentInfo.SegmentType == SegmentType.Angle)
                {
                    // In every branch the flag depends only on the sign of SweepAngle: positive
                    // gives 1, zero or negative gives 0. The X and Y comparisons do not change the
                    // result.
                    float swepp = segmentInfo.AngleParam.SweepAngle;
                    string sweepFlag;
                    if (segmentInfo.Start.X < segmentInfo.End.X)
                    {
                        if (segmentInfo.Start.Y < segmentInfo.End.Y)
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                        else
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                    }
                    else
                    {
                        if (segmentInfo.Start.Y < segmentInfo.End.Y)
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                        else
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                    }

                    // The radius is rounded to an integer. The flags are written as "0 0" followed
                    // directly by the sweep digit, e.g. "0 01". SVG path syntax reads this as
                    // rotation 0, large-arc 0, sweep 1, because each flag is a single character.
                    int radius = Convert.ToInt32(segmentInfo.AngleParam.Radius);
                    str += "<path d=\"M" + segmentInfo.Start.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.Start.Y.ToString(CultureInfo.InvariantCulture)
                        + " A" + radius.ToString(CultureInfo.InvariantCulture) + " " + radius.ToString(CultureInfo.InvariantCulture) + " 0 0"
                        + sweepFlag + " " + segmentInfo.End.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.End.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }

                str += GetBorderStyle();
                if (index == 0 && !string.IsNullOrEmpty(startMarkID)) str += "marker-start=\"url(#" + startMarkID + ")\" ";
                if (index == SegmentInfos.Count - 1 && !string.IsNullOrEmpty(endMarkID)) str += "marker-end=\"url(#" + endMarkID + ")\" ";
                if (index == 0)
                    str += GetIDString() + "/>";
                else
                    str += GetBelongIDString(ID) + "/>";

                // A newline separates elements, but none follows the last one.
                if (index != SegmentInfos.Count - 1)
                    str += "\n";
            }
            return str;
        }

        /// <summary>
        /// 获取SVG格式，当这条线段没有被打断
        /// </summary>
        /// <returns></returns>
        private string GetBackLineStringWhenSegmentIsNull()
        {
            string lineStr;
            if (LineType == 4)
            {
                lineStr = GetBezierLine();
            }
            else
            {
                lineStr = GetSimpleLine();
            }

            string result = null;
            result = lineStr + GetPointsString(Points) + GetEndPointString() + "\" ";

            // The background copy uses a fixed width of 5 and BackColor. It has no dash pattern,
            // no markers and no ID, so only the main line is identifiable.
            result = result + " fill=\"none\" " + GetLineSizeString(5) + GetLineColorString(BackColor) + "selected=\"0\" />\n";
            return result;
        }

        /// <summary>
        /// 获取SVG格式，当这天线段被打断时
        /// </summary>
        /// <returns></returns>
        private string GetBackSimpleLineWhenSegmentIsNotNull()
        {
            string str = null;

            for (int index = 0; index < SegmentInfos.Count; index++)
            {
                SegmentInfo segmentInfo = SegmentInfos[index];
                if (segmentInfo.SegmentType == SegmentType.Line)
                {
                    str += GetLineSvgFormat(segmentInfo.Start, segmentInfo.End);
                }
                else if (segmentInfo.SegmentType == SegmentType.HalfCircle)
                {
                    char arcType;
                    if (segmentInfo.Start.X < segmentInfo.End.X) arcType = '1'; else arcType = '0';

                    str += "<path d=\"M" + segmentInfo.Start.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.Start.Y.ToString(CultureInfo.InvariantCulture) + " A5 5 0 1 " + arcType.ToString() + " " + segmentInfo.End.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.End.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }
                else if (segmentInfo.SegmentType == SegmentType.Angle)
                {
                    float swepp = segmentInfo.AngleParam.SweepAngle;
                    string sweepFlag;
                    if (segmentInfo.Start.X < segmentInfo.End.X)
                    {
                        if (segmentInfo.Start.Y < segmentInfo.End.Y)
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                        else
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                    }
                    else
                    {
                        if (segmentInfo.Start.Y < segmentInfo.End.Y)
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                        else
                        {
                            if (swepp > 0)
                                sweepFlag = "1 ";
                            else
                                sweepFlag = "0 ";
                        }
                    }

                    int radius = Convert.ToInt32(segmentInfo.AngleParam.Radius);
                    str += "<path d=\"M" + segmentInfo.Start.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.Start.Y.ToString(CultureInfo.InvariantCulture)
                        + " A" + radius.ToString(CultureInfo.InvariantCulture) + " " + radius.ToString(CultureInfo.InvariantCulture) + " 0 0"
                        + sweepFlag + " " + segmentInfo.End.X.ToString(CultureInfo.InvariantCulture) + " " + segmentInfo.End.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }

                // Unlike the main-line version, every background piece, including the first, is
                // tagged with GetBelongIDString.
                str = str + " fill=\"none\" " + GetLineSizeString(5) + GetLineColorString(BackColor) + GetBelongIDString(ID) + "selected=\"0\" />";
                if (index != SegmentInfos.Count - 1)
                    str += "\n";
            }
            return str;
        }

        /// <summary>
        /// 获取贝塞尔曲线
        /// </summary>
        private string GetBezierLine()
        {
            // Returns an unfinished path; the caller appends the bend points and end point after
            // "Q", then closes the d attribute.
            return "<path d=\"M" + GetStartPointString() + " Q";
        }

        /// <summary>
        /// 获取简单折线
        /// </summary>
        /// <returns></returns>
        private string GetSimpleLine()
        {
            return "<polyline points=\"" + GetStartPointString();
        }

        /// <summary>
        /// 获取起点线的起点点
        /// </summary>
        /// <returns></returns>
        protected virtual string GetStartPointString()
        {
            // The trailing space separates the start point from the following points.
            // GetEndPointString has none, so the closing quote follows it directly.
            return StartPoint.X.ToString(CultureInfo.InvariantCulture) + "," + StartPoint.Y.ToString(CultureInfo.InvariantCulture) + " ";
        }

        /// <summary>
        /// 获取线的终点
        /// </summary>
        /// <returns></returns>
        protected virtual string GetEndPointString()
        {
            return (EndPoint.X.ToString(CultureInfo.InvariantCulture) + "," + EndPoint.Y.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 获取线的拐点
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPointsString(Point[] ps)
        {
            string str = null;

            // Each point is followed by a space. An empty array returns null, which adds nothing
            // to the concatenation.
            foreach (var item in ps)
            {
                str += item.X.ToString(CultureInfo.InvariantCulture) + "," + item.Y.ToString(CultureInfo.InvariantCulture) + " ";
            }

            return str;
        }

        /// <summary>
        /// 获取边框样式字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetBorderStyle()
        {
            // The leading space keeps this attribute block separate from the preceding quote or
            // attribute.
            string str = " fill=\"none\" ";
            str += GetLineSizeString(LineSize);
            str += GetLineColorString(LineColor);
            str += GetDashPatternString();
            return str;
        }

        /// <summary>
        /// 获取线条样式属性字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetLineStyleString()
        {
            return null;
        }

        /// <summary>
        /// 获取线条样式属性字符串
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDashPatternString()
        {
            // The dash attribute comes from LineStyle through the inherited
            // GetLineDashStyleString.
            return GetLineDashStyleString(LineStyle);
        }

        /// <summary>
        /// 获取线条粗细属性字符串
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        protected virtual string GetLineSizeString(int size)
        {
            return "stroke-width=\"" + size.ToString() + "\" ";
        }

        /// <summary>
        /// 获取线条颜色属性字符串
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected virtual string GetLineColorString(Color c)
        {
            // Only R, G and B are written, so the color's alpha channel has no effect on the
            // output.
            return "stroke=\"rgb(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")\" ";
        }

        /// <summary>
        /// 获取流向箭头
        /// </summary>
        /// <returns></returns>
        protected virtual string GetFlowArrowString()
        {
            string svgSrcTrg = null;
            string svgTrgSrc = null;
            // 核心部分衍生出来的额外部分
            if (!string.IsNullOrEmpty(FromSrcToTrg))
            {
                // The raw point text is passed through SecurityElement.Escape, so characters such
                // as <, & or quotes cannot break out of the attribute. The polygon is both stroked
                // and filled with LineColor. When both arrows exist, they are concatenated with no
                // separator.
                svgSrcTrg = "<polygon points=\"" + SecurityElement.Escape(FromSrcToTrg) + "\" " + GetLineSizeString(LineSize) + GetLineColorString(LineColor) + GetDashPatternString() + "fill=\"rgb(" + LineColor.R.ToString() + "," + LineColor.G.ToString() + "," + LineColor.B.ToString() + ")\" />";
            }
            if (!string.IsNullOrEmpty(FromTrgToSrc))
            {
                svgTrgSrc = "<polygon points=\"" + SecurityElement.Escape(FromTrgToSrc) + "\" " + GetLineSizeString(LineSize) + GetLineColorString(LineColor) + GetDashPatternString() + "fill=\"rgb(" + LineColor.R.ToString() + "," + LineColor.G.ToString() + "," + LineColor.B.ToString() + ")\" />";
            }
            return svgSrcTrg + svgTrgSrc;
        }

        /// <summary>
        /// 获取扩展部分SVG格式
        /// </summary>
        /// <returns></returns>
        protected virtual string FormOtherNode(out string defs)
        {
            // Default extension: no extra markup and no extra defs.
            defs = null;
            return null;
        }
    }
}
