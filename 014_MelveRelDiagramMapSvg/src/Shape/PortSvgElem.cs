/*
 * Draws a port, which is either the inherited outline or a circle, together with a direction arrow
 * and optional input and output markers. AnalysisMainBodyOther reads the border number, port type
 * and arrow type. SplitComplete runs the compartment parsing and then sets the marker flags from
 * the text elements. FormOtherNode emits the arrow and may widen the creator's bounds, and
 * GetBaseElementSvgForamtString appends the markers. Marker geometry uses the fixed radius,
 * optimal distance and skew fields declared at the end of the class.
 */
using MelveRel.DiagramMap.Svg.Base;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using System.Linq;
using System.Globalization;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 端口单元
    /// </summary>
    public class PortSvgElem : MetaClassSvgElem
    {
        /// <summary>
        /// m_arrowType selects among the arrow mappings for values 1, 2 and 3. m_borderNo picks the
        /// variant for values 0 to 3; with values outside those ranges the arrow and marker methods
        /// return null.
        /// </summary>
        protected int m_arrowType;
        protected int m_borderNo;

        /// <summary>
        /// Zero keeps the inherited shape outline; any other value draws a circle instead.
        /// </summary>
        private int m_portType;

        /// <summary>
        /// 分析形状单元的主体部分其他的子节点 
        /// </summary>
        protected override void AnalysisMainBodyOther()
        {
            base.AnalysisMainBodyOther();
            // A missing or unparsable attribute leaves 0, which means border 0, the inherited
            // outline and no arrow.
            string borderStr = Node.GetAttribute("borderNo");
            int.TryParse(borderStr, out m_borderNo);

            string ptStr = Node.GetAttribute("portType");
            int.TryParse(ptStr, out m_portType);

            string atStr = Node.GetAttribute("arrowType");
            int.TryParse(atStr, out m_arrowType);
        }

        protected override void SplitComplete()
        {
            base.SplitComplete();

            // Marker flags are set only when there are exactly three text elements. Non-empty text
            // at Index 1 turns on the input marker and at Index 2 the output marker; otherwise
            // both stay false.
            if (TextElems.Count == 3)
            {
                m_existInputPort = TextElems.FirstOrDefault(s => s.Index == 1 && !string.IsNullOrEmpty(s.Text)) != null;
                m_existOutputPort = TextElems.FirstOrDefault(s => s.Index == 2 && !string.IsNullOrEmpty(s.Text)) != null;
            } 
        }

        protected override string GetSvgShapeString()
        {
            if (m_portType == 0)
                return base.GetSvgShapeString();
            else
            {
                // r is Width/2 truncated to an int and Height is ignored. With Width 15 and
                // Location (40, 60): r = 7, cx = 47, cy = 67. The circle tag is left open for the
                // caller to add style and close it.
                int r = (int)(Width / 2);

                double cx = Location.X + r;
                double cy = Location.Y + r;
                string str = "<circle ";
                str += "cx=\"" + cx.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + cy.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";
                return str;
            }
        }

        protected override string FormOtherNode(out string defs)
        {
            // When the port is attached to "Canvas", the creator's Left, Top, Right and Bottom are
            // widened to enclose this port's border points; these bounds only grow and never
            // shrink here.
            if (SvgCreateor != null && AttachID == "Canvas")//附加在外部目标上
            {
                // Starting from the int extremes lets the first border point replace all four
                // values.
                double minX = int.MaxValue;
                double minY = int.MaxValue;
                double maxX = int.MinValue;
                double maxY = int.MinValue;
                foreach (var item in GetBorderPoints())
                {
                    if (item.X < minX) minX = item.X;
                    if (item.X > maxX) maxX = item.X;
                    if (item.Y < minY) minY = item.Y;
                    if (item.Y > maxY) maxY = item.Y;
                }

                if (minX < SvgCreateor.Left) SvgCreateor.Left = minX;
                if (minY < SvgCreateor.Top) SvgCreateor.Top = minY;
                if (maxX > SvgCreateor.Right) SvgCreateor.Right = maxX;
                if (maxY > SvgCreateor.Bottom) SvgCreateor.Bottom = maxY;
            }

            // The arrow paths carry their own style, so no definitions are emitted.
            defs = null;

            Point loc = Location;
            Avalonia.Size sz = new Avalonia.Size(Width, Height);

            return GetArrowString(loc, sz);
        }

        protected string GetArrowString(Point loc, Avalonia.Size sz)
        {
            // For the same border, type 1 and type 2 point in opposite directions. For example,
            // border 0 gives a downward arrow with type 1 and an upward arrow with type 2. Type 3
            // draws heads at both ends: vertical on borders 0 and 2, horizontal on borders 1 and
            // 3.
            if (m_arrowType == 1)
            {
                switch (m_borderNo)
                {
                    case 0: return ArrowToBottom(loc, sz);
                    case 1: return ArrowToLeft(loc, sz);
                    case 2: return ArrowToTop(loc, sz);
                    case 3: return ArrowToRight(loc, sz);
                }
            }
            else if (m_arrowType == 2)
            {
                switch (m_borderNo)
                {
                    case 0: return ArrowToTop(loc, sz);
                    case 1: return ArrowToRight(loc, sz);
                    case 2: return ArrowToBottom(loc, sz);
                    case 3: return ArrowToLeft(loc, sz);
                }
            }
            else if (m_arrowType == 3)
            {
                switch (m_borderNo)
                {
                    case 0:
                    case 2: return ArrowToVer(loc, sz);
                    case 1:
                    case 3: return ArrowToHor(loc, sz);
                }
            }
            // Reached for arrow types other than 1 to 3 or for a border number outside 0 to 3;
            // returning null adds no arrow markup.
            return null;
        }

        private string ArrowToLeft(Point loc, Avalonia.Size sz)
        {
            // The shaft runs across the full width at mid-height and the head sits at the left
            // end. With loc (10, 20) and size 16x8: the shaft runs from (10, 24) to (26, 24), edge
            // is 4, and the head is (14, 20), (10, 24), (14, 28).
            double locatePt = loc.Y + sz.Height / 2;
            Point sPt = new Point(loc.X, locatePt);
            Point ePt = new Point(loc.X + sz.Width, locatePt);
            string pathStr = "<path d=\"M" + sPt.X.ToString(CultureInfo.InvariantCulture) + "," + sPt.Y.ToString(CultureInfo.InvariantCulture) + " L" + ePt.X.ToString(CultureInfo.InvariantCulture) + "," + ePt.Y.ToString(CultureInfo.InvariantCulture) + " ";
            // The head size is a quarter of the width, so the head's legs grow with the port.
            double edge = sz.Width * 0.25;
            Point p1 = new Point(sPt.X + edge, sPt.Y - edge);
            Point p2 = sPt;
            Point p3 = new Point(p1.X, sPt.Y + edge);
            pathStr += "M" + p1.X.ToString(CultureInfo.InvariantCulture) + "," + p1.Y.ToString(CultureInfo.InvariantCulture) + " L" + p2.X.ToString(CultureInfo.InvariantCulture) + "," + p2.Y.ToString(CultureInfo.InvariantCulture) + " L" + p3.X.ToString(CultureInfo.InvariantCulture) + "," + p3.Y.ToString(CultureInfo.InvariantCulture);
            pathStr += "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";
            return pathStr;
        }

        private string ArrowToRight(Point loc, Avalonia.Size sz)
        {
            double locatePt = loc.Y + sz.Height / 2;
            Point sPt = new Point(loc.X, locatePt);
            Point ePt = new Point(loc.X + sz.Width, locatePt);
            string pathStr = "<path d=\"M" + sPt.X.ToString(CultureInfo.InvariantCulture) + "," + sPt.Y.ToString(CultureInfo.InvariantCulture) + " L" + ePt.X.ToString(CultureInfo.InvariantCulture) + "," + ePt.Y.ToString(CultureInfo.InvariantCulture) + " ";

            double edge = sz.Width * 0.25;

            // The head mirrors ArrowToLeft: same shaft, with the head's tip at the right end ePt.
            Point p1 = new Point(ePt.X - edge, sPt.Y - edge);
            Point p2 = ePt;
            Point p3 = new Point(p1.X, sPt.Y + edge);
            pathStr += "M" + p1.X.ToString(CultureInfo.InvariantCulture) + "," + p1.Y.ToString(CultureInfo.InvariantCulture) + " L" + p2.X.ToString(CultureInfo.InvariantCulture) + "," + p2.Y.ToString(CultureInfo.InvariantCulture) + " L" + p3.X.ToString(CultureInfo.InvariantCulture) + "," + p3.Y.ToString(CultureInfo.InvariantCulture);
            pathStr += "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>"; ;

            return pathStr;
        }

        private string ArrowToTop(Point loc, Avalonia.Size sz)
        {
            // The shaft runs vertically through the horizontal centre, from top to bottom. The
            // head size still comes from Width, not Height, and the head's tip is at the top end.
            double locatePt = loc.X + sz.Width / 2;
            Point sPt = new Point(locatePt, loc.Y);
            Point ePt = new Point(locatePt, loc.Y + sz.Height);
            string pathStr = "<path d=\"M" + sPt.X.ToString(CultureInfo.InvariantCulture) + "," + sPt.Y.ToString(CultureInfo.InvariantCulture) + " L" + ePt.X.ToString(CultureInfo.InvariantCulture) + "," + ePt.Y.ToString(CultureInfo.InvariantCulture) + " ";

            double edge = sz.Width * 0.25;

            Point p1 = new Point(sPt.X - edge, sPt.Y + edge);
            Point p2 = sPt;
            Point p3 = new Point(locatePt + edge, p1.Y);
            pathStr += "M" + p1.X.ToString(CultureInfo.InvariantCulture) + "," + p1.Y.ToString(CultureInfo.InvariantCulture) + " L" + p2.X.ToString(CultureInfo.InvariantCulture) + "," + p2.Y.ToString(CultureInfo.InvariantCulture) + " L" + p3.X.ToString(CultureInfo.InvariantCulture) + "," + p3.Y.ToString(CultureInfo.InvariantCulture);
            pathStr += "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>"; ;

            return pathStr;
        }

        private string ArrowToBottom(Point loc, Avalonia.Size sz)
        {
            double locatePt = loc.X + sz.Width / 2;
            Point sPt = new Point(locatePt, loc.Y);
            Point ePt = new Point(locatePt, loc.Y + sz.Height);
            string pathStr = "<path d=\"M" + sPt.X.ToString(CultureInfo.InvariantCulture) + "," + sPt.Y.ToString(CultureInfo.InvariantCulture) + " L" + ePt.X.ToString(CultureInfo.InvariantCulture) + "," + ePt.Y.ToString(CultureInfo.InvariantCulture) + " ";

            double edge = sz.Width * 0.25;

            // Same shaft as ArrowToTop; the head's tip is at the bottom end, and its arms are edge
            // above it.
            Point p1 = new Point(sPt.X - edge, ePt.Y - edge);
            Point p2 = ePt;
            Point p3 = new Point(locatePt + edge, p1.Y);
            pathStr += "M" + p1.X.ToString(CultureInfo.InvariantCulture) + "," + p1.Y.ToString(CultureInfo.InvariantCulture) + " L" + p2.X.ToString(CultureInfo.InvariantCulture) + "," + p2.Y.ToString(CultureInfo.InvariantCulture) + " L" + p3.X.ToString(CultureInfo.InvariantCulture) + "," + p3.Y.ToString(CultureInfo.InvariantCulture);
            pathStr += "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>"; ;

            return pathStr;
        }

        /// <summary>
        /// 垂直居中箭头
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private string ArrowToVer(Point loc, Avalonia.Size sz)
        {
            // Two complete path elements are concatenated, so the shaft is drawn twice with one
            // head at each end.
            string str = ArrowToTop(loc, sz);
            str += ArrowToBottom(loc, sz);
            return str;
        }

        /// <summary>
        ///  水平居中箭头
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private string ArrowToHor(Point loc, Avalonia.Size sz)
        {
            // Same approach as ArrowToVer, using the left and right heads.
            string str = ArrowToLeft(loc, sz);
            str += ArrowToRight(loc, sz);
            return str;
        }

        protected override string GetBaseElementSvgForamtString(out string defs)
        {
            // Markers are appended after the base element markup, so they are drawn over it.
            string str = base.GetBaseElementSvgForamtString(out defs);
            str += GetInputOrOutputPort();
            return str;
        }

        private string GetInputOrOutputPort()
        {
            // If neither flag is set the result is null. If both are set, the half circle comes
            // first, then the full circle; they are shifted by m_skewDis in opposite directions so
            // they do not overlap.
            string str = null;
            if (m_existInputPort)
                str += GetHalfCircle();

            if (m_existOutputPort)
                str += GetCircle();

            return str;
        }

        /// <summary>
        /// 获取半圆
        /// </summary>
        /// <returns></returns>
        private string GetHalfCircle()
        {
            // The centre is the middle of the port; ps holds the border points that the edge
            // methods index from 0 to 3.
            Point centerPt = new Point(Location.X + Width / 2, Location.Y + Height / 2);
            Point[] ps = GetBorderPoints();
            switch (m_borderNo)
            {
                case 0: return GetLineHalfCirclePtWhenEdge0(ps, centerPt);
                case 1: return GetLineHalfCirclePtWhenEdge1(ps, centerPt);
                case 2: return GetLineHalfCirclePtWhenEdge2(ps, centerPt);
                case 3: return GetLineHalfCirclePtWhenEdge3(ps, centerPt);
                default: return null;
            }
        }

        private string GetLineHalfCirclePtWhenEdge0(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            // With only the input marker, the stem starts at the middle of the top edge. Example
            // with Height 20 and centre Y 110: the stem runs from Y 100 to Y 80, and the half
            // circle's centre is at Y 110 − 30 − 6 = 74, so its far side reaches Y 80.
            if (!m_existOutputPort)
            {
                circlePt = new Point(centerPt.X, centerPt.Y - m_optimalDis - m_radius);
                sPt = new Point(centerPt.X, centerPt.Y - Height / 2);
                ePt = new Point(centerPt.X, centerPt.Y - m_optimalDis);
            }
            else
            {
                // When an output marker is also present, the stem starts at ps[0] and slants
                // m_skewDis left, leaving the centre free for the other marker.
                circlePt = new Point(ps[0].X - m_skewDis, ps[0].Y - m_optimalDis - m_radius);
                sPt = ps[0];
                ePt = new Point(ps[0].X - m_skewDis, ps[0].Y - m_optimalDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";

            // The arc spans a horizontal diameter of 2 × m_radius, from left of the centre to
            // right of it. Large-arc flag 1 with sweep 0 draws a half circle.
            str += "<path d=\"M" + (circlePt.X - m_radius).ToString(CultureInfo.InvariantCulture) + " " + circlePt.Y.ToString(CultureInfo.InvariantCulture) + " A" + m_radius.ToString(CultureInfo.InvariantCulture) + " " + m_radius.ToString(CultureInfo.InvariantCulture) + " 0 1 0 " + (circlePt.X + m_radius).ToString(CultureInfo.InvariantCulture) + " " + circlePt.Y.ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + " fill=\"none\" />";
            return str;
        }

        private string GetLineHalfCirclePtWhenEdge1(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existOutputPort)
            {
                // On border 1 the marker extends to the right. The stem starts at ps[1] but the
                // circle's X is measured from ps[2].X; the stem ends where the circle's left side
                // lies when those X values match.
                circlePt = new Point(ps[2].X + m_optimalDis + m_radius, centerPt.Y);
                sPt = new Point(ps[1].X, centerPt.Y);
                ePt = new Point(ps[1].X + m_optimalDis, centerPt.Y);
            }
            else
            {
                // With an output marker present, everything is anchored at ps[2] and shifted down
                // by m_skewDis.
                circlePt = new Point(ps[2].X + m_optimalDis + m_radius, ps[2].Y + m_skewDis);
                sPt = ps[2];
                ePt = new Point(ps[2].X + m_optimalDis, ps[2].Y + m_skewDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            // Here the diameter is vertical, so the arc bulges sideways rather than up or down.
            str += "<path d=\"M" + circlePt.X.ToString(CultureInfo.InvariantCulture) + " " + (circlePt.Y - m_radius).ToString(CultureInfo.InvariantCulture) + " A" + m_radius.ToString(CultureInfo.InvariantCulture) + " " + m_radius.ToString(CultureInfo.InvariantCulture) + " 0 1 0 " + circlePt.X.ToString(CultureInfo.InvariantCulture) + " " + (circlePt.Y + m_radius).ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + " fill=\"none\" />";
            return str;
        }

        private string GetLineHalfCirclePtWhenEdge2(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existOutputPort)
            {
                // On border 2 the marker mirrors border 0 downwards: the stem runs from the bottom
                // edge's middle to m_optimalDis below the centre.
                circlePt = new Point(centerPt.X, centerPt.Y + m_optimalDis + m_radius);
                sPt = new Point(centerPt.X, centerPt.Y + Height / 2);
                ePt = new Point(centerPt.X, centerPt.Y + m_optimalDis);
            }
            else
            {
                circlePt = new Point(ps[3].X - m_skewDis, ps[3].Y + m_optimalDis + m_radius);
                sPt = ps[3];
                ePt = new Point(ps[3].X - m_skewDis, ps[3].Y + m_optimalDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            // Sweep flag 1, instead of 0 on border 0, puts the arc on the opposite side of its
            // diameter.
            str += "<path d=\"M" + (circlePt.X - m_radius).ToString(CultureInfo.InvariantCulture) + " " + circlePt.Y.ToString(CultureInfo.InvariantCulture) + " A" + m_radius.ToString(CultureInfo.InvariantCulture) + " " + m_radius.ToString(CultureInfo.InvariantCulture) + " 0 1 1 " + (circlePt.X + m_radius).ToString(CultureInfo.InvariantCulture) + " " + circlePt.Y.ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + " fill=\"none\" />";
            return str;
        }

        private string GetLineHalfCirclePtWhenEdge3(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existOutputPort)
            {
                // On border 3 the marker extends left from the middle of the left edge.
                circlePt = new Point(centerPt.X - m_optimalDis - m_radius, centerPt.Y);
                sPt = new Point(centerPt.X - Width / 2, centerPt.Y);
                ePt = new Point(centerPt.X - m_optimalDis, centerPt.Y);
            }
            else
            {
                // With an output marker present, the stem is anchored at ps[3] and shifted down by
                // m_skewDis.
                circlePt = new Point(ps[3].X - m_optimalDis - m_radius, ps[3].Y + m_skewDis);
                sPt = ps[3];
                ePt = new Point(ps[3].X - m_optimalDis, ps[3].Y + m_skewDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            str += "<path d=\"M" + circlePt.X.ToString(CultureInfo.InvariantCulture) + " " + (circlePt.Y - m_radius).ToString(CultureInfo.InvariantCulture) + " A" + m_radius.ToString(CultureInfo.InvariantCulture) + " " + m_radius.ToString(CultureInfo.InvariantCulture) + " 0 1 1 " + circlePt.X.ToString(CultureInfo.InvariantCulture) + " " + (circlePt.Y + m_radius).ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + " fill=\"none\" />";
            return str;
        }

        /// <summary>
        /// 获取圆
        /// </summary>
        /// <returns></returns>
        private string GetCircle()
        {
            // Same per-border dispatch as GetHalfCircle; a border number outside 0 to 3 gives
            // null.
            Point centerPt = new Point(Location.X + Width / 2, Location.Y + Height / 2);
            Point[] ps = GetBorderPoints();
            switch (m_borderNo)
            {
                case 0: return GetLineCirclePtWhenEdge0(ps, centerPt);
                case 1: return GetLineCirclePtWhenEdge1(ps, centerPt);
                case 2: return GetLineCirclePtWhenEdge2(ps, centerPt);
                case 3: return GetLineCirclePtWhenEdge3(ps, centerPt);
                default: return null;
            }
        }

        private string GetLineCirclePtWhenEdge0(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            // The full circle takes the centred position only when there is no input marker.
            // Otherwise it moves to the corner opposite the half circle and is skewed the other
            // way: on border 0, ps[1] + m_skewDis against ps[0] − m_skewDis.
            if (!m_existInputPort)
            {
                circlePt = new Point(centerPt.X, centerPt.Y - m_optimalDis - m_radius);
                sPt = new Point(centerPt.X, centerPt.Y - Height / 2);
                ePt = new Point(centerPt.X, centerPt.Y - m_optimalDis);
            }
            else
            {
                circlePt = new Point(ps[1].X + m_skewDis, ps[1].Y - m_optimalDis - m_radius);
                sPt = ps[1];
                ePt = new Point(ps[1].X + m_skewDis, ps[1].Y - m_optimalDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            // Unlike the half circle, this is a complete circle of radius m_radius at circlePt.
            str += GetCircleSvgFormat(circlePt, m_radius) + GetBorderStyle() + "fill=\"none\" />";
            return str;
        }

        private string GetLineCirclePtWhenEdge1(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existInputPort)
            {
                // Centred on border 1, the stem runs from the right edge's middle to m_optimalDis
                // right of the centre.
                circlePt = new Point(centerPt.X + m_optimalDis + m_radius, centerPt.Y);
                sPt = new Point(centerPt.X + Width / 2, centerPt.Y);
                ePt = new Point(centerPt.X + m_optimalDis, centerPt.Y);
            }
            else
            {
                // With an input marker present, the circle is anchored at ps[1] and shifted up by
                // m_skewDis, opposite to the half circle's downward shift.
                circlePt = new Point(ps[1].X + m_optimalDis + m_radius, ps[1].Y - m_skewDis);
                sPt = ps[1];
                ePt = new Point(ps[1].X + m_optimalDis, ps[1].Y - m_skewDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            str += GetCircleSvgFormat(circlePt, m_radius) + GetBorderStyle() + "fill=\"none\" />";
            return str;
        }

        private string GetLineCirclePtWhenEdge2(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existInputPort)
            {
                // Centred on border 2, the circle sits below the port, mirroring border 0.
                circlePt = new Point(centerPt.X, centerPt.Y + m_optimalDis + m_radius);
                sPt = new Point(centerPt.X, centerPt.Y + Height / 2);
                ePt = new Point(centerPt.X, centerPt.Y + m_optimalDis);
            }
            else
            {
                // Anchored at ps[2] with X + m_skewDis, opposite to the half circle's ps[3] with X
                // − m_skewDis.
                circlePt = new Point(ps[2].X + m_skewDis, ps[2].Y + m_optimalDis + m_radius);
                sPt = ps[2];
                ePt = new Point(ps[2].X + m_skewDis, ps[2].Y + m_optimalDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            str += GetCircleSvgFormat(circlePt, m_radius) + GetBorderStyle() + "fill=\"none\" />";
            return str;
        }

        private string GetLineCirclePtWhenEdge3(Point[] ps, Point centerPt)
        {
            Point ePt, sPt, circlePt;

            if (!m_existInputPort)
            {
                // Centred on border 3, the circle sits left of the port.
                circlePt = new Point(centerPt.X - m_optimalDis - m_radius, centerPt.Y);
                sPt = new Point(centerPt.X - Width / 2, centerPt.Y);
                ePt = new Point(centerPt.X - m_optimalDis, centerPt.Y);
            }
            else
            {
                // Anchored at ps[0] and shifted up by m_skewDis, while the half circle uses ps[3]
                // shifted down.
                circlePt = new Point(ps[0].X - m_optimalDis - m_radius, ps[0].Y - m_skewDis);
                sPt = ps[0];
                ePt = new Point(ps[0].X - m_optimalDis, ps[0].Y - m_skewDis);
            }

            string str = GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + "/>\n";
            str += GetCircleSvgFormat(circlePt, m_radius) + GetBorderStyle() + "fill=\"none\" />";
            return str;
        }

        /// <summary>
        /// 文本单元创建后
        /// </summary>
        protected override void AnalysisTextSvgElemComplete()
        {
            // A single label narrower than 20 is widened to 100 and left-aligned; with any other
            // number of labels, nothing changes. The base method is not called here.
            if (TextElems.Count == 1)
            {
                if (TextElems[0].Width < 20)
                {
                    TextElems[0].HorAlign = StringAlignment.Near;
                    TextElems[0].Width = 100;
                }
            }
        }


        private bool m_existInputPort = false;
        private bool m_existOutputPort = false;
        /// <summary>
        /// Marker geometry: a circle radius of 6, a stem reach of 30 from the centre or anchor
        /// point, and a sideways offset of 20 when both markers are shown.
        /// </summary>
        private int m_radius = 6;

        /// <summary>
        /// 最佳距离
        /// </summary>
        private int m_optimalDis = 30;

        /// <summary>
        /// 偏移距离
        /// </summary>
        private int m_skewDis = 20;
    }
}
