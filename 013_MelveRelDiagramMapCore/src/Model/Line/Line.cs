/*
 * Models a diagram connector: a line held by a start and an end endpoint, with bend points in
 * Points in between. The line's shape type picks a drawing and editing operator object. Drawing
 * builds the scene point list from the endpoints' cross points and the bends, converts it to
 * diagram coordinates, and passes it to that operator and to the cap, fixed text and fork mark
 * routines. Editing methods read geometry through GetScenePos and write changes through
 * Diagram.UpdateValue and Diagram.UpdateBorderPoints rather than by direct assignment; some group
 * their updates between BeginCommandSet and EndCommandSet. WriteValueTo and ReadValueFrom use the
 * same entity names, and both skip instance data such as points and endpoints for templates.
 */
namespace MelveRel.DiagramMap.Core.Model.Line
{
    using MelveRel.DiagramMap.Algorithm;
    using MelveRel.DiagramMap.Core.Common;
    using MelveRel.DiagramMap.Core.Core;
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
    using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
    using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
    using MelveRel.DiagramMap.Core.Model.Line.LineOper;
    using MelveRel.DiagramMap.Core.Model.Shape;
    using MelveRel.DiagramMap.Core.Views;
    using Avalonia;
    using Avalonia.Media;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// 线的基类
    /// </summary>
    public class Line : BaseElement, ILine
    {
        /// <summary>
        /// Defaults to true; nothing in this class reads it, so its effect depends on callers.
        /// </summary>
        public bool AllowAddPointWhenDrag
        {
            get;
            set;
        } = true;

        public bool AllowAlignByGrid
        {
            get;
            set;
        } = true;

        #region 属性定义

        //线样式
        private LinePattern m_linePattern = null;
        //线型
        protected LineType m_lineStyle = LineType.Polyline;
        //线型操作类
        private BaseTypeOper m_oper = null;
        //起点样式
        private LineCapPattern m_startCap = null;
        //终点样式
        private LineCapPattern m_endCap = null;
        //固定显示的文字位图
        private FormattedText m_startFormattedText = null;
        private FormattedText m_endFormattedText = null;
        /// <summary>
        /// Invariant culture is passed to every FormattedText built here, so text layout does not
        /// follow the current thread culture.
        /// </summary>
        private CultureInfo m_culture = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Created on first read of EndPointPostionInfer as a LineConnInfer bound to this line,
        /// then reused.
        /// </summary>
        private IElementEndPointPositionInfer m_endPointPosInfer;
        //是否有分支标记
        private bool m_forkMark = false;
        /// <summary>
        /// 是否圆滑折角
        /// </summary>
        /// <remarks></remarks>
        public bool IsRoundedCorner { get; set; }
        public string StartFixText { get; set; } = string.Empty;
        public string EndFixText { get; set; } = string.Empty;
        protected bool AllowSelectedMiddleMark { get; set; } = true;
        public bool AllowSplitSegment { get; set; } = true;
        public bool AllowInferWhenMoveShape { get; set; } = true;
        public bool ClearTempClickEndPoint { get; set; } = true;
        //线段数组
        private List<SegmentInfo> m_segments = null;
        /// <summary>
        /// Both endpoint fields are created on demand by their getters, so a null assigned through
        /// Start or End is replaced by a fresh parameterless EndPoint on the next read and readers
        /// never see null.
        /// </summary>
        private IEndPoint m_start = null;
        private IEndPoint m_end = null;
        //Start和End是否应互换数值
        private bool m_startEndExChange = false;
        //是否一次点击创建线
        public bool IsOnceClickCreated { get; set; }
        //创建是否由图形插入入引起的
        public bool AllowInsertByShape { get; set; }
        public bool ShowArrowInText { get; set; }
        /// <summary>
        /// 起点
        /// </summary>
        public IEndPoint Start
        {
            get
            {
                if (m_start == null)
                    m_start = new EndPoint();
                return m_start;
            }
            set { m_start = value; }
        }
        private string m_genGroupID = string.Empty;
        /// <summary>
        /// 终点
        /// </summary>
        public IEndPoint End
        {
            get
            {
                if (m_end == null)
                    m_end = new EndPoint();
                return m_end;
            }
            set { m_end = value; }
        }
        /// <summary>
        /// 画线样式
        /// </summary>
        /// <remarks></remarks>
        public LinePattern LinePattern
        {
            get
            {
                if (m_linePattern == null)
                    m_linePattern = new LinePattern(this);
                return m_linePattern;
            }
            set { m_linePattern = value; }
        }

        /// <summary>
        /// Assigning a different type clears the cached operator so LineTypeOper builds the
        /// matching one on its next read. The setter ignores every change while IsGenLine is true;
        /// ReadValueFrom writes the field directly and is not blocked by that guard.
        /// </summary>
        public LineType LineType
        {
            get { return m_lineStyle; }
            set
            {
                if (m_lineStyle != value && !IsGenLine)
                {
                    m_lineStyle = value;
                    m_oper = null;
                }
            }
        }

        public override MapType MapType
        {
            get
            {
                return MapType.Line;
            }
        }

        public LineCapPattern StartCap
        {
            get
            {
                if (m_startCap == null)
                    m_startCap = new LineCapPattern(this);
                return m_startCap;
            }
            private set { m_startCap = value; }
        }

        public LineCapPattern EndCap
        {
            get
            {
                if (m_endCap == null)
                    m_endCap = new LineCapPattern(this);
                return m_endCap;
            }
            private set { m_endCap = value; }
        }

        /// <summary>
        /// Builds the operator for the current LineType once and caches it until the LineType
        /// setter clears it. Any value not listed in the switch falls back to PolylineOper, the
        /// same operator used for Polyline.
        /// </summary>
        public BaseTypeOper LineTypeOper
        {
            get
            {
                if (m_oper == null)
                {
                    switch (LineType)
                    {
                        case LineType.Straight:
                            m_oper = new StraightOper(this);
                            break;
                        case LineType.Polyline:
                            m_oper = new PolylineOper(this);
                            break;
                        case LineType.Bezier:
                            m_oper = new BezierLineOper(this);
                            break;
                        case LineType.Rectangular:
                            m_oper = new RectangularOper(this);
                            break;
                        default:
                            m_oper = new PolylineOper(this);
                            break;
                    }
                }
                return m_oper;
            }
        }

        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (m_endPointPosInfer == null)
                    m_endPointPosInfer = new LineConnInfer(this);
                return m_endPointPosInfer;
            }
        }

        /// <summary>
        /// While true, the LineType setter rejects changes, DeletingElement undoes the
        /// generalization layout first, and IsPublicGeneralPartMousePosition does its check.
        /// </summary>
        public bool IsGenLine { get; set; }

        public string GenGroupID
        {
            get { return m_genGroupID; }
            set { m_genGroupID = value; }
        }

        /// <summary>
        /// Reads the text of the first text meta whose TextType is GenSetName, or returns null when
        /// there is none; the double cast requires this instance to be a LineMeta at run time.
        /// </summary>
        public string? GenSetName
        {
            get
            {
                var v = ((LineMeta)(object)this).GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.GenSetName);
                if (v != null) return v.Text;
                return null;
            }
        }

        /// <summary>
        /// Returns the BusinessID of the first text meta whose TextType is GenSetName, or null when
        /// there is none. GetGenLines compares this value to group lines.
        /// </summary>
        public string? GenSetID
        {
            get
            {
                var v = ((LineMeta)(object)this).GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.GenSetName);
                if (v != null) return v.BusinessID;
                return null;
            }
        }

        public bool IsSimulationAnimationState { get; set; }
        /// <summary>
        /// 固定显示的文字
        /// </summary>
        private FormattedText StartFormattedText
        {
            get
            {
                // Rebuilt on each read, so text and font changes are picked up. Nothing is built
                // unless the line also implements ITextOper, so the text is not drawn otherwise.
                if (!string.IsNullOrEmpty(StartFixText))
                {
                    ITextOper ti = this as ITextOper;
                    if (ti != null)
                    {
                        var typeface = new Typeface(ti.TextMeta.FontPattern.FontName, ti.TextMeta.FontPattern.FontStyle,
                           FontWeight.Normal, FontStretch.Normal);
                        m_startFormattedText = new FormattedText(StartFixText,
                            m_culture, FlowDirection.LeftToRight, typeface, ti.TextMeta.FontPattern.FontSize, ti.TextMeta.FontPattern.FontBrush)
                        {
                            TextAlignment = TextAlignment.Left,
                            MaxTextWidth = Double.PositiveInfinity,
                            MaxTextHeight = Double.PositiveInfinity,
                            Trimming = TextTrimming.CharacterEllipsis,
                        }; ;
                    }
                }
                // When StartFixText is empty nothing is rebuilt, and the previously built object
                // (or null) is returned; DrawLine checks the text first, so that object is not
                // drawn then.
                return m_startFormattedText;
            }
        }

        /// <summary>
        /// Mirrors StartFormattedText for the end text: it is rebuilt on every read with the line's
        /// own font settings, is only built when the line implements ITextOper, and returns the
        /// last built object when EndFixText is empty.
        /// </summary>
        private FormattedText EndFormattedText
        {
            get
            {
                if (!string.IsNullOrEmpty(EndFixText))
                {
                    ITextOper ti = this as ITextOper;
                    if (ti != null)
                    {
                        var typeface = new Typeface(ti.TextMeta.FontPattern.FontName, ti.TextMeta.FontPattern.FontStyle,
                           FontWeight.Normal, FontStretch.Normal);
                        m_endFormattedText = new FormattedText(EndFixText,
                            m_culture, FlowDirection.LeftToRight, typeface, ti.TextMeta.FontPattern.FontSize, ti.TextMeta.FontPattern.FontBrush)
                        {
                            TextAlignment = TextAlignment.Left,
                            MaxTextWidth = double.PositiveInfinity,
                            MaxTextHeight = double.PositiveInfinity,
                            Trimming = TextTrimming.CharacterEllipsis,
                        };
                    }
                }
                return m_endFormattedText;
            }
        }

        /// <summary>
        /// 拐点序列
        /// </summary>
        public List<SegmentInfo> Segments
        {
            get
            {
                if (m_segments == null)
                    m_segments = new List<SegmentInfo>();
                return m_segments;
            }
        }
        #endregion

        /// <summary>
        /// The hook runs only when the value really changes, so setting the same value twice calls
        /// it once. ReadValueFrom sets this through the property, so loading a true "exchange"
        /// entry also runs the hook, which is empty in this base class.
        /// </summary>
        public bool StartEndExChange
        {
            get { return m_startEndExChange; }
            set
            {
                if (m_startEndExChange != value)
                {
                    m_startEndExChange = value;
                    ExChangeStartAndEndWhenCreating();
                }
            }
        }

        public Avalonia.Point[] TempPsWhenCreating
        {
            get;
            set;
        }

        /// <summary>
        /// Lines start with AllowMove off; the line is repositioned through its bend points and
        /// endpoints instead.
        /// </summary>
        public Line()
        {
            AllowMove = false;
        }

        /// <summary>
        /// The source is whatever element the start endpoint is attached to, and may be null for a
        /// free end.
        /// </summary>
        public IElement GetSourceElement()
        {
            return Start.AttachElem;
        }

        public IElement GetTargetElement()
        {
            return End.AttachElem;
        }

        /// <summary>
        /// Has two modes: a normal draw with shape-corrected endpoints, caps, fixed text and the
        /// fork mark, or, when a tips frame type is set, a single polyline through GetDiagramPos
        /// drawn with the diagram's tips pen plus caps in that pen, with no fixed text or fork
        /// mark.
        /// </summary>
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            Avalonia.Point[] pts = GetPoints();
            if (pts.IsEmpty()) return;
            if (TipsFrameType == TipsFrameType.None)
            {
                DrawLine(context, dgm, pts);
            }
            else
            {
                pts = GetDiagramPos();
                if (pts.Length > 1)
                {
                    //绘制提示边框
                    var p = dgm.GetTipsFramePen(TipsFrameType);
                    ExtendClass.DrawLines(context, p, pts);
                    DrawStartCap(context, p, pts);
                    DrawEndCap(context, p, pts);
                }
            }
        }
        /// <summary>
        /// 获取绘制用的点集
        /// </summary>
        /// <returns></returns>
        private Avalonia.Point[] GetPoints()
        {
            // Builds [start, bends..., end] in scene coordinates. Each end is the endpoint's cross
            // point adjusted by the attached shape's GetPointCorrection when it is attached to a
            // shape, so with two bends the result has four points. Unlike GetScenePos, the end
            // point is always included.
            var srcPt = Start.GetCrossPoint();
            var sEp = GetSourceElement() as IShape;
            if (sEp != null) srcPt = sEp.GetPointCorrection(this, Start, srcPt);
            var trgPt = End.GetCrossPoint();
            var eEp = GetTargetElement() as IShape;
            if (eEp != null)
            {
                trgPt = eEp.GetPointCorrection(this, End, trgPt);
            }
            Avalonia.Point[] pts = new Avalonia.Point[2 + Points.Length];
            pts[0] = srcPt;
            for (int i = 0; i < Points.Length; ++i)
            {
                pts[1 + i] = Points[i];
            }
            pts[pts.Length - 1] = trgPt;
            return pts;
        }

        /// <summary>
        /// Converts the scene points to diagram coordinates once, and the operator and both caps
        /// use that same array. The caps therefore follow the first and last straight segments even
        /// for a Bezier line. The fork mark converts its own points from GetScenePos.
        /// </summary>
        protected virtual void DrawLine(DrawingContext context, IDiagram dgm, Avalonia.Point[] scenePts)
        {
            var pts = dgm.GetDiagramPtsByScenePts(scenePts);
            LineTypeOper.Draw(context, dgm, pts);
            DrawStartCap(context, LinePattern.Pen, pts);
            DrawEndCap(context, LinePattern.Pen, pts);
            if (!string.IsNullOrEmpty(StartFixText) && Start != null && StartFormattedText != null)
                DrawFixText(context, Start, StartFixText, StartFormattedText);
            if (!string.IsNullOrEmpty(EndFixText) && EndFormattedText != null)
                DrawFixText(context, End, EndFixText, EndFormattedText);
            if (m_forkMark)
                DrawForkMark(context, dgm);
        }

        /// <summary>
        /// The operator owns the temporary preview drawn while the line is being created, with the
        /// mouse position and the candidate target element.
        /// </summary>
        public void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Avalonia.Point sceneMousePt)
        {
            LineTypeOper.DrawTempLine(context, dgm, trgElem, sceneMousePt);
        }

        /// <summary>
        /// For a Bezier line, GetAspectPoint replaces the control points with sampled curve points,
        /// so the drag frame follows the curve; other types draw the given points as they are.
        /// </summary>
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Avalonia.Point[] screenPs)
        {
            var pts = GetAspectPoint(screenPs);
            DrawBorderFrame(context, dgm, pts);
        }

        public override void DrawBorderFrameWhenIsTrg(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            DrawBorderFrame(context, dgm, screenPs);
        }

        #region DrawCap/DrawEndCap

        /// <summary>
        /// 绘制起代
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="pen"></param>
        /// <param name="screenPs"></param>
        /// <remarks></remarks>
        internal void DrawStartCap(DrawingContext graphics, Avalonia.Media.Pen pen, Avalonia.Point[] screenPs)
        {
            // Needs at least two points because the cap direction comes from the first segment; a
            // cap type of Nono draws nothing.
            if (StartCap.CapType == LineCapType.Nono || screenPs == null || screenPs.Length < 2)
                return;
            Avalonia.Point crossPt = GeoToolkit.IntersectCircleWithLine(screenPs[0], StartCap.Height, screenPs[0], screenPs[1], true);
            DrawCap(graphics, StartCap, pen, screenPs[0], screenPs[1], crossPt, true);
        }
        /// <summary>
        /// 绘制终代
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="pen"></param>
        /// <param name="screenPs"></param>
        /// <remarks></remarks>
        internal void DrawEndCap(DrawingContext graphics, Avalonia.Media.Pen pen, Avalonia.Point[] screenPs)
        {
            // The cap sits on the last point and takes its direction from the last segment.
            if (EndCap.CapType == LineCapType.Nono || screenPs == null || screenPs.Length < 2)
                return;
            Avalonia.Point p1 = screenPs[screenPs.Length - 2];
            Avalonia.Point p2 = screenPs[screenPs.Length - 1];
            Avalonia.Point crossPt = GeoToolkit.IntersectCircleWithLine(p1, EndCap.Height, p1, p2, true);
            // A final segment shorter than 5 gives an unstable direction, so the cap moves back
            // one point and uses the segment before it. Example: with ...,(0,0),(100,0),(102,0)
            // the cap is drawn at (100,0) facing +X. With only two close points, p1 equals p2, and
            // Math.Atan2(0,0) gives 0, so the cap faces +X.
            if (GeoToolkit.GetDistance(p1, p2) < 5)
            {
                p2 = p1;
                if (screenPs.Length > 2)
                    p1 = screenPs[screenPs.Length - 3];
            }
            DrawCap(graphics, EndCap, pen, p1, p2, crossPt, false);
        }

        private void DrawCap(DrawingContext graphics, LineCapPattern cap, Avalonia.Media.Pen pen, Avalonia.Point p1, Avalonia.Point p2, Avalonia.Point crossPt, bool isStart)
        {
            // The angle points in the direction of travel toward the tip: from the second point to
            // the first for the start, and along the last segment for the end. The cap routines
            // draw their shape behind the tip, opposite this angle.
            double angle = isStart ? Math.Atan2(p1.Y - p2.Y, p1.X - p2.X) : Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            DraLineCap(graphics, cap, isStart ? p1 : p2, angle);
        }

        /// <summary>
        /// Dispatches on cap type. Circle gets half the width and height as semi-axes, and
        /// CirclePlus uses half the width as its radius. A type with no case here draws nothing.
        /// </summary>
        private void DraLineCap(DrawingContext graphics, LineCapPattern cap, Avalonia.Point position, double angle)
        {
            switch (cap.CapType)
            {
                case LineCapType.OpenArrow:
                    DrawArrowCap(graphics, position, angle, cap.Width, cap.Height);
                    break;
                case LineCapType.ClosedArrow:
                    DrawClosedArrowCap(graphics, position, angle, cap.Width, cap.Height, cap.IsFill);
                    break;
                case LineCapType.Diamond:
                    DrawDiamondCap(graphics, position, cap.Width, cap.Height, angle, cap.IsFill);
                    break;
                case LineCapType.Circle:
                    DrawCircleCap(graphics, position, cap.Width / 2, cap.Height / 2, angle, cap.IsFill);
                    break;
                case LineCapType.CirclePlus:
                    DrawCircleCap(graphics, position, cap.Width / 2, angle);
                    break;
            }
        }
        /// <summary>
        /// 绘制箭头
        /// </summary>
        /// <param name="context"></param>
        /// <param name="position"></param>
        /// <param name="angle"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void DrawArrowCap(DrawingContext context, Avalonia.Point position, double angle, double width, double height)
        {
            // The two barbs run back from the tip at 30 degrees (π/6) on each side of the
            // direction. Width scales their X part and height their Y part. Example: angle 0 and
            // width = height = 10 give barb ends at (x−8.66, y+5) and (x−8.66, y−5).
            var ep = new Avalonia.Point(position.X - width * Math.Cos(angle - Math.PI / 6), position.Y - height * Math.Sin(angle - Math.PI / 6));
            var ep1 = new Avalonia.Point(position.X - width * Math.Cos(angle + Math.PI / 6), position.Y - height * Math.Sin(angle + Math.PI / 6));
            context.DrawLine(LinePattern.Pen, position, ep);
            context.DrawLine(LinePattern.Pen, position, ep1);
        }

        /// <summary>
        /// Uses the same two barb points as the open arrow, then closes them into a triangle with
        /// the tip.
        /// </summary>
        private void DrawClosedArrowCap(DrawingContext context, Avalonia.Point position, double angle, double width, double height, bool isFill)
        {
            var ep = new Avalonia.Point(position.X - width * Math.Cos(angle - Math.PI / 6), position.Y - height * Math.Sin(angle - Math.PI / 6));
            var ep1 = new Avalonia.Point(position.X - width * Math.Cos(angle + Math.PI / 6), position.Y - height * Math.Sin(angle + Math.PI / 6));
            var tmp = new Avalonia.Point[] { position, ep, ep1 };
            var tmpPath1Geometry = new StreamGeometry();
            using (StreamGeometryContext a = tmpPath1Geometry.Open())
            {
                a.BeginFigure(tmp[0], true /* is filled */);
                a.LineTo(tmp[1]);
                a.LineTo(tmp[2]);
                a.EndFigure(true /* is closed */);
            }
            // An unfilled cap is painted white rather than left empty, so it covers whatever lies
            // under the triangle; a filled cap uses the pen's brush.
            context.DrawGeometry(!isFill ? Brushes.White : LinePattern.Pen.Brush, LinePattern.Pen, tmpPath1Geometry);
        }

        /// <summary>
        /// Builds a diamond facing +X with its front vertex on the tip and its back vertex width
        /// units behind, then rotates each vertex about the tip by angle. Example: width 12, height
        /// 8, angle 0 gives (x−6,y−4), (x,y), (x−6,y+4), (x−12,y). Height is an int, so height/2 is
        /// integer division: a height of 7 gives offsets of 3.
        /// </summary>
        private void DrawDiamondCap(DrawingContext context, Avalonia.Point position, double width, int height, double angle, bool isFill)
        {
            Avalonia.Point[] pts = new Avalonia.Point[] {
                new Avalonia.Point(position.X-width/2,position.Y-height/2),
                position,
                new Avalonia.Point(position.X-width/2,position.Y+height/2),
                new Avalonia.Point(position.X-width,position.Y)
            };
            for (int i = 0; i < pts.Length; i++)
            {
                double dx = pts[i].X - position.X;
                double dy = pts[i].Y - position.Y;
                //对pt1旋转angle度
                double xx = position.X + (dx * Math.Cos(angle) - dy * Math.Sin(angle));
                double yy = position.Y + (dx * Math.Sin(angle) + dy * Math.Cos(angle));
                pts[i] = new Avalonia.Point(xx, yy);
            }
            var tmpPath1Geometry = new StreamGeometry();
            using (StreamGeometryContext a = tmpPath1Geometry.Open())
            {
                a.BeginFigure(pts[0], true /* is filled */);
                a.LineTo(pts[1]);
                a.LineTo(pts[2]);
                a.LineTo(pts[3]);
                a.EndFigure(true /* is closed */);
            }
            context.DrawGeometry(!isFill ? Brushes.White : LinePattern.Pen.Brush, LinePattern.Pen, tmpPath1Geometry);
        }

        /// <summary>
        /// Moves the centre back from the tip by halfWidth·cos and halfHeight·sin of the angle, so
        /// the ellipse ends at the tip. Example: angle 0 and halfWidth 5 put the centre at x−5, and
        /// the bounds span x−10 to x.
        /// </summary>
        private void DrawCircleCap(DrawingContext context, Avalonia.Point position, double halfWidth, double halfHeight, double angle, bool isFill)
        {
            double dx = (halfWidth) * Math.Cos(angle);
            double dy = (halfHeight) * Math.Sin(angle);
            var pt = new Avalonia.Point(position.X - dx, position.Y - dy);
            context.DrawEllipse(!isFill ? Brushes.White : LinePattern.Pen.Brush, LinePattern.Pen, new Rect(pt.X - halfWidth, pt.Y - halfHeight, halfWidth * 2, halfHeight * 2));
        }

        /// <summary>
        /// The circle's centre lies radius units behind outerPoint, so the circle touches the line
        /// end. It is always filled white, and the cross inside has arms half the radius long,
        /// rotated with the line; the angle is converted to degrees for RotatePoint.
        /// </summary>
        private void DrawCircleCap(DrawingContext context, Avalonia.Point outerPoint, double radius, double angle)
        {
            //点外的圆心点
            var a = outerPoint.X - radius * Math.Cos(angle);
            var b = outerPoint.Y  - radius * Math.Sin(angle);
            var circlePoint = new Avalonia.Point(a, b);
            //画圆
            context.DrawEllipse(Brushes.White, LinePattern.Pen, circlePoint, radius, radius);
            //画圆内十字
            
            var v = radius * 0.5;
            
            var p1 = new Avalonia.Point(circlePoint.X - v, circlePoint.Y);
            var p2 = new Avalonia.Point(circlePoint.X + v, circlePoint.Y);
            var p3 = new Avalonia.Point(circlePoint.X , circlePoint.Y - v);
            var p4 = new Avalonia.Point(circlePoint.X, circlePoint.Y + v);
            p1 = GeoToolkit.RotatePoint(circlePoint, angle * 180 / Math.PI, p1);
            p2 = GeoToolkit.RotatePoint(circlePoint, angle * 180 / Math.PI, p2);
            p3 = GeoToolkit.RotatePoint(circlePoint, angle * 180 / Math.PI, p3);
            p4 = GeoToolkit.RotatePoint(circlePoint, angle * 180 / Math.PI, p4);
            context.DrawLine(LinePattern.Pen, p1, p2);
            context.DrawLine(LinePattern.Pen, p3, p4);
        }

        /// <summary>
        /// The rectangle comes from GetEndPointFixTextRectangle in scene coordinates and is
        /// converted with the line's own Diagram, not the dgm passed to Draw. An empty rectangle,
        /// such as for an end not attached to a shape, draws nothing; otherwise the text goes at
        /// its top left with a black frame around it.
        /// </summary>
        private void DrawFixText(DrawingContext graphics, IEndPoint ep, string text, FormattedText format)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var rect = GetEndPointFixTextRectangle(ep, text);
            if (rect != ExtendClass.EmptyRect)
            {
                rect = Diagram.GetDiagramRectangle(rect);
                graphics.DrawText(format, rect.TopLeft);
                graphics.DrawRectangle(Common.Pens.Black, rect);
            }
        }
        #endregion

        /// <summary>
        /// 在线的两端绘制分支点标记
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="dgm"></param>
        private void DrawForkMark(DrawingContext graphics, IDiagram dgm)
        {
            // Marks both ends: the start uses the first two scene points, and the end uses the
            // last point paired with the one before it.
            var points = GetScenePos();
            DrawForkMark(graphics, dgm, points[0], points[1]);
            DrawForkMark(graphics, dgm, points[points.Length - 1], points[points.Length - 2]);
        }
        /// <summary>
        /// 绘制分支点标记，组合来自线的开始点的前两个点或从终点的点的前两个点，二次独立调用
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="dgm"></param>
        /// <param name="scenePt1"></param>
        /// <param name="scenePt2"></param>
        private void DrawForkMark(DrawingContext graphics, IDiagram dgm, Avalonia.Point scenePt1, Avalonia.Point scenePt2)
        {
            // The mark spans 10 to 20 units from the end point along the segment, so segments
            // shorter than 20 get no mark.
            if (GeoToolkit.GetDistance(scenePt1, scenePt2) < 20) return;
            Avalonia.Point[] pts = new Avalonia.Point[4];
            // The four points form an X laid out along +X, (x+10,y−5)–(x+20,y+5) and
            // (x+10,y+5)–(x+20,y−5), and are then rotated about the end point to the segment's
            // angle.
            Avalonia.Point tmp = new Avalonia.Point(scenePt1.X + 20, scenePt1.Y);
            pts[0] = new Avalonia.Point(tmp.X - 10, scenePt1.Y - 5);
            pts[1] = new Avalonia.Point(tmp.X + 0, scenePt1.Y + 5);
            pts[2] = new Avalonia.Point(pts[0].X, pts[1].Y);
            pts[3] = new Avalonia.Point(pts[1].X, pts[0].Y);
            double angle = GeoToolkit.RadiansToDegrees(GeoToolkit.Angle(scenePt1, scenePt2));
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = GeoToolkit.RotatePoint(scenePt1, angle, pts[i]);
            }
            graphics.DrawLine(LinePattern.Pen, dgm.GetDiagramPtByScenePt(pts[0]), dgm.GetDiagramPtByScenePt(pts[1]));
            graphics.DrawLine(LinePattern.Pen, dgm.GetDiagramPtByScenePt(pts[2]), dgm.GetDiagramPtByScenePt(pts[3]));
        }
        /// <summary>
        /// 整体绘制框体
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        private void DrawBorderFrame(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            // Assigns LineWidth 2 before reading LinePattern.Pen and restores the saved width
            // afterwards, so the line's stored width is unchanged once the frame is drawn. Fewer
            // than two points draw nothing.
            if (screenPs.Length > 1)
            {
                int iWidth = LinePattern.LineWidth;
                LinePattern.LineWidth = 2;
                ExtendClass.DrawLines(context, LinePattern.Pen, screenPs);
                LinePattern.LineWidth = iWidth;
            }
        }

        /// <summary>
        /// 创建线时是否允许在此起始点下建线
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="clickedScenePt"></param>
        /// <param name="ele"></param>
        /// <param name="isStartEp"></param>
        /// <returns></returns>
        public virtual bool AllowCreatedLine(IDiagram dgm, Avalonia.Point clickedScenePt, IElement ele, bool isStartEp)
        {
            // The base class always allows creation; subclasses override this to reject a start or
            // end element at the clicked point.
            return true;
        }

        /// <summary>
        /// 获取线准确的中心定出落点
        /// </summary>
        /// <returns></returns>
        public Avalonia.Point GetCenterPoint()
        {
            Avalonia.Point p1, p2;
            // The segment endpoints from GetRatioLengthPoint are discarded; only the point at half
            // the length is returned.
            return GetRatioLengthPoint(0.5f, out p1, out p2);
        }

        /// <summary>
        /// 获取在指定比例长度下的落点值
        /// </summary>
        /// <param name="ratioValue"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        protected Avalonia.Point GetRatioLengthPoint(float ratioValue, out Avalonia.Point p1, out Avalonia.Point p2)
        {
            // Works with integer lengths: each segment is rounded by Convert.ToInt32, which rounds
            // halves to even, and so is the target. It finds the segment where the running length
            // first passes the target and asks GetDistancePoint for the point at the remainder.
            // Example: (0,0),(100,0),(100,50) gives total 150; ratio 0.5 gives target 75, which
            // falls in segment 0, so the result is (75,0) with p1 (0,0) and p2 (100,0).
            Avalonia.Point[] pts = GetScenePos();
            if (pts.Length == 0)
            {
                p1 = ExtendClass.EmptyPoint;
                p2 = ExtendClass.EmptyPoint;
                return ExtendClass.EmptyPoint;
            }
            int totalLength = 0, begin;
            int i;
            for (i = 0; i < pts.Length - 1; i++)
            {
                totalLength += Convert.ToInt32(GeoToolkit.GetDistance(pts[i], pts[i + 1]));
            }
            int index = 0;
            int lengthLastPoint = 0;
            begin = Convert.ToInt32(totalLength * ratioValue);
            totalLength = 0;
            for (i = 0; i < pts.Length - 1; i++)
            {
                int dis = Convert.ToInt32(GeoToolkit.GetDistance(pts[i], pts[i + 1]));
                if (totalLength + dis > begin)
                {
                    lengthLastPoint = begin - totalLength;
                    index = i;
                    break;
                }
                totalLength += dis;
            }
            Avalonia.Point ratioPoit = GetDistancePoint(index, lengthLastPoint);
            p1 = pts[index];
            if (pts.Length > index + 1)
                p2 = pts[index + 1];
            else
                p2 = ExtendClass.EmptyPoint;
            return ratioPoit;
        }

        /// <summary>
        /// 当形状移动后引导线修正
        /// </summary>
        /// <param name="ep"></param>
        public void ReviseLine(IEndPoint ep)
        {
            // Runs a moving inference for the attached shape at its current position with only
            // this endpoint's line in the list, so the line is rerouted as if the shape had just
            // moved. Endpoints not attached to a shape are ignored.
            var shape = ep.AttachElem as IShape;
            if (shape != null)
            {
                var inferDll = new Infer.Moving.MovingInfer((Diagram)Diagram);
                var list = new List<ElementCoordsRec>();
                list.Add(new ElementCoordsRec(shape, ep.Line));
                inferDll.PointInfer(shape, shape.GetScenePos(), list, true);
            }
        }

        /// <summary>
        /// 当线的起点和终点都和图形相连时修正线
        /// </summary>
        public void ReviseLine()
        {
            IShape src, trg;
            // Applies only to rectangular lines whose two ends are both on shapes. It asks the
            // rectangular inferrer for a route from the source to the target's centre and needs at
            // least two route points.
            if (LineTypeOper is RectangularOper && (src = Start.AttachElem as IShape) is not null && (trg = End.AttachElem as IShape) is not null)
            {
                var pts = new List<Avalonia.Point>();
                RectangularOper oper = LineTypeOper as RectangularOper;
                var crossPts = oper.Infer.GetTrgElementTempCrossPoint(src, trg, trg.GetCenterPoint(), false);
                //修正线的起始点位置
                if (crossPts != null && crossPts.Length > 0)
                {
                    pts.AddRange(crossPts);
                }
                if (pts.Count > 1)
                {
                    // The first and last route points are corrected by their elements and stored
                    // as border number and distance on each shape. Only the inner points become
                    // bend points. Example: a four-point route leaves two bends.
                    var tmpPts = pts.ToArray();
                    var p = tmpPts[0];
                    var sEp = GetSourceElement();
                    if (sEp != null)
                        p = sEp.GetPointCorrection(this, Start, tmpPts[0]);
                    var ep = tmpPts[tmpPts.Length - 1];
                    var eEp = GetTargetElement();
                    if (eEp != null)
                        ep = eEp.GetPointCorrection(this, End, tmpPts[tmpPts.Length - 1]);
                    tmpPts[0] = p;
                    tmpPts[tmpPts.Length - 1] = ep;
                    pts.RemoveAt(0);
                    pts.RemoveAt(pts.Count - 1);
                    Diagram.UpdateBorderPoints(this, pts.ToArray());

                    var idx = src.GetBorderNo(p);
                    var distance = src.GetPointDistance(idx, p);
                    Diagram.UpdateValue(this, Start, new string[] { "BorderNo", "Distance" }, new object[] { idx, distance });
                    idx = trg.GetBorderNo(ep);
                    distance = trg.GetPointDistance(idx, ep);
                    Diagram.UpdateValue(this, End, new string[] { "BorderNo", "Distance" }, new object[] { idx, distance });
                }
            }
        }

        /// <summary>
        /// 修正线的折角点位置
        /// </summary>
        /// <param name="ep"></param>
        public void RevisePoint(IEndPoint ep)
        {
            // Ends that already share an X or a Y are left as they are, without even clearing the
            // cached point. Otherwise the endpoint's stored point is cleared, and only rectangular
            // lines go on to have their bends adjusted.
            var cp = ep.GetCrossPoint();
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp == null) return;
            var ocp = otherEp.GetCrossPoint();
            if (cp.X == ocp.X || cp.Y == ocp.Y)
                return;
            ep.SetPoint(ExtendClass.EmptyPoint);
            if (LineType != LineType.Rectangular)
                return;
            //修正连线，当起点或终点锚到图形边上时
            var pts = GetKeyPoints();
            if (pts.Length == 0)
            {
                // With no bends, InsertTwoPoint may supply a pair of identical midpoints; if the
                // border pair gives none, nothing more is done.
                pts = InsertTwoPoint(ep);
            }
            if (pts.Length == 0) return;
            bool needSetForkMaker = false;
            var tmpPt = ep.GetCrossPoint();
            // The bend next to this end is aligned to it: the first bend for an input end, the
            // last bend otherwise. Example: start (0,0) on border 2 and end (100,200) on border 0
            // get inserted points (100,100); revising the first gives (0,100), so the path runs
            // vertical, horizontal, vertical.
            if (ep.IsInput)
            {
                pts[0] = GetRevisePoint(ep.BorderNo, tmpPt, pts[0]);//修正下一个点的位置
                var p = ep.AttachElem as IShape;
                if (p != null)
                    needSetForkMaker = IsCrosssPoint(p, tmpPt, pts[0]);
            }
            else
            {
                pts[pts.Length - 1] = GetRevisePoint(ep.BorderNo, tmpPt, pts[pts.Length - 1]);
                var p = ep.AttachElem as IShape;
                if (p != null)
                    needSetForkMaker = IsCrosssPoint(p, pts[pts.Length - 1], tmpPt);
            }
            // When the first leg crosses the shape's outline more than once, it runs through the
            // shape, so the endpoint is moved to the opposite border by (n+2)%4; for example,
            // border 1 becomes 3. Ends attached to a Port are left unchanged.
            if (needSetForkMaker && !((ep.AttachElem as Port) is not null))//分支标志
            {
                Diagram.UpdateValue(this, ep, "BorderNo", (ep.BorderNo + 2) % 4);
            }
            // Bends are written only when they differ from the stored ones. A result of two
            // coincident points is not stored, which leaves a freshly inserted but unrevised pair
            // out.
            if (!GeoToolkit.IsEqual(pts, GetKeyPoints()))
            {
                if (pts.Length == 2 && pts[0] == pts[1])
                {

                }
                else
                    Diagram.UpdateBorderPoints(this, pts);
            }
        }

        /// <summary>
        /// Produces one midpoint, duplicated, only when both ends sit on top/bottom borders (0 or
        /// 2) or both on left/right borders (1 or 3); mixed borders yield an empty array.
        /// Top/bottom ends split at half the Y distance and take the other end's X; left/right ends
        /// split at half the X distance and take the other end's Y.
        /// </summary>
        private Avalonia.Point[] InsertTwoPoint(IEndPoint ep)
        {
            var cp = ep.GetCrossPoint();
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp == null) return Array.Empty<Avalonia.Point>();
            var ocp = otherEp.GetCrossPoint();
            Avalonia.Point p1 = ExtendClass.EmptyPoint, p2 = ExtendClass.EmptyPoint;
            if ((ep.BorderNo == 0 || ep.BorderNo == 2) && (otherEp.BorderNo == 0 || otherEp.BorderNo == 2))
            {
                var ptY = (cp.Y + ocp.Y) / 2;
                p1 = new Avalonia.Point(ocp.X, ptY);
                p2 = p1;
            }
            else if ((ep.BorderNo == 1 || ep.BorderNo == 3) && (otherEp.BorderNo == 1 || otherEp.BorderNo == 3))
            {
                var ptX = (cp.X + ocp.X) / 2;
                p1 = new Avalonia.Point(ptX, ocp.Y);
                p2 = p1;
            }
            if (p1 != ExtendClass.EmptyPoint)
            {
                return new[] { p1, p2 };
            }
            else
            {
                return Array.Empty<Avalonia.Point>();
            }
        }

        //-------------------------------------------------------------------------
        // 参数说明：
        //            edgeIndex：起止点的边界值
        //            standardPt：起止点
        //            revisePt：将被修正的点
        // 功能说明：修正起始点一侧的第一个点位置
        //-------------------------------------------------------------------------
        private Avalonia.Point GetRevisePoint(int edgeIndex, Avalonia.Point standardPt, Avalonia.Point revisePt)
        {
            // Makes the leg leaving the border perpendicular to it: top and bottom borders copy
            // the standard point's X, left and right borders copy its Y. Any other border number
            // returns the point unchanged.
            switch (edgeIndex)
            {
                case 0://上
                case 2://下
                    revisePt = new Avalonia.Point(standardPt.X, revisePt.Y);
                    break;
                case 1://右
                case 3://左
                    revisePt = new Avalonia.Point(revisePt.X, standardPt.Y);
                    break;
            }
            return revisePt;
        }

        /// <summary>
        /// 点是否和图形相交
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private bool IsCrosssPoint(IShape shape, Avalonia.Point p1, Avalonia.Point p2)
        {
            // Closes the shape's outline by repeating its first vertex, then counts the outline
            // edges the segment intersects. One hit is the border it starts from, so more than one
            // means it goes through the shape. A shape with no points counts as no crossing.
            if (shape == null) return false;
            var ps = shape.GetScenePos();
            if (ps.Length != 0)
            {
                var list = new List<Avalonia.Point>(ps.Length + 1);
                list.AddRange(ps);
                list.Add(ps[0]);
                int count = 0;
                for (int i = 0; i < list.Count - 1; i++)
                {
                    Avalonia.Point q1 = list[i], q2 = list[i + 1];
                    Avalonia.Point crossPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(p1, p2, q1, q2);
                    if (crossPt != ExtendClass.EmptyPoint)
                    {
                        count++;
                    }
                }
                return count > 1;
            }
            return false;
        }
        /// <summary>
        /// 标准化线的起点和终点的属性值
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="edgePoint"></param>
        public void ProcessEndPoint(IEndPoint ep, Avalonia.Point edgePoint)
        {
            // A free endpoint stores the point itself. An attached one is stored as a border
            // number plus a distance along that border, and no update is issued when both values
            // already match.
            if (ep.AttachElem == null)
            {
                Diagram.UpdateValue(this, ep, "Point", edgePoint);
                return;
            }
            var borderNo = ep.AttachElem.GetBorderNo(edgePoint);
            var distance = ep.AttachElem.GetPointDistance(borderNo, edgePoint);
            if (ep.BorderNo != borderNo || ep.Distance != distance)
                Diagram.UpdateValue(this, ep, new string[] { "BorderNo", "Distance" }, new object[] { borderNo, distance });
        }

        /// <summary>
        /// 将线的端点设置为使用固定的连接点,刚刚使用了此线与一个图形实例进行连接
        /// </summary>
        /// <param name="ep"></param>
        /// <remarks></remarks>
        public void SetUseFixedConnectionPoint(IEndPoint ep)
        {
            // Moves the endpoint to the middle of its border. Borders 0 and 2 use half the X span
            // of the shape's first edge, and the others use half the Y span of its second edge;
            // for example, a span of 120 gives distance 60. RevisePoint then realigns the adjacent
            // bend.
            var shape = ep.AttachElem as IShape;
            if (shape == null) return;
            var pts = shape.GetScenePos();
            if (ep.BorderNo == 0 || ep.BorderNo == 2)
            {
                int distance = Convert.ToInt32((pts[1].X - pts[0].X) / 2);
                if (ep.Distance != distance)
                    Diagram.UpdateValue(this, ep, "Distance", distance);
            }
            else
            {
                int distance = Convert.ToInt32((pts[2].Y - pts[1].Y) / 2);
                if (ep.Distance != distance)
                    Diagram.UpdateValue(this, ep, "Distance", distance);
            }
            RevisePoint(ep);
        }

        /// <summary>
        /// 当端点的位置发生了变化
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="borderNo"></param>
        /// <param name="distance"></param>
        /// <param name="isSrc"></param>
        /// <remarks></remarks>
        public void ChangedEndPoint(IElement ele, int borderNo, double distance, bool isSrc)
        {
            // Each of attachment, border and distance is updated separately, and only when it
            // differs. The distance is rounded to an int first, so 12.5 rounds to 12 and matches a
            // stored 12.
            IEndPoint ep = isSrc ? Start : End;
            if (ep.AttachElem != ele)
                Diagram.UpdateValue(this, ep, "AttachID", ele.ID);
            if (ep.BorderNo != borderNo)
                Diagram.UpdateValue(this, ep, "BorderNo", borderNo);
            var tmpDistance = Convert.ToInt32(distance);
            if (ep.Distance != tmpDistance)
                Diagram.UpdateValue(this, ep, "Distance", tmpDistance);
        }


        #region HitTest
        /// <summary>
        /// Checks in priority order: control points first when the line is selected and its points
        /// can move, then the whole line when several elements are selected, then segments.
        /// </summary>
        public override HitTest OnHitTest(IDiagram dgm, Avalonia.Point scenePt, MouseState state)
        {
            var scenePts = GetScenePos();
            HitTest hit = null;
            //判断是否点击相应操作点
            if (Selected && AllowPointMove)
            {
                hit = OnHitTestPoint(dgm, scenePt, state, scenePts);
                if (hit != null) return hit;
                if (dgm.Selections.Length > 1)
                {
                    var ss = dgm.Selections;
                    if (ss.Length == 2)
                    {
                        // Exactly two selections where the second is a text meta attached to the
                        // first are treated like a single selection, so the whole-line hit is
                        // skipped.
                        var o = ss[1] as ITextMeta;
                        if (o != null && o.AttachID == ss[0].ID)
                        {
                        }
                        else
                        {
                            hit = OnHitTestElement(scenePt, scenePts);
                        }
                    }
                    else
                    {
                        hit = OnHitTestElement(scenePt, scenePts);
                    }
                    if (hit != null) return hit;
                }
            }

            //判断是否点击相应的线段
            hit = OnHitTestSegment(dgm, scenePt, state, scenePts);
            // For Bezier lines, the segment result is replaced by a test against the sampled
            // curve, because the straight control segments do not follow what is drawn.
            if (LineType == LineType.Bezier)
            {
                Avalonia.Point[] ps = GetAspectPoint(GetScenePos());
                hit = OnHitTestBezier(scenePt, ps);
            }
            return hit;
        }
        /// <summary>
        /// 判断鼠标是否击中了线的操作点
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <param name="scenePts"></param>
        /// <returns></returns>
        public HitTest OnHitTestPoint(IDiagram dgm, Avalonia.Point scenePt, MouseState state, Avalonia.Point[] scenePts)
        {
            if (scenePts != null)
            {
                for (int i = 0; i < scenePts.Length; ++i)
                {
                    // Points are tested in array order, so the start wins over bends and the end
                    // when their hit boxes overlap. The MovedPoint index is the position in the
                    // scene array, where 0 is the start.
                    if (scenePts[i].GetRect().Contains(scenePt))
                    {
                        return new HitTest(scenePt, this, HitTestCode.Point, new MovedPoint(i, scenePts[i]), Common.Cursors.Cross, Common.Cursors.Cross);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 判断鼠标是否击中线段
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <param name="scenePs"></param>
        /// <returns></returns>
        public HitTest OnHitTestSegment(IDiagram dgm, Avalonia.Point scenePt, MouseState state, Avalonia.Point[] scenePs)
        {
            if (scenePs != null)
            {
                // A segment hit records both of its points with their array indices, so a drag can
                // move that segment's two ends.
                for (int i = 0; i < scenePs.Length - 1; i++)
                {
                    if (scenePt.PtInLine(scenePs[i], scenePs[i + 1]))
                    {
                        var p = new MovedPoint(i, scenePs[i]);
                        var q = new MovedPoint(i + 1, scenePs[i + 1]);
                        var line = new MovedLine(p, q);
                        return new HitTest(scenePt, this, HitTestCode.Segment, line, Common.Cursors.Default, Common.Cursors.Default);
                    }
                }
            }
            return null;
        }

        public HitTest OnHitTestElement(Avalonia.Point scenePt, Avalonia.Point[] scenePs)
        {
            if (scenePs != null && scenePt.PtInLine(scenePs)) //此方法排除了拐角为45度以上的直角
            {
                return new HitTest(scenePt, this, HitTestCode.Element, null, Common.Cursors.Default, Common.Cursors.Default);
            }
            return null;
        }

        public HitTest OnHitTestBezier(Avalonia.Point scenePt, Avalonia.Point[] scenePs)
        {
            if (scenePs != null)
            {
                for (int i = 0; i < scenePs.Length - 1; i++)
                {
                    // Uses a tolerance of 4 around each sampled piece. The hit carries the line
                    // itself rather than a MovedLine, so a Bezier is not dragged segment by
                    // segment.
                    if (scenePt.PtInLine(scenePs[i], scenePs[i + 1], 4))
                    {
                        return new HitTest(scenePt, this, HitTestCode.Segment, this, Common.Cursors.Default, Common.Cursors.Default);
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Returns the point unchanged in the base class; subclasses override this to snap the
        /// mouse while the temporary line is drawn.
        /// </summary>
        public virtual Avalonia.Point ReviseMousePointWhenTempDraw(Avalonia.Point scenePt)
        {
            return scenePt;
        }

        public void EndPointAttachChanged(IEndPoint ep, IElement oldAttach, IElement newAttach)
        {
            // Forwards only when the line belongs to a diagram, passing the endpoint and its
            // previous attachment.
            if (Diagram != null)
                Diagram.OnLineEndPointChanged(ep, oldAttach);
        }

        /// <summary>
        /// 获取点所在位置的百分比值　【全图比例】
        /// </summary>
        /// <param name="point">场景中的点值</param>
        /// <returns></returns>
        public float GetPercent(Avalonia.Point point)
        {
            // Adds whole segment lengths until a segment contains the point (tolerance 0.2), then
            // adds the distance from that segment's start and divides by the total. Example:
            // (0,0),(100,0),(100,100) with point (100,50) gives 150/200 = 0.75. A point on no
            // segment gives 1.
            var pts = GetScenePos();
            if (pts.Length < 2) return 0;
            double length = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                if (GeoToolkit.PtInLine(point, pts[i], pts[i + 1], 0.2f))
                {
                    length += GeoToolkit.GetDistance(pts[i], point);
                    break;
                }
                length += GeoToolkit.GetDistance(pts[i], pts[i + 1]);
            }
            var total = GetTotalLength();
            return Convert.ToSingle(1D * length / total);
        }
        /// <summary>  
        /// 获取线在当前场景下的总长度
        /// </summary>
        /// <returns></returns>
        public double GetTotalLength()
        {
            // Sum of straight segment lengths between scene points, so Bezier curvature is not
            // included; fewer than two points give 0.
            var pts = GetScenePos();
            if (pts.Length < 2) return 0.0;
            double total = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                total += GeoToolkit.GetDistance(pts[i], pts[i + 1]);
            }
            return total;
        }
        /// <summary>
        /// 根据比例计算所在线段中的点值
        /// </summary>
        /// <param name="percent">比例</param>
        /// <returns></returns>
        public Avalonia.Point GetPercentPoint(int idx, float percent)
        {
            var pts = GetScenePos();
            if (pts.Length < 2) return ExtendClass.EmptyPoint;
            var total = GetTotalLength();
            double sumer = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                double v = GeoToolkit.GetDistance(pts[i], pts[i + 1]);
                // Searches only the segments before idx; reaching segment idx ends the search with
                // an empty point.
                if (i == idx)
                {
                    break;
                }
                if (1 * (sumer + v) / total >= percent)
                {
                    //i联系pts[i]=>pts[i+1]的一段
                    //percent=sumer/(sumer+pre)
                    //sumer+v/total=percent
                    //sumer=percent*total-v
                    double pre = Convert.ToInt32(total * percent) - sumer;
                    // The remaining distance into the segment is the rounded total·percent minus
                    // the lengths already passed. The doubled value is given as the ellipse size
                    // centred on the segment start, as in GetDistancePoint, and only a single
                    // intersection counts as a result.
                    var ps = GeoToolkit.IntersectEllipseLine(pts[i], 2 * pre, 2 * pre, pts[i], pts[i + 1], true);
                    if (ps.Count() == 1)
                        return ps.ElementAt(0);
                    return ExtendClass.EmptyPoint;
                }
                sumer += v;
            }
            return ExtendClass.EmptyPoint;
        }
        /// <summary>
        /// 根据比例计算所在线段中的点值
        /// </summary>
        /// <param name="percent">比例</param>
        /// <returns></returns>
        public Avalonia.Point GetPercentPoint(float percent)
        {
            // Percent is clamped to the ends: 0 or less returns the start, 1 or more returns the
            // end. Example: (0,0),(100,0),(100,100) with 0.75 has total 200; segment 0 reaches
            // 0.5, so 50 units into segment 1 gives (100,50).
            var pts = GetScenePos();
            if (pts.Length < 2) return ExtendClass.EmptyPoint;
            if (percent <= 0)
                return pts[0];
            if (percent >= 1)
                return pts[pts.Length - 1];
            var total = GetTotalLength();
            double sumer = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                var v = GeoToolkit.GetDistance(pts[i], pts[i + 1]);
                if (1 * (sumer + v) / total >= percent)
                {
                    //i联系pts[i]=>pts[i+1]的一段
                    //percent=sumer/(sumer+pre)
                    //sumer+v/total=percent
                    //sumer=percent*total-v
                    double pre = Convert.ToInt32(total * percent) - sumer;
                    var ps = GeoToolkit.IntersectEllipseLine(pts[i], 2 * pre, 2 * pre, pts[i], pts[i + 1], true);
                    if (ps.Count() == 1)
                        return ps.ElementAt(0);
                    return ExtendClass.EmptyPoint;
                }
                sumer += v;
            }
            return ExtendClass.EmptyPoint;
        }
        /// <summary>
        /// 获取所在百分比值在线段中的点序列
        /// </summary>
        /// <param name="percent"></param>
        /// <returns></returns>
        public Avalonia.Point[] GetBetweenPoint(float percent)
        {
            // Returns the two points of the first segment whose cumulative share reaches percent,
            // or an empty array when none does, such as when percent is above 1.
            var ps = GetScenePos();
            if (ps.Length < 2) return Array.Empty<Avalonia.Point>();
            var total = GetTotalLength();
            double sumer = 0;
            for (int i = 0; i < ps.Length - 1; i++)
            {
                var v = GeoToolkit.GetDistance(ps[i], ps[i + 1]);
                if (1 * (sumer + v) / total >= percent)
                {
                    return new Avalonia.Point[] { ps[i], ps[i + 1] };
                }
                sumer += GeoToolkit.GetDistance(ps[i], ps[i + 1]);
            }
            return Array.Empty<Avalonia.Point>();
        }

        /// <summary>
        /// 获得到point最近的边界的序号(仅确定边缘序号，值不进行更改)
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public int GetNearestEdgeIndex(Avalonia.Point point)
        {
            // With at most two points there is one segment, so the index is 0. Otherwise each
            // segment is measured with PointToLineDistance and the smallest wins.
            var pts = GetScenePos();
            if (pts.Length <= 2)
            {
                return 0;
            }
            else
            {
                var list = new List<NeareastEdgeInfo>();
                for (int i = 0; i < pts.Length - 1; i++)
                {
                    var distance = GeoToolkit.PointToLineDistance(point, pts[i], pts[i + 1]);
                    list.Add(new NeareastEdgeInfo(i, pts[i], pts[i + 1], distance, ExtendClass.EmptyPoint));
                }
                var temp = GetNeareastDistanceInfo(list);
                return temp.EdgeIndex;
            }
        }
        /// <summary>
        /// 返回与Point点距离最近的边的索引号并返回距离最近线段相交的顶垂线垂点值
        /// </summary>
        /// <param name="point"></param>
        /// <param name="verCrsPt">返回与指定点的距离最近的线段相交的垂直交叉点</param>
        /// <returns></returns>
        public int GetNearestEdgeIndex(Avalonia.Point point, out Avalonia.Point verCrsPt)
        {
            // Only segments whose perpendicular foot lies on the segment (tolerance 0.2) are
            // candidates. When none qualifies, the result is −1 with an empty cross point.
            int idx = 0;
            var pts = GetScenePos();
            if (pts.Length <= 2)
            {
                idx = 0;
                verCrsPt = GeoToolkit.GetVerticalCrossPoint(point, pts[0], pts[1]);
            }
            else
            {
                var list = new List<NeareastEdgeInfo>();
                for (int i = 0; i < pts.Length - 1; i++)
                {
                    var p = GeoToolkit.GetVerticalCrossPoint(point, pts[i], pts[i + 1]);
                    if (GeoToolkit.PtInLine(p, pts[i], pts[i + 1], 0.2f))
                    {
                        var distance = GeoToolkit.PointToLineDistance(point, pts[i], pts[i + 1]);
                        list.Add(new NeareastEdgeInfo(i, pts[i], pts[i + 1], distance, p));
                    }
                }
                if (list.Count == 0)
                {
                    idx = -1;
                    verCrsPt = ExtendClass.EmptyPoint;
                }
                else
                {
                    var temp = GetNeareastDistanceInfo(list);
                    idx = temp.EdgeIndex;
                    verCrsPt = temp.VerCrsPt;
                }
            }
            return idx;
        }

        /// <summary>
        /// 获取最近的距离
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private NeareastEdgeInfo GetNeareastDistanceInfo(List<NeareastEdgeInfo> list)
        {
            // Takes a non-empty list. On equal distances the earlier segment is kept, because only
            // a strictly smaller distance replaces it.
            var distanceInfo = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].Distance < distanceInfo.Distance)
                    distanceInfo = list[i];
            }
            return distanceInfo;
        }

        /// <summary>
        /// 获取没有固定文本时文本对象的放置位置
        /// </summary>
        /// <param name="txtMeta"></param>
        /// <returns></returns>
        public virtual Avalonia.Point GetStandardPointWhenNoFixedText(ITextMeta txtMeta)
        {
            // No default placement in the base class; subclasses supply a point for text when no
            // fixed text is shown.
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 实时修改线的点值
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="mouseClickScenePt"></param>
        public void AddTempClickPoint(IDiagram dgm, Avalonia.Point mouseClickScenePt)
        {
            // The operator maps the click to the point to add. It is appended by copying Points
            // into an array one longer, directly and not through Diagram, because this runs while
            // the line is still being created. Example: two bends become three.
            Avalonia.Point p = LineTypeOper.AddTempClickPoint(dgm, mouseClickScenePt);
            var old = Points;
            Points = new Avalonia.Point[old.Length + 1];
            old.CopyTo(Points, 0);
            Points[Points.Length - 1] = p;
        }

        public virtual void TempCreateComplete()
        {
            LineTypeOper.TempCreateComplete();
        }

        public Avalonia.Point[] GetKeyPoints()
        {
            // ToArray returns a new array, so callers such as RevisePoint can change the result
            // without touching the stored bends.
            return Points.ToArray();
        }

        /// <summary>
        /// 获取场景中的位置(不处理序列点)
        /// </summary>
        /// <returns>场景中的位置</returns>
        public override Avalonia.Point[] GetScenePos(bool isRealValue = false)
        {
            // Returns the start cross point, the bends, then the end cross point; isRealValue is
            // passed as both arguments of GetCrossPoint.
            int endCount = End.IsEmpty ? 1 : 2;
            var pts = new Avalonia.Point[endCount + Points.Length];
            pts[0] = Start.GetCrossPoint(isRealValue, isRealValue);
            for (int i = 0; i < Points.Length; i++)
            {
                pts[1 + i] = Points[i];
            }
            pts[pts.Length - 1] = End.GetCrossPoint(isRealValue, isRealValue);
            return pts;
        }

        /// <summary>
        /// 获取指定边界符上的中心点
        /// </summary>
        /// <param name="ep">端点</param>
        /// <returns></returns>
        public override Avalonia.Point GetCenterPoint(IEndPoint ep)
        {
            // Another line can attach to this one; that endpoint's BorderNo is a segment index and
            // its Distance an offset along it. With no endpoint, the length midpoint is used.
            if (ep != null)
                return GetDistancePoint(ep.BorderNo, ep.Distance);
            return GetCenterPoint();
        }

        /// <summary>
        /// 获取指定点的边界序号
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetBorderNo(Avalonia.Point point)
        {
            // For a line, the border number is the index of the nearest segment reported by
            // GeoToolkit; it is −1 when there are no points.
            var pts = GetScenePos();
            if (pts == null || pts.Length == 0) return -1;
            int borderNo = -1;
            double d = -1;
            GeoToolkit.PointToLineDistance(point, pts, out borderNo, out d);
            return borderNo;
        }

        /// <summary>
        /// 获取指定点的边界序号
        /// </summary>
        /// <param name="otherShape"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetBorderNo(IElement otherShape, Avalonia.Point point)
        {
            return GetBorderNo(point);
        }

        /// <summary>
        /// 获取指定index和distance下的落点
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public override Avalonia.Point GetDistancePoint(int borderNo, double distance)
        {
            // The segment index is clamped to the valid range, and the distance is capped at the
            // segment length minus 1, so the point stays just before the next vertex. Example:
            // (0,0)→(0,50) with distance 80 gives min(49,80) = 49 and returns (0,49).
            var ps = GetScenePos();
            if (borderNo > ps.Length - 2) borderNo = ps.Length - 2;
            if (borderNo < 0) borderNo = 0;
            if (ps.Length < 2) return ExtendClass.EmptyPoint;
            var pt = ps[borderNo];
            var otherPt = ps[borderNo + 1];
            var length = GeoToolkit.GetDistance(pt, otherPt) - 1;
            length = Math.Min(length, distance);
            // Segments within 1 unit of vertical or horizontal are stepped directly along the
            // axis. Diagonal ones use an ellipse intersection with the doubled length, and
            // anything other than exactly one hit gives an empty point.
            if (GeoToolkit.ValueIsEqual(pt.X, otherPt.X, 1))
            {
                if (otherPt.Y > pt.Y)
                    return new Avalonia.Point(pt.X, pt.Y + length);
                else
                    return new Avalonia.Point(pt.X, pt.Y - length);

            }
            else if (GeoToolkit.ValueIsEqual(pt.Y, otherPt.Y, 1))
            {
                if (otherPt.X > pt.X)
                    return new Avalonia.Point(pt.X + length, pt.Y);
                else
                    return new Avalonia.Point(pt.X - length, pt.Y);
            }
            else
            {
                length = length * 2;
                var p = GeoToolkit.IntersectEllipseLine(pt, length, length, pt, otherPt, true);
                if (p.Count() == 1)
                {
                    return p.ElementAt(0);
                }
                return ExtendClass.EmptyPoint;
            }
        }

        /// <summary>
        /// 获取point到边的最短距离
        /// </summary>
        /// <param name="borderNo">边界序号</param>
        /// <param name="Point">点</param>
        /// <returns></returns>
        public override int GetPointDistance(int borderNo, Avalonia.Point Point)
        {
            // Distance from the segment start to the point, capped at the segment length minus one
            // and rounded, which matches the cap in GetDistancePoint. Example: segment
            // (0,0)→(100,0) and point (30,4) give √916 ≈ 30.27, which becomes 30.
            var pts = GetScenePos();
            if (borderNo > pts.Length - 2) borderNo = pts.Length - 2;
            if (borderNo < 0) borderNo = 0;
            var pt = pts[borderNo];
            var v = Point.X - pt.X;
            var v1 = Point.Y - pt.Y;
            int distance1 = Convert.ToInt32(Math.Sqrt(v * v + v1 * v1));
            var pathPt = pts[borderNo + 1];
            v = pathPt.X - pt.X;
            v1 = pathPt.Y - pt.Y;
            int distance2 = Convert.ToInt32(Math.Sqrt(v * v + v1 * v1)) - 1;
            return Math.Min(distance1, distance2);
        }

        /// <summary>
        /// 清除点的位置
        /// </summary>
        public override void ClearEndPointPosition()
        {
            // Only attached endpoints lose their cached point; a free endpoint keeps it, because
            // ProcessEndPoint stores a free end's position as that point.
            base.ClearEndPointPosition();
            if (Start.AttachElem != null)
                Start.SetPoint(ExtendClass.EmptyPoint);
            if (End.AttachElem != null)
                End.SetPoint(ExtendClass.EmptyPoint);
        }

        public virtual Avalonia.Size GetCenterTextSize()
        {
            return ExtendClass.EmptySize;
        }

        public ILine[] GetGenLines()
        {
            // Matches every line in the diagram with the same non-empty GenSetID and the same
            // GenGroupID, including this line when it has one.
            return Diagram.GetAllElement<ILine>().Where(s => !string.IsNullOrEmpty(s.GenSetID) && s.GenSetID == GenSetID && s.GenGroupID == GenGroupID).ToArray();
        }

        internal Avalonia.Rect GetEndPointFixTextRectangle(IEndPoint ep, string text)
        {
            var elem = ep.AttachElem as IShape;
            if (elem == null) return ExtendClass.EmptyRect;
            Avalonia.Size textSize = ExtendClass.EmptySize;
            // The cast requires the line to implement ITextOper; without a TextMeta the size stays
            // empty.
            var meta = ((ITextOper)this).TextMeta;
            if (meta != null)
                textSize = Diagram.MeasureString(text, meta.FontPattern.FontName, meta.FontPattern.FontSize);
            int borderNo = ep.BorderNo;
            Avalonia.Point point = ep.GetCrossPoint();
            // Rectangular lines trust the stored border; other types recompute it from the current
            // cross point, because their stored border can differ from where the line meets the
            // shape.
            if (LineType != LineType.Rectangular)
                borderNo = elem.GetBorderNo(point);
            Avalonia.Rect rect = ExtendClass.EmptyRect;
            // Places the text just outside the border: centred above for 0, right of the point for
            // 1, centred below for 2, left for 3. Example: point (50,0) with 40×12 text on border
            // 0 gives Rect(30,−12,40,12). Any other border number leaves an empty rectangle.
            switch (borderNo)
            {
                case 0:
                    rect = new Avalonia.Rect(point.X - textSize.Width / 2, point.Y - textSize.Height, textSize.Width, textSize.Height);
                    break;
                case 1:
                    rect = new Avalonia.Rect(point.X + 1, point.Y - textSize.Height / 2, textSize.Width, textSize.Height);
                    break;
                case 2:
                    rect = new Avalonia.Rect(point.X - textSize.Width / 2, point.Y + 1, textSize.Width, textSize.Height);
                    break;
                case 3:
                    rect = new Avalonia.Rect(point.X - textSize.Width, point.Y - textSize.Height / 2, textSize.Width, textSize.Height);
                    break;
            }
            return rect;
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Types 8 and 9 reattach the start and end respectively, and only with a diagram. 34,
            // 36 and 37 handle the fork mark and the two fixed texts, and every other type goes to
            // the base class.
            if (content.UpdateType == 8 || content.UpdateType == 9)
            {
                if (dgm != null)
                    UpdateEndPointWhenHaveCanvas(dgm, content);
            }
            else if (content.UpdateType == 34)//中间分支
            {
                UpdateForkMark(dgm, content);
            }
            else if (content.UpdateType == 36)//开始是否显示固定文字
            {
                UpdateFixText(dgm, content, true);
            }
            else if (content.UpdateType == 37)//结束是否显示固定文字
            {
                UpdateFixText(dgm, content, false);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }

        private void UpdateEndPointWhenHaveCanvas(IDiagram dgm, BusinessUpdateContent content)
        {
            // Acts only on content with exactly one item, whose Text is the ID of the element to
            // attach to.
            if (content.Items.Count != 1) return;
            var id = content.Items[0].Text;
            if (id != null)
                UpdateEndPointWhenHaveCanvas(dgm, id, content.UpdateType == 8);
        }

        private void UpdateEndPointWhenHaveCanvas(IDiagram dgm, string id, bool isSrc)
        {
            // After the attachment changes, all bends and both cached end points are cleared and
            // the text metas are repositioned, so the line is rebuilt from its ends. A rectangular
            // line is then rerouted from the other endpoint.
            var ep = isSrc ? Start : End;
            if (ep == null) return;
            dgm.UpdateValue(this, ep, "AttachID", id);
            ClearPoints(false);
            Start.SetPoint(ExtendClass.EmptyPoint);
            End.SetPoint(ExtendClass.EmptyPoint);
            ((ITextOper)this).ResetAllTextMetasBorderPoints(dgm, true);
            if (LineType == LineType.Rectangular)
            {
                var o = ep.GetOtherEndPoint();
                if (o != null)
                    ReviseLine(o);
            }
        }

        /// <summary>
        /// 更新分支点标记
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateForkMark(IDiagram dgm, BusinessUpdateContent content)
        {
            bool setForkMark = false;
            if (content.Items.Count != 0)
            {
                // Only the text "1" turns the mark on; any other text, or no items, turns it off.
                setForkMark = content.Items[0].Text == "1";
            }
            if (dgm == null)
                UpdateForkMarkWhenNoHaveDgm(setForkMark);
            else
            {
                UpdateForkMarkWhenHaveDgm(dgm, setForkMark);
            }
        }

        private void UpdateForkMarkWhenHaveDgm(IDiagram dgm, bool setForkMark)
        {
        }

        private void UpdateForkMarkWhenNoHaveDgm(bool setForkMark)
        {
        }

        private void UpdateFixText(IDiagram dgm, BusinessUpdateContent content, bool isStart)
        {
            // Empty text is normalised to null, and nothing is changed without a diagram.
            string fixText = content.Items.Count == 0 ? null : string.IsNullOrEmpty(content.Items[0].Text) ? null : content.Items[0].Text;
            if (dgm != null)
            {
                if (isStart)
                {
                    dgm.UpdateValue(this, "StartFixText", fixText);
                }
                else
                {
                    dgm.UpdateValue(this, "EndFixText", fixText);
                }
            }
        }

        /// <summary>
        /// 切换线型
        /// </summary>
        /// <param name="lineType"></param>
        public void SetLineType(LineType lineType)
        {
            // Does nothing without a diagram or when the type is unchanged. The type update and
            // the conversion go into one command set, and the type is written first so the
            // conversion sees the new LineTypeOper.
            if (Diagram == null || LineType == lineType) return;
            Diagram.BeginCommandSet();
            Diagram.UpdateValue(this, "LineType", lineType);
            switch (lineType)
            {
                case LineType.Straight:
                    ConvertStraight();
                    break;
                case LineType.Polyline:
                    ConvertPolyline();
                    break;
                case LineType.Rectangular:
                    ConvertRectangular();
                    break;
                case LineType.Bezier:
                    ConvertBezier();
                    break;
            }
            Diagram.EndCommandSet();
        }

        private void ConvertStraight()
        {
            // Removes every bend and clears both cached end points. RevisePoint then clears them
            // again and returns before any bend work, because the line is no longer rectangular.
            var pts = GetScenePos();
            if (pts.Length != 0)
            {
                Diagram.UpdateBorderPoints(this, Array.Empty<Avalonia.Point>());
                Start.SetPoint(ExtendClass.EmptyPoint);
                End.SetPoint(ExtendClass.EmptyPoint);
                RevisePoint(Start);
                RevisePoint(End);
            }
        }

        private void ConvertPolyline()
        {
        }

        internal void ConvertRectangular()
        {
            var src = GetSourceElement();
            var trg = GetTargetElement();
            // Needs both ends attached and a RectangularOper as the operator; otherwise the line
            // is left unchanged.
            if (src != null && trg != null && LineTypeOper is RectangularOper rectOper)
            {
                ClearPoints(false);
                // The route runs from the start, through the bends, to the end. Only the inner
                // points are stored, so a five-point route gives three bends, and each end's
                // border data is taken from the first and last route points.
                var pts = rectOper.Infer.GetTrgElementTempCrossPoint(src, trg, End.GetCrossPoint(), false);
                if (pts.Length == 0) return;
                var list = new List<Avalonia.Point>(pts.Length - 2);
                for (int i = 1; i < pts.Length - 1; i++)
                {
                    list.Add(pts[i]);
                }
                Diagram.UpdateBorderPoints(this, list.ToArray());
                if (pts.Length >= 2)
                {
                    ResetEndPointParam(Start, pts[0], pts[1]);
                    int count = pts.Length;
                    ResetEndPointParam(End, pts[count - 1], pts[count - 2]);
                }
            }
        }

        private void ResetEndPointParam(IEndPoint ep, Avalonia.Point point, Avalonia.Point otherPt)
        {
            // The cached point is always cleared; for an attached end, border and distance are
            // recomputed from the given point in one update.
            ep.SetPoint(ExtendClass.EmptyPoint);
            if (ep.AttachElem != null)
            {
                var borderNo = ep.AttachElem.GetBorderNo(point);
                var distance = ep.AttachElem.GetPointDistance(borderNo, point);
                Diagram.UpdateValue(this, ep, new string[] { "BorderNo", "Distance" }, new object[] { borderNo, distance });
            }
        }

        private void ConvertBezier()
        {
        }

        /// <summary>
        /// Style entries (type, pattern, caps) are written for templates too. Points, endpoints,
        /// generation data, the fork mark, end coordinates and fixed texts are written only for
        /// instances, and caps of type Nono are omitted.
        /// </summary>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Add(new EntityDefinition("lineType", ((int)LineType).ToString()));
            if (IsRoundedCorner)
                entities.Add(new EntityDefinition("isRoundedCorner", IsRoundedCorner.ToString()));
            var linePatter = new EntityDefinition("linePattern", "linePattern");
            LinePattern.WriteValueTo(linePatter.Entities, isTemplate);
            entities.Add(linePatter);
            if (StartCap.CapType != LineCapType.Nono)
            {
                var startCap = new EntityDefinition("startCap", "startCap");
                StartCap.WriteValueTo(startCap.Entities, isTemplate);
                entities.Add(startCap);
            }
            if (EndCap.CapType != LineCapType.Nono)
            {
                var endCap = new EntityDefinition("endCap", "endCap");
                EndCap.WriteValueTo(endCap.Entities, isTemplate);
                entities.Add(endCap);
            }
            if (!isTemplate)
            {
                string pointStr = GetPointString();
                if (!string.IsNullOrEmpty(pointStr))
                    entities.Add(new EntityDefinition("points", pointStr));
                var sStartPoint = new EntityDefinition("sEndPoint", "sEndPoint");
                Start.WriteValueTo(sStartPoint.Entities, isTemplate);
                entities.Add(sStartPoint);
                var eEndPoint = new EntityDefinition("eEndPoint", "eEndPoint");
                End.WriteValueTo(eEndPoint.Entities, isTemplate);
                entities.Add(eEndPoint);
            }
            if (!isTemplate)
            {
                if (IsGenLine)
                    entities.Add(new EntityDefinition("isGenLine", IsGenLine.ToString()));
                if (!string.IsNullOrEmpty(GenGroupID))
                    entities.Add(new EntityDefinition("genGroupID", GenGroupID));
            }
            if (!isTemplate)
                entities.Add(new EntityDefinition("forkMark", m_forkMark.ToString()));
            if (!isTemplate)
            {
                var p = Start.GetCrossPoint();
                // Coordinates are written with invariant culture, so the decimal separator is
                // always a period whatever the machine locale.
                entities.Add(new EntityDefinition("start", p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));
                p = End.GetCrossPoint();
                entities.Add(new EntityDefinition("end", p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));
            }
            if (!isTemplate)
            {
                if (!string.IsNullOrEmpty(StartFixText))
                    entities.Add(new EntityDefinition("sfxt", StartFixText));
                if (!string.IsNullOrEmpty(EndFixText))
                    entities.Add(new EntityDefinition("efxt", EndFixText));
            }
            if (ShowArrowInText)
                entities.Add(new EntityDefinition("showArrow", ShowArrowInText.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            if (entities.FirstOrDefault(s => s.Name == "points") != null)
            {
                Points = Array.Empty<Avalonia.Point>();
            }
            if (!isTemplate)
            {
                Points = Array.Empty<Avalonia.Point>();
            }
            // Parses "x,y" pairs separated by ';' and skips any pair that does not split into two
            // parts. Coordinates are rounded to integers with round-half-to-even. Example:
            // "10.6,20;30,40.5" becomes (11,20) and (30,40). A non-numeric part throws
            // FormatException.
            CommonFun.ReadValueFrom(entities, "points", ed =>
            {
                string[] vals = ed.Value.Split(';');
                if (vals.Length > 0)
                {
                    var ps = new List<Avalonia.Point>();
                    foreach (var item in vals)
                    {
                        string[] tmp = item.Split(',');
                        if (tmp.Length == 2)
                        {
                            int x = Convert.ToInt32(Convert.ToDouble(tmp[0], CultureInfo.InvariantCulture));
                            int y = Convert.ToInt32(Convert.ToDouble(tmp[1], CultureInfo.InvariantCulture));
                            ps.Add(new Avalonia.Point(x, y));
                        }
                    }
                    Points = ps.ToArray();
                }
            }, !isTemplate);
            // Writes the field directly, so the IsGenLine guard and the operator reset in the
            // setter are bypassed; a value that fails to parse becomes (LineType)0.
            CommonFun.ReadValueFrom(entities, "lineType", ed =>
            {
                int.TryParse(ed.Value, out int type);
                m_lineStyle = (LineType)type;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "isRoundedCorner", ed =>
            {
                bool.TryParse(ed.Value, out bool val);
                IsRoundedCorner = val;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "linePattern", ed =>
            {
                LinePattern.ReadValueFrom(ed.Entities, isTemplate);
            }, !isTemplate);
            // Each endpoint is replaced by a new EndPoint owned by this line before its entries
            // are read.
            CommonFun.ReadValueFrom(entities, "sEndPoint", ed =>
            {
                Start = new EndPoint(this);
                Start.ReadValueFrom(ed.Entities, isTemplate);
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "eEndPoint", ed =>
            {
                End = new EndPoint(this);
                End.ReadValueFrom(ed.Entities, isTemplate);
            }, !isTemplate);
            // The end marks are style, which WriteValueTo also writes for a template, so a
            // template's marks are read as well (the ⊕ of the owner-to-owned line's symbol style).
            CommonFun.ReadValueFrom(entities, "startCap", ed =>
            {
                m_startCap = new LineCapPattern(this);
                m_startCap.ReadValueFrom(ed.Entities);
            });
            CommonFun.ReadValueFrom(entities, "endCap", ed =>
            {
                m_endCap = new LineCapPattern(this);
                m_endCap.ReadValueFrom(ed.Entities);
            });
            CommonFun.ReadValueFrom(entities, "exchange", ed => { bool.TryParse(ed.Value, out bool val); StartEndExChange = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "isGenLine", ed => { bool.TryParse(ed.Value, out bool val); IsGenLine = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "genGroupID", ed => GenGroupID = ed.Value, !isTemplate);
            CommonFun.ReadValueFrom(entities, "forkMark", ed => { bool.TryParse(ed.Value, out bool val); m_forkMark = val; }, !isTemplate);
            // A second key name is also accepted for the fork mark; when both are present, this
            // later read sets the final value.
            CommonFun.ReadValueFrom(entities, "m_forkMark", ed => { bool.TryParse(ed.Value, out bool val); m_forkMark = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "showArrow", ed => { bool.TryParse(ed.Value, out bool val); ShowArrowInText = val; }, !isTemplate);
        }
        /// <summary>
        /// Produces "x,y;x,y" in invariant culture, removing the trailing separator. Example:
        /// (1,2),(3,4) gives "1,2;3,4". It returns null with no bends, so WriteValueTo then omits
        /// the entry.
        /// </summary>
        private string GetPointString()
        {
            string pointString = null;
            var pts = GetKeyPoints();
            if (pts.Length != 0)
            {
                foreach (var p in pts)
                {
                    pointString = pointString + p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture) + ";";
                }
                if (pointString != null)
                    pointString = pointString.Substring(0, pointString.Length - 1);
            }
            return pointString;
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            // Once loading has finished, each endpoint with a stored attachment ID registers
            // itself with its attached element.
            base.LoadCompleted(dgm);
            if (!string.IsNullOrEmpty(Start.AttachID))
            {
                Start.AddEndPontToAttachElem();
            }
            if (!string.IsNullOrEmpty(End.AttachID))
            {
                End.AddEndPontToAttachElem();
            }
        }

        public void SetLineDashType(Common.LineDashStyle style)
        {
            // Goes through Diagram.UpdateValue on the pattern object, so the change is recorded
            // like other edits.
            Diagram.UpdateValue(this, LinePattern, "DashStyle", style);
        }

        /// <summary>
        /// 移动图元位置
        /// </summary>
        /// <param name="deltaX">水平方向移动差值</param>
        /// <param name="deltaY">垂直方向移动差值</param>
        /// <remarks></remarks>
        public override void MoveElement(double deltaX, double deltaY)
        {
            // Only the bend points are shifted by the delta, in a single UpdateBorderPoints call;
            // endpoints are not touched here. A zero move issues no update.
            if (deltaX == 0 && deltaY == 0) return;
            var pts = Points.ToArray();
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = new Avalonia.Point(pts[i].X + deltaX, pts[i].Y + deltaY);
            }
            Diagram.UpdateBorderPoints(this, pts);
        }

        public override void UndoCommand(ICommand cmd)
        {
            // After the base replays the command, the cached end positions are cleared; undoing or
            // redoing a delete also re-registers both endpoints with their attached elements.
            base.UndoCommand(cmd);
            ResetEndPoint(cmd);
        }

        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
            ResetEndPoint(cmd);
        }

        private void ResetEndPoint(ICommand cmd)
        {
            ClearEndPointPosition();
            if (cmd is DeleteCommand)
            {
                Start.AddEndPontToAttachElem();
                End.AddEndPontToAttachElem();
            }
        }

        public bool IsPublicGeneralPartMousePosition()
        {
            // Only generalization lines with more than three scene points are checked: the result
            // is true when the mouse lies on either of the last two segments (tolerance 0.2).
            if (IsGenLine)
            {
                var p = Diagram.GetScenePtByDiagramPt(Diagram.DgmMousePostion);
                var ps = GetScenePos();
                if (ps.Length > 3)
                {
                    var a = ps[ps.Length - 1];
                    var a1 = ps[ps.Length - 2];
                    var a2 = ps[ps.Length - 3];
                    if (GeoToolkit.PtInLine(p, a, a1, 0.2f) || GeoToolkit.PtInLine(p, a1, a2, 0.2f))
                        return true;
                }
            }
            return false;
        }

        public virtual void NotifyWhenConnElementMoved(IEndPoint ep)
        {

        }

        protected virtual void ExChangeStartAndEndWhenCreating()
        {

        }

        /// <summary>
        /// During creation the swap changes the objects directly; otherwise every change is issued
        /// through the diagram as one command set.
        /// </summary>
        public virtual void StartEndExchange(bool tempCreating)
        {
            if (tempCreating)
                StartEndExchangeWhileCreating();
            else
                StartEndExchangeAsCommand();
        }

        private void StartEndExchangeWhileCreating()
        {
            IEndPoint startEp = Start;
            IEndPoint endEp = End;
            if (startEp == null || endEp == null) return;
            // The endpoint objects swap places and their IsInput flags swap with them, so the new
            // start is the input end. Bends are reversed only when there are at least two, because
            // reversing one changes nothing.
            startEp.IsInput = false;
            endEp.IsInput = true;
            Start = endEp;
            End = startEp;
            var pts = GetKeyPoints();
            if (pts.Length > 1)
            {
                var list = new List<Avalonia.Point>(pts);
                list.Reverse();
                AddBorderPoint(list.ToArray(), false);
            }
        }

        private void StartEndExchangeAsCommand()
        {
            Diagram.BeginCommandSet();
            IEndPoint startEp = Start;
            IEndPoint endEp = End;
            if (startEp == null || endEp == null) return;
            // Same sequence as the creation-time swap, done through Diagram.UpdateValue and
            // UpdateBorderPoints inside one command set.
            Diagram.UpdateValue(this, Start, "IsInput", false);
            Diagram.UpdateValue(this, End, "IsInput", true);
            Diagram.UpdateValue(this, "Start", endEp);
            Diagram.UpdateValue(this, "End", startEp);
            var pts = GetKeyPoints();
            if (pts.Length > 1)
            {
                var list = new List<Avalonia.Point>(pts);
                list.Reverse();
                Diagram.UpdateBorderPoints(this, list.ToArray());
            }
            Diagram.EndCommandSet();
        }

        public void NotifyConnEndPointWhenCreateCompleted()
        {
            // Only attached elements that derive from BaseElement are told that the line has been
            // created.
            if (Start.AttachElem is BaseElement se)
                se.NotifyConnEndPointLineCreatedCompleted(this);
            if (End.AttachElem is BaseElement ee)
                ee.NotifyConnEndPointLineCreatedCompleted(this);
        }

        public override bool DeletingElement(IElement[] elems)
        {
            // A generalization line has its layout undone through the concrete Diagram before the
            // base deletion runs.
            if (IsGenLine)
            {
                IDiagram dgm = Diagram;
                ((Views.Diagram)dgm).UnGeneralizationLayout(this);
            }
            return base.DeletingElement(elems);
        }

        public override void MoveComplete(MovedElement movElem)
        {
            // After a shape move, polyline and straight lines drop bends that fall inside the
            // source or target shape's rectangle; both checks use the bends read before either
            // update.
            if (ElementExtend.IsMoveShape(movElem) && (LineType == LineType.Polyline || LineType == LineType.Straight))
            {
                var src = GetSourceElement() as IShape;
                var trg = GetTargetElement() as IShape;
                var pts = GetKeyPoints();
                if (src != null)
                {
                    TruncateWhenIsSrcShape(src, pts);
                }
                if (trg != null)
                {
                    TruncateWhenIsTrgShape(trg, pts);
                }
            }
        }

        /// <summary>
        /// Finds the first bend inside the source rectangle and keeps only the bends before it.
        /// Example: bends A, B, C with B inside give A.
        /// </summary>
        private void TruncateWhenIsSrcShape(IShape src, Avalonia.Point[] ps)
        {
            var rect = src.GetSceneRectangle();
            var idx = -1;
            for (int i = 0; i < ps.Length; i++)
            {
                if (rect.Contains(ps[i]))
                {
                    idx = i;
                    break;
                }
            }
            if (idx != -1)
            {
                var list = new List<Avalonia.Point>();
                for (int i = 0; i < ps.Length; i++)
                {
                    if (i < idx)
                        list.Add(ps[i]);
                    else
                        break;
                }
                Diagram.UpdateBorderPoints(this, list.ToArray());
            }
        }

        /// <summary>
        /// Finds the last bend inside the target rectangle and keeps only the bends after it.
        /// Example: bends A, B, C with B inside give C.
        /// </summary>
        private void TruncateWhenIsTrgShape(IShape trg, Avalonia.Point[] ps)
        {
            var rect = trg.GetSceneRectangle();
            var idx = -1;
            for (int i = 0; i < ps.Length; i++)
            {
                if (rect.Contains(ps[i]))
                {
                    idx = i;
                }
            }
            if (idx != -1)
            {
                var list = new List<Avalonia.Point>();
                for (int i = idx + 1; i < ps.Length; i++)
                {
                    list.Add(ps[i]);
                }
                Diagram.UpdateBorderPoints(this, list.ToArray());
            }
        }

        /// <summary>
        /// For a Bezier line, the points are replaced by samples from the operator's curve; for
        /// other types, or when sampling yields nothing, the input array is returned as it is.
        /// </summary>
        public Avalonia.Point[] GetAspectPoint(Avalonia.Point[] ps)
        {
            Avalonia.Point[] pts = null;
            if (LineType == LineType.Bezier)
            {
                var bezierOper = LineTypeOper as BezierLineOper;
                if (bezierOper != null)
                    pts = Bezier.FetchPoints(bezierOper.Bezier, ps);
            }
            if (pts == null || pts.Length == 0)
                pts = ps;
            return pts;
        }
    }
}
