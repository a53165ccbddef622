/*
 * Models a rectangular diagram element. Its four corners are stored relative to the shape it is
 * attached to, and they are turned into scene coordinates before drawing, hit testing, sizing and
 * saving. Shapes form a tree through AttachID: children are found by scanning every shape in the
 * diagram for a matching AttachID, parents are looked up by ID, and a child that grows pushes its
 * ancestors' right and bottom edges outward. Most edits are recorded through the diagram's
 * UpdateBorderPoints and UpdateValue calls, while the silent paths assign Points or fields
 * directly. A large part lays out ports along the edges from business update items, growing the
 * shape or its ancestors when the ports do not fit; corners run left-top, right-top, right-bottom,
 * left-bottom, and edges run 0 top, 1 right, 2 bottom, 3 left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// Geometry lives in the inherited Points array, and every derived measure below re-reads scene
    /// points through GetScenePos(false) on each call. The values this class caches are the two
    /// patterns, the cross inferer, the attach element and the drag-size limit.
    /// </summary>
    public class Shape:BaseElement,IShape,IFontPropertyNotify,IAttach,IAttachedShape
    {
        /// <summary>
        /// Created on first read with this shape as owner, so border settings exist even for a
        /// shape that never loaded a "borderPattern" entry.
        /// </summary>
        private LinePattern m_lineStyle = null;
        public LinePattern BorderPattern
        {
            get
            {
                if (m_lineStyle == null)
                    m_lineStyle =new LinePattern(this);
                return m_lineStyle;
            }
        }
        /// <summary>
        /// Created on first read with this shape as owner, in the same way as the border pattern.
        /// </summary>
        private FillPattern m_fillStyle = null;
        public FillPattern FillPattern
        {
            get
            {
                if (m_fillStyle == null)
                    m_fillStyle = new FillPattern(this);
                return m_fillStyle;
            }
        }
        /// <summary>
        /// Backing field for Index, which is saved as "index" only for ShapeMeta, AloneText, or
        /// text metas whose index is positive.
        /// </summary>
        private int m_index = 0;
        /// <summary>
        /// Used by SetBorderPos when a shape is first placed. Each value is halved with integer
        /// division, so an odd width such as 91 produces a placed width of 90.
        /// </summary>
        public virtual int DefaultWidth { get; set; } = 90;
        public virtual int DefaultHeight { get; set; } = 50;
        public bool AutoResize { get; set; } = true;
        public bool AllowAlignByGrid { get; set; } = true;
        public bool AllowChangeAttachIDWhenDrag { get; set; } = true;
        public bool AllowDoAttachIDSec { get; set; } = true;
        /// <summary>
        /// Margin left between a child's right or bottom edge and its parent's edge when
        /// ExpandWhenIsShape grows the parent. With the default 10, a child ending at x = 205 moves
        /// the parent's right edge to 215.
        /// </summary>
        public int ToAttachElemEdgeDistance { get; set; } = 10;
        /// <summary>
        /// When true, a border change that leaves this shape outside its parent triggers
        /// ExpandParentElement, and ExpandParentElement itself does nothing when it is false.
        /// </summary>
        public virtual bool AllowExpandParentWhenAttach { get; set; } = true;
        public bool AllowExpandWhenChildAttach { get; set; } = true;
        public bool VisibleOptimalSize { get; set; } = true;
        public bool AllowGotoMark { get; set; } = true;
        public bool AllowChangeBorderByTextChanged { get; set; } = true;
        /// <summary>
        /// Decide which edges the port layout fills: top and bottom rows for the first, left and
        /// right columns for the second. ExtendShape also picks its growth direction from the
        /// first.
        /// </summary>
        protected virtual bool AllowTopBottomLayoutPort { get; set; } = true;
        protected virtual bool AllowLeftRightLayoutPort { get; set; } = true;
        public bool AllowLayout { get; set; } = true;
        public bool AllowStereotypeImageVis { get; set; } = true;
        public bool AllowDragSizeWhenCreating { get; set; } = true;
        /// <summary>
        /// Resolved by ID on every read, unlike AttachElem, which caches the lookup. Returns null
        /// when AttachID is null or empty; ExpandShapeCascade climbs the tree through this
        /// property.
        /// </summary>
        public MelveRel.DiagramMap.Core.Interface.IElement Parent
        {
            get
            {
                if (!string.IsNullOrEmpty(AttachID))
                {
                    return Diagram.GetElement(AttachID);
                }else
                return null;
            }
        }
        public int Index { get { return m_index; } set { m_index = value; } }
        /// <summary>
        /// Reads the raw Points rather than scene points, and needs at least four of them,
        /// otherwise ExtendClass.EmptySize is returned. Example: corners at x 10 and 110 and y 20
        /// and 70 give 100 by 50.
        /// </summary>
        public Size Size
        {
            get
            {
                if (this.Points.Length > 3)
                {
                    double width = Math.Abs(Points[1].X - Points[0].X);
                    double height = Math.Abs(Points[2].Y - Points[1].Y);
                    return new Size(width, height);
                }
                else
                {
                    return ExtendClass.EmptySize;
                }
            }
        }
        /// <summary>
        /// Lower bound returned by the optimal-size calculations when no visible children or ports
        /// are found. The constructor sets it to 10 by 10, and a saved "minSize" entry can replace
        /// it.
        /// </summary>
        public Size MinSize{get;set;}
        /// <summary>
        /// GetPointDistance uses this flag to return the midpoint of an edge instead of the offset
        /// of the given point. SetFixConnPoint also tells each connected line to fix its end point
        /// when the flag is turned on.
        /// </summary>
        public bool UseFixedConnectionPoint { get; set; }//表示和当前图形相连的线，是否要固定该点，如果固定，当本图形大小发生变化，则和本图形相连的连接点不会变化。
        public bool AutoWrap { get; set; }
        public bool AllowWrap { get; }
        public bool AllowAlignByElem { get; set; }
        /// <summary>
        /// Cached lower size limit for corner dragging; the empty size means it has not yet been
        /// computed for the current drag. CorrectMovedDeltaPoint fills it, while MoveComplete and a
        /// mouse-up on the optimal-size mark clear it.
        /// </summary>
        private Size m_optimalSize = ExtendClass.EmptySize;
        private ICrossInfor m_crossInfer = null;
        private string m_attachID = null;
        public string AttachID
        {
            get
            {
                return m_attachID;
            }
            set
            {
                // Clearing the cached element on a real change forces AttachElem to look up the
                // new parent on its next read. Assigning the same ID keeps the cache.
                if (m_attachID != value)
                {
                    m_attachID = value;
                    m_attachElem = null;
                }
            }
        }//点父节ID
        public string AttachIDSec { get; set; }//点父节ID
        public override MapType MapType
        {
            get =>MapType.Shape;
        }
        public IElement m_attachElem = null;
        /// <summary>
        /// Looks the parent up once and keeps it until AttachID changes or SetAttachID clears it
        /// silently. ReadValueFrom writes m_attachID directly and leaves this cache as it is.
        /// </summary>
        public MelveRel.DiagramMap.Core.Interface.IElement AttachElem
        {
            get
            {
                if (m_attachElem == null && m_attachID != null)
                {
                    m_attachElem = Diagram.GetElement(m_attachID);
                }
                return m_attachElem;
            }
        }
        /// <summary>
        /// Secondary attach target, looked up on every read and never cached; an empty AttachIDSec
        /// gives null.
        /// </summary>
        public IElement AttachSecElem
        {
            get
            {
                if(!string.IsNullOrEmpty(AttachIDSec))
                   return Diagram.GetElement(AttachIDSec);
                return null;
            }
        }
        /// <summary>
        /// Created lazily for this shape and then reused; derived classes can override the property
        /// to supply another inferer.
        /// </summary>
        public virtual ICrossInfor CrossInfer
        {
            get
            {
                if (m_crossInfer == null)
                    m_crossInfer = new MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement.RectangleCrossInfer(this);
                return m_crossInfer;
            }
        }
        /// <summary>
        /// These edge and corner properties all read scene points, so for an attached shape they
        /// include every ancestor's offset. Left and Top return 0 instead of throwing when too few
        /// points exist.
        /// </summary>
        public double Left
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length>1)
                    return ps[0].X;
                else
                return 0;
            }
        }
        public double Right
        {
            get
            {
                var ps = GetScenePos(false);
                if(ps.Length>2)
                return ps[2].X;
                else
                return 0;
            }
        }
        public double Top
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length > 0)
                    return ps[0].Y;
                else
                    return 0;
            }
        }
        public double Bottom
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length>2)
                return ps[2].Y;
                else
                return 0;
            }
        }
        //用中心来定位坐标比较准确，因为考虑到交联矩形等影响
        public Avalonia.Point Center
        {
            get
            {
                // Example: corners (10,20), (110,20), (110,70), (10,70) give (60,45). Unlike
                // GetCenterPoint, no rounding is applied.
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return new Avalonia.Point(0, 0);
                else
                return new Avalonia.Point((ps[0].X + ps[1].X)/2, (ps[1].Y + ps[2].Y) / 2);
            }
        }
        /// <summary>
        /// The corner accessors follow the fixed corner order, so RightBottom is index 2 and
        /// LeftBottom is index 3. An empty point array yields ExtendClass.EmptyPoint.
        /// </summary>
        public Avalonia.Point LeftTop
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return ExtendClass.EmptyPoint;
                else
                    return ps[0];
            }
        }
        public Avalonia.Point RightTop
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return ExtendClass.EmptyPoint;
                else
                    return ps[1];
            }
        }
        public Avalonia.Point LeftBottom
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return ExtendClass.EmptyPoint;
                else
                    return ps[3];
            }
        }
        public Avalonia.Point RightBottom
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return ExtendClass.EmptyPoint;
                else
                    return ps[2];
            }
        }
        public double MiddleX
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length == 0)
                    return 0;
                else
                    return (ps[0].X + ps[1].X)/ 2;
            }
        }
        /// <summary>
        /// Averages the top and bottom of the left edge; all four points are needed, otherwise 0 is
        /// returned.
        /// </summary>
        public double MiddleY
        {
            get
            {
                var ps = GetScenePos(false);
                if (ps.Length > 3)
                {
                    return (ps[0].Y + ps[3].Y) / 2;
                }
                else
                    return 0;
            }
        }
        public bool ChildFixedWhenDragTopPoint { get; set; }
        public Shape()
        {
            // Only the minimum size is set here; the patterns and the cross inferer are created on
            // first use.
            MinSize = new Size(10, 10);
        }
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            // A stereotype hides the plain shape only with the three image styles.
            Avalonia.Point[] ps = GetScenePos(false);
            // A shape without points draws nothing, which also skips every mark.
            if (ExtendClass.IsEmpty<Point>(ps))
                return;
            // Scene points are converted to screen points once, and every drawing step below
            // receives the same array.
            var screenPs = dgm.GetDiagramPtsByScenePts(ps);
            if(Stereotype == null || (Stereotype.VisibleStyle != StereotypeVisibleStyle.ShapeImage &&  Stereotype.VisibleStyle != StereotypeVisibleStyle.ShapeImageAndText  && Stereotype.VisibleStyle != StereotypeVisibleStyle.OnlyShapeImage))
            DrawShape(context, dgm, screenPs);
            DrawStereotype(context, dgm, screenPs);
            // A tips frame replaces the selection and size marks entirely.
            if (TipsFrameType != TipsFrameType.None)
            {
                DrawTipsFrameType(context, dgm, screenPs);
            }
            else
            {
                // Text metas that cannot be selected stop here, so they never get selection or
                // size marks.
                if (this is ITextMeta c && !c.AllowSelected)
                    return;
                if (Selected && VisibleSelectedMark && MouseUpState && dgm.DesignMode && (!(this is MelveRel.DiagramMap.Core.Model.Text.AttachText)))//附属文本不需要选择标志标明
                {
                    ExtendClass.DrawSelectedMark(context, screenPs);
                }
                if (dgm.DesignMode && !(this is MelveRel.DiagramMap.Core.Model.Text.AttachText))
                {
                    DrawRoundMark(context, dgm);
                }
            }
        }
        /// <summary>
        /// Fill is painted before the border, so the border stays visible on top of it.
        /// </summary>
        protected virtual void DrawShape(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            if (FillPattern.IsFill)
                FillShape(context, dgm, screenPs);
            if (BorderPattern.IsDraw)
                DrawBorder(context, dgm, screenPs);
        }
        /// <summary>
        /// Fills the bounding rectangle of the screen points; derived shapes with other outlines
        /// can override this and DrawBorder.
        /// </summary>
        protected virtual void FillShape(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            Avalonia.Rect rr = GeoToolkit.GetRect(screenPs);
            context.FillRectangle(FillPattern.FillBrush, rr);
        }
        protected virtual void DrawBorder(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            Avalonia.Rect rr = GeoToolkit.GetRect(screenPs);
            context.DrawRectangle(BorderPattern.Pen, rr);
        }
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, Common.MovedElement mov, Avalonia.Point[] screenPs)
        {
            DrawBorderFrame(context, dgm, screenPs);
        }
        public override void DrawBorderFrameWhenIsTrg(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            DrawBorderFrame( context, dgm, screenPs);
        }
        /// <summary>
        /// Temporarily forces a visible width-2 border on the shared BorderPattern, draws it, then
        /// puts back the saved width and visibility. The stored pattern is therefore unchanged
        /// after the frame is drawn.
        /// </summary>
        protected void DrawBorderFrame(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            int lineWidth = BorderPattern.LineWidth;
            bool isDraw = BorderPattern.IsDraw;
            BorderPattern.LineWidth = 2;//画外框时都是设置为2的宽度
            BorderPattern.IsDraw = true;//同上
            DrawBorder(context, dgm, screenPs);
            BorderPattern.IsDraw = isDraw;
            BorderPattern.LineWidth = lineWidth;
        }
        /// <summary>
        /// ICommand处调用
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs">屏幕坐标数组</param>
        protected virtual void DrawStereotype(DrawingContext context, Interface.IDiagram dgm, Avalonia.Point[] screenPs)
        {

        }
        /// <summary>
        /// Marks are drawn only when the diagram's permission flags include Update. The
        /// optimal-size mark also needs the current size to differ from the natural size beyond the
        /// tolerance SizeIsEqual uses.
        /// </summary>
        protected virtual void DrawRoundMark(DrawingContext graphics, IDiagram dgm)
        {
            if ((dgm.PermissionType & PermissionType.Update) == PermissionType.Update)
            {
                if (AllowDrawOptimalSizeMark())
                {
                    if (!SizeIsEqual())//自然大小和当前大小不一致才需要画自然大小标记
                        DrawOptimalSizeMark(graphics, dgm);
                }
                if(AllowDrawGotoSizeMark())
                {
                    DrawGotoMark(graphics, dgm);
                }
            }
        }
        public override void DrawAttachMarkAfterAllDrawed(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            base.DrawAttachMarkAfterAllDrawed(context, dgm, screenPs);
        }
        /// <summary>
        /// Besides design mode and selection, the mark is hidden for text metas and read-only
        /// shapes, and whenever more than two elements are selected.
        /// </summary>
        protected bool AllowDrawOptimalSizeMark()
        {
            return Diagram.DesignMode && VisibleOptimalSize && !(this is ITextMeta) && Selected && Diagram.Selections.Length <=2 && !ReadOnly;
        }
        /// <summary>
        /// The goto mark additionally asks the diagram, through OnVisibleGotoMark, whether it
        /// should show.
        /// </summary>
        protected bool AllowDrawGotoSizeMark()
        {
            return Diagram.DesignMode && AllowGotoMark && Selected&&Diagram.OnVisibleGotoMark();
        }
        /// <summary>
        /// The mark is a white square with a black outline and a black inner square inset by 2
        /// screen units. Rectangles that fall outside the visible area come back empty and are
        /// skipped.
        /// </summary>
        private void DrawOptimalSizeMark(DrawingContext graphics, IDiagram dgm)
        {
            Avalonia.Rect rect = GetOptimalSizeSymbolRectangle(dgm);
            Avalonia.Rect screenRect = dgm.GetDiagramRectangle(rect);
            if (screenRect != ExtendClass.EmptyRect)//当画布放大时，该矩形会超出当前视域,导致rect为emptyrect
            {
                graphics.FillRectangle(new SolidColorBrush(Avalonia.Media.Colors.White), screenRect);
                graphics.DrawRectangle(Pens.Black, screenRect);
                screenRect =screenRect.Inflate(-2);
                graphics.FillRectangle(new SolidColorBrush(Avalonia.Media.Colors.Black),screenRect);
            }
        }
        /// <summary>
        /// Returns a scene-space 8 by 8 square centred on the bottom edge, set in from the right by
        /// 15 plus the port inset on the right edge. Example: bounds right 200 and bottom 100 with
        /// no right port give x = 200 - 15 - 4 - 0 = 181, so Rect(181, 96, 8, 8). Hit testing and
        /// mouse-up use the same rectangle, so drawing and clicking stay aligned.
        /// </summary>
        protected virtual Avalonia.Rect GetOptimalSizeSymbolRectangle(IDiagram dgm)
        {
            int height = 4;
            Avalonia.Rect selectRect = GetSceneRectangle();
            int main1 = GetMainTextToRightDis(0);
            int main2 = GetMainTextToRightDis(0);
            int maxMainDis = Math.Max(main1, main2);
            return new Avalonia.Rect(selectRect.Right - 15 - height - maxMainDis, selectRect.Bottom - height, height * 2, height * 2);
        }
        /// <summary>
        /// After the box, two polylines are built in scene coordinates inside the mark and
        /// converted to screen points. The first runs across the top and down the right side; the
        /// second makes a short upward stroke at the bottom-left and then a diagonal to the
        /// top-right.
        /// </summary>
        private void DrawGotoMark(DrawingContext graphics, IDiagram dgm)
        {
            Avalonia.Rect rect = GetGotoMarkRectangle(dgm);
            Avalonia.Rect screenRect = dgm.GetDiagramRectangle(rect);
            if (screenRect != ExtendClass.EmptyRect)//当画布放大时，该矩形会超出当前视域,导致rect为emptyrect
            {
                graphics.FillRectangle(new SolidColorBrush(Avalonia.Media.Colors.White), screenRect);
                graphics.DrawRectangle(Pens.Black, screenRect);
                Avalonia.Point p1 = new Avalonia.Point(rect.X + 3, rect.Top + 2);
                Avalonia.Point p2 = new Avalonia.Point(rect.Right - 2, p1.Y);
                Avalonia.Point p3 = new Avalonia.Point(p2.X, rect.Bottom - 3);
                ExtendClass.DrawLines(graphics, Pens.Black, dgm.GetDiagramPtsByScenePts(new Avalonia.Point[] { p1, p2, p3 }));
                Avalonia.Point p4 = new Avalonia.Point(p1.X, rect.Bottom - 2);
                Avalonia.Point p5 = new Avalonia.Point(p4.X, p4.Y - 2);
                ExtendClass.DrawLines(graphics, Pens.Black, dgm.GetDiagramPtsByScenePts(new Avalonia.Point[] { p4, p5, p2 }));
            }
        }
        /// <summary>
        /// Same 8 by 8 size as the optimal-size mark, placed 5 units in from the left edge and
        /// centred on the bottom edge.
        /// </summary>
        protected virtual Avalonia.Rect GetGotoMarkRectangle(IDiagram dgm)
        {
            int height = 4;
            Avalonia.Rect selectRect = GetSceneRectangle();
            return new Avalonia.Rect(selectRect.Left + 5, selectRect.Bottom - height, height * 2, height * 2);
        }
        protected override void DrawTipsFrameType(DrawingContext graphics, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            int delta = Convert.ToInt32(5);
            // Draws a frame 5 screen units outside each side, with the pen the diagram supplies
            // for the current frame type. Width and height come from the top and right edges, so
            // the screen points must hold at least three corners.
            Rect newR = new Rect(screenPs[0].X - delta, screenPs[0].Y - delta, screenPs[1].X - screenPs[0].X + 2 * delta, screenPs[2].Y - screenPs[1].Y + 2 * delta);
            graphics.DrawRectangle(dgm.GetTipsFramePen(TipsFrameType),newR);
        }
        /// <summary>
        /// 图形出生时会调用设置包围点方法
        /// </summary>
        /// <param name="centerScenePt"></param>
        public virtual void SetBorderPos(Avalonia.Point centerScenePt)
        {
            // Example: with the defaults 90 by 50 and centre (100,100), the halves are 45 and 25,
            // giving corners (55,75), (145,75), (145,125) and (55,125).
            int halfWidth = DefaultWidth /2;
            int halfHeight = DefaultHeight /2;
            //leftTop
            Avalonia.Point p1 = new Avalonia.Point(centerScenePt.X - halfWidth, centerScenePt.Y - halfHeight);
            //right top
            Avalonia.Point p2 = new Avalonia.Point(centerScenePt.X + halfWidth, p1.Y);
            //right bootom
            Avalonia.Point p3 =new Avalonia.Point(p2.X, centerScenePt.Y + halfHeight);
            //left bottom
            Avalonia.Point p4 = new Avalonia.Point(p1.X, p3.Y);
            AddBorderPoint(new Avalonia.Point[]{p1,p2,p3,p4},false);
        }
        /// <summary>
        /// For a selected shape whose points may move, handles and marks are tested first, so a
        /// click on a corner handle starts a resize rather than a plain selection. Otherwise the
        /// shape is hit when the point lies inside the polygon or on its outline.
        /// </summary>
        public override HitTest OnHitTest(IDiagram dgm, Avalonia.Point scenePt, MouseState state)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            if (Selected && AllowPointMove)
            {
                HitTest test = OnHitTest(dgm,ps, scenePt, state);
                if (test != null)
                    return test;
            }

            if (GeoToolkit.PtInPolygon(ps, scenePt))
            {
                return new HitTest(scenePt, this, HitTestCode.Element, this, Avalonia.Input.Cursor.Default, Avalonia.Input.Cursor.Default);
            }
            else if (GeoToolkit.PtInLine(scenePt, ps, true))
            {
                return new HitTest(scenePt, this, HitTestCode.Element, this, Avalonia.Input.Cursor.Default, Avalonia.Input.Cursor.Default);
            }
            else
                return null;
        }
        protected virtual HitTest OnHitTest(IDiagram dgm, Avalonia.Point[] ps,Avalonia.Point scenePt, MouseState state)
        {
            // Each corner gets a small hit square from GeoToolkit.GetRect(ps[i], 4), and the first
            // corner containing the point wins. Its index is carried in MovedPoint, so the drag
            // code knows which corner moves. Indexes 0 to 3 choose the matching diagonal cursor;
            // any further point keeps the cross cursor.
            for (int i = 0; i < ps.Length; i++)
            {
                if (GeoToolkit.GetRect(ps[i], 4).Contains(scenePt))
                {
                    Avalonia.Input.Cursor c = DiagramMap.Core.Common.Cursors.Cross;
                    if (i == 0)
                        c = DiagramMap.Core.Common.Cursors.TopLeftCorner;
                    else if (i == 1)
                        c = DiagramMap.Core.Common.Cursors.TopRightCorner;
                    else if (i == 2)
                        c = DiagramMap.Core.Common.Cursors.BottomRightCorner;
                    else if (i == 3)
                        c = DiagramMap.Core.Common.Cursors.BottomLeftCorner;
                    return new HitTest(scenePt,this, HitTestCode.Point, new MovedPoint(i, ps[i]),c,c);
                }
            }
            // The mark rectangles are tested with the same checks used to draw them, so a mark
            // that is not shown cannot be clicked.
            if (AllowDrawOptimalSizeMark())
            {
                if (GetOptimalSizeSymbolRectangle(dgm).Contains(scenePt))
                {
                    return new HitTest(scenePt, this, HitTestCode.OptimalSize, this, Cursors.Hand, Cursors.Hand);
                }
            }
            if (AllowDrawGotoSizeMark())
            {
                if (GetGotoMarkRectangle(dgm).Contains(scenePt))
                {
                    return new HitTest(scenePt,this, HitTestCode.GotoLink, this, Cursors.Hand, Cursors.Hand);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取当前图形的中心坐标点
        /// </summary>
        /// <returns></returns>
        public virtual Avalonia.Point GetCenterPoint()
        {
            // Averages the four corners and rounds each coordinate with Convert.ToInt32, which
            // rounds halves to the even integer. Example: x values 10, 111, 111 and 10 sum to 242,
            // and 242 / 4 = 60.5 rounds to 60. With fewer than four points the result is (0,0).
            double cenX = 0f;
            double cenY = 0f;
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps.Length >= 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    cenX += ps[i].X;
                    cenY += ps[i].Y;
                }
                cenX = Convert.ToInt32(cenX / 4);
                cenY =Convert.ToInt32(cenY /4);
            }
            return new Avalonia.Point(cenX, cenY);
        }
        /// <summary>
        /// 获取当前图形的场景坐标包围矩形
        /// </summary>
        /// <returns></returns>
        public Avalonia.Rect GetSceneRectangle()
        {
            // Bounding rectangle in scene coordinates; the size and goto marks are placed relative
            // to it.
            Avalonia.Point[] ps = GetScenePos(false);
            return GeoToolkit.GetRect(ps);
        }
        /// <summary>
        /// 获取当前图形的画布坐标包围矩形
        /// </summary>
        /// <returns></returns>
        public Avalonia.Rect GetScreenRectangle()
        {
            // The same rectangle, built from the points returned by GetDiagramPos.
            Avalonia.Point[] ps = GetDiagramPos();
            return GeoToolkit.GetRect(ps);
        }
        /// <summary>
        /// 如果本shape有父形状，则转换为父的相对坐标
        /// </summary>
        /// <param name="scenePos"></param>
        public override Avalonia.Point[] ScenePosToElementPos(Avalonia.Point[] scenePos)
        {
            // Converts scene points to coordinates relative to the parent's scene left-top corner.
            // The input is returned unchanged when there is no parent ID, no diagram or no points,
            // and null input gives an empty array.
            if (!(string.IsNullOrEmpty(AttachID) || Diagram == null || scenePos == null || scenePos.Length == 0))
            {
                List<Avalonia.Point> cs = new List<Avalonia.Point>(4);
                // If the ID does not resolve to a shape, the points are copied unchanged; if the
                // parent has no scene points, nothing is added and the result is empty. Example: a
                // parent at (100,50) turns the scene point (130,70) into (30,20).
                IShape shape = Diagram.GetElement(AttachID) as IShape;
                if (shape != null)
                {
                    var ps = shape.GetScenePos(false);
                    if (!ExtendClass.IsEmpty<Point>(ps))
                    {
                        foreach (var p in scenePos)
                        {
                            cs.Add(new Avalonia.Point(p.X - ps[0].X, p.Y - ps[0].Y));
                        }
                    }
                }
                else
                    cs.AddRange(scenePos);
                return cs.ToArray();
            }
            return scenePos == null ? new Avalonia.Point[0] : scenePos;
        }
        /// <summary>
        /// 如果本shape有父形状，转坐标为自己的
        /// </summary>
        /// <param name="points"></param>
        public override Avalonia.Point[] ElementPosToScenePos(Avalonia.Point[] points)
        {
            if (points == null || points.Length == 0)
                return new Point[0];
            // Adds the first raw point of every ancestor. Each ancestor's own points are stored
            // relative to its parent, so the sum is the absolute offset. Example: a parent with
            // raw (30,20) under a grandparent with raw (100,50) shifts a child point (5,5) to
            // (135,75). A shape with no ancestors returns its input array itself.
            List<IShape> shapes = GetAttachElementToBottom();
            if (shapes.Count == 0)
                return points;
            double dx = 0;
            double dy = 0;
            foreach (BaseElement s in shapes)
            {
                if (s.Points != null && s.Points.Length != 0)
                {
                    dx += s.Points[0].X;
                    dy += s.Points[0].Y;
                }
            }
            List<Avalonia.Point> ps = new List<Point>(4);
            foreach (var v in points)
            {
                ps.Add(new Avalonia.Point(v.X + dx, v.Y + dy));
            }
            return ps.ToArray();
        }
        public virtual Size GetAreaSize()
        {
            // Width comes from the top edge and height from the right edge; the result is written
            // as the "area" entry on save.
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps.Length == 0)
                return ExtendClass.EmptySize;
            else
                return new Size(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y);
        }
        /// <summary>
        /// Both parameters are ignored at this level, and the shape is sized to contain its
        /// attached shapes and ports; derived shapes can override this.
        /// </summary>
        public virtual Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            return GetOptimalSizeWhenAttachElement();
        }
        /// <summary>
        /// 调节大小方法，以最佳大小为依据，不能小于最佳大小
        /// </summary>
        /// <param name="deltaPt">调节范围值</param>
        /// <returns></returns>
        public virtual Size GetOptimalSize(Avalonia.Point deltaPt)
        {
            // The prospective width after the drag, the current width plus deltaPt.X, is handed to
            // the typed overload as cwidth with DragPoint; this class does not use it.
            double width = Size.Width + deltaPt.X;
            Size size = GetOptimalSize(OptimalSizeType.DragPoint, width);
            return size;
        }
        /// <summary>
        /// Takes the larger of the child-shape and port requirements on each axis, then adds the
        /// bottom input-port distance to the height. Example: children needing 120 by 80, ports
        /// needing 100 by 90 and a bottom distance of 6 give 120 by 96.
        /// </summary>
        protected Size GetOptimalSizeWhenAttachElement()
        {
            Size size1 = GetOptimalSizeWhenAttachElementIsShape();
            Size size2 = GetOptimalSizeWhenAttachElementIsPort();
            double width = Math.Max(size1.Width, size2.Width);
            double height = Math.Max(size1.Height, size2.Height) + GetToBottomDis();
            return new Size(width, height);
        }
        /// <summary>
        /// Measures from this shape's left-top corner to one unit past the right and bottom of the
        /// visible non-port children's bounding box. Example: a left-top of (10,20) with children
        /// reaching right 150 and bottom 90 gives 141 by 71. With no such children, or not exactly
        /// four corners, MinSize is returned.
        /// </summary>
        protected virtual Size GetOptimalSizeWhenAttachElementIsShape()
        {
            var elems = GetAttachElement().Where(s => !(s is Port) && s.Visible).ToArray();
            if (elems.Length != 0)
            {
                Avalonia.Rect rect = GeoToolkit.GetRect(elems);
                Avalonia.Point[] points = GetScenePos(false);
                if (points.Length == 4)
                {
                    double width = rect.Right + 1 - points[0].X;
                    double height = rect.Bottom + 1 - points[0].Y;
                    return new Size(width, height);
                }
            }
            return MinSize;
        }
        /// <summary>
        /// Ports on the top and bottom edges set the width, and ports on the left and right edges
        /// set the height, each measured one unit past their extent. An axis with no ports stays 0,
        /// so the caller's maximum takes the other source. No visible ports, or a point count other
        /// than four, gives MinSize.
        /// </summary>
        private Size GetOptimalSizeWhenAttachElementIsPort()
        {
            List<IPort> ports = GetAttachElement<IPort>().Where(s => s.Visible).ToList();
            if (ports.Count != 0)
            {
                Avalonia.Point[] ps = GetScenePos(false);
                if (ps.Length != 4)
                    return MinSize;
                double width = 0;
                double height = 0;
                var ts = ports.Where(s => s.BorderNo == 0 || s.BorderNo == 2);
                if (ts.Count() > 0)
                {
                    var es = ts.ToArray();
                    Avalonia.Rect rect = GeoToolkit.GetRect(es);
                    width = rect.Right +1 - ps[0].X;
                }
                 ts = ports.Where(s => s.BorderNo == 1 || s.BorderNo == 3);
                if (ts.Count() > 0)
                {
                    var es = ts.ToArray();
                    height = GeoToolkit.GetRect(es).Bottom +1 - ps[0].Y;
                }
                return new Size(width, height);
            }
            return MinSize;
        }
        /// <summary>
        /// Returns direct children only: shapes whose AttachID equals this ID, excluding ShapeText
        /// elements. With containTextMeta, text elements attached to those children are added, and
        /// Union drops duplicates.
        /// </summary>
        public List<IShape> GetAttachElement(bool containTextMeta = false)
        {
            List<IShape> allShapes = Diagram.GetAllElement<IShape>(false);
            List<IShape> attachs = GetAttachElement(allShapes);
            if (containTextMeta)
            {
                List<IShape> txts = GetTextMetas(allShapes, attachs);
                return attachs.Union(txts).ToList();
            }
            else
            {
                return attachs;
            }
        }
        /// <summary>
        /// Performs the same direct-children scan and keeps only the children that are T; every
        /// call rescans all shapes in the diagram.
        /// </summary>
        public List<T> GetAttachElement<T>()
        {
            List<IShape> allShapes = Diagram.GetAllElement<IShape>(false);
            List<IShape> attachs = GetAttachElement(allShapes);
            List<T> ls = new List<T>();
            foreach (var s in attachs)
            {
                if(s is T t)
                ls.Add(t);
            }
            return ls;
        }
        /// <summary>
        /// Returns the ShapeText elements whose AttachID matches the ID of any of the given shapes.
        /// An empty shape list returns an empty list without scanning.
        /// </summary>
        protected List<IShape> GetTextMetas(List<IShape> allShapes, List<IShape> shapes)
        {
            if (shapes.Count > 0)
            {
                string[] ids = shapes.Select(s => s.ID).ToArray();
                return allShapes.Where(s => s.MapType == MapType.ShapeText && (s as IShape) != null && ids.Contains((s as IShape).AttachID)).ToList();
            }
            else
            {
                return new List<IShape>(0);
            }
        }
        /// <summary>
        /// 调整至自然大小时，需要将父也放大时调用
        /// </summary>
        /// <returns></returns>
        public  List<IShape> GetAttachElementToBottom(bool containTextMeta = false)
        {
            // Collects this shape's ancestors, nearest parent first, by following AttachID through
            // all shapes. The walk stops at an ID that does not resolve to a shape;
            // ElementPosToScenePos sums the offsets of this list.
            if (Diagram == null)
                return new List<IShape>();
            List<IShape> allShapes = Diagram.GetAllElement<IShape>(false);
            List<IShape> shapes = new List<IShape>();
            string pid = this.AttachID;
            while (!string.IsNullOrEmpty(pid))
            {
                IElement ele = allShapes.FirstOrDefault(s => s.ID == pid);
                if (ele is IShape s)
                {
                    shapes.Add(s);
                    pid = s.AttachID;
                }
                else
                    break;
            }
            if (containTextMeta)
            {
                List<IShape> texts = GetTextMetas(allShapes, shapes);
                return shapes.Union(texts).ToList();
            }
            else
            {
                return shapes;
            }
        }
        private List<IShape> GetAttachElement(List<IShape> allShapes)
        {
            // Filter used by every child scan: non-ShapeText shapes attached to this ID.
            return allShapes.Where(s => (s.MapType != MapType.ShapeText) && s is IShape && (s as IShape).AttachID == ID).ToList();
        }
        /// <summary>
        /// 获取当前节点下所有的子图形节点，按拖动图形顺序返回
        /// </summary>
        /// <param name="containTextMeta">是否包括文本，一般情况下只包括捆绑文本图形</param>
        /// <returns></returns>
        public List<IShape> GetAttachAllElement(List<IShape> allShapes = null, bool containTextMeta = false)
        {
            // Collects every descendant. Each shape's direct children are appended together, then
            // each child's subtree in turn, so a shape always appears before its own children.
            // Passing allShapes lets a caller reuse one diagram scan.
            List<IShape> attachs = new List<IShape>();
            if (allShapes == null)
                allShapes = Diagram.GetAllElement<IShape>(false);
            GetAttachAllElement(allShapes, this, attachs);
            // With containTextMeta, the text metas of each ITextOper descendant, read through
            // ShapeMeta, and the text metas attached directly to this shape are appended after the
            // shapes.
            if (containTextMeta)
            {
                var shapes = attachs.ToArray();
                foreach (ShapeMeta shapeMeta in shapes.Where(s=>s is ITextOper))
                {
                    attachs.AddRange(shapeMeta.GetAllTextMeta());
                }
                attachs.AddRange(allShapes.Where(s => s is ITextMeta && (s as ITextMeta).AttachID == ID));
            }
            return attachs;
        }
        private void GetAttachAllElement(List<IShape> allShapes, IShape currShape, List<IShape> container)
        {
            // Recursion stops at shapes with no children. The cast to Shape means every descendant
            // reached here must be a Shape.
            List<IShape> attachs = ((Shape)currShape).GetAttachElement(allShapes);
            if (attachs.Count > 0)
            {
                container.AddRange(attachs);
                foreach (IShape s in attachs)
                {
                    GetAttachAllElement(allShapes, s, container);
                }
            }
        }
        /// <summary>
        /// 判断当前图形角色是否可以独立存在，为false时，在输入时不会保存，拖动过程拖走时也会删除，一些连接线游离于图形附属也会删除
        /// </summary>
        /// <returns></returns>
        public virtual bool AllowSelfAloneExist()
        {
            return true;
        }
        public bool AllowRecordAttachElementWhenMoving(IDiagram dgm)
        {
            return false;
        }
        public virtual IShape[] GetAssociateShapes()
        {
            return new IShape[0];
        }
        /// <summary>
        /// 子节点调整自身大小后调用父节点的调整方法
        /// </summary>
        public void ExpandParentElement()
        {
            // Does nothing unless this shape has a parent ID and AllowExpandParentWhenAttach is
            // true. The parent then grows to hold this shape, and the growth repeats up the tree.
            if (!string.IsNullOrEmpty(AttachID) && AllowExpandParentWhenAttach)
            {
                IShape currShape = Diagram.GetElement(AttachID) as IShape;
                if (currShape != null)
                {
                    ((Shape)currShape).ExpandShapeCascade(this);
                }
            }
        }
        /// <summary>
        /// 当图形本身大小调整或者子图形大小调整时，重调整父图形边框框
        /// </summary>
        /// <param name="child">
        /// 如果为null,则该方法是本节点大小改变触发调用的
        /// 如果不为null,则该方法是子节点大小改变触发调用的
        /// </param>
        protected void ExpandShapeCascade(IShape child)
        {
            if (Diagram == null)
                return;
            IShape curr = null;
            // With a child given, growth starts at this shape; with null, this shape becomes the
            // child and growth starts at its parent. Each pass widens the current shape around the
            // previous one and steps up one level, ending at the root or at a parent that is not a
            // shape.
            if (child != null)
                curr = this;
            else
            {
                curr = Parent as IShape;
                child = this;
            }
            while (child != null && curr != null)
            {
                ((Shape)curr).ExpandWhenIsShape(child);
                child = curr;
                curr = curr.Parent as IShape;
            }
        }
        /// <summary>
        /// Grows only the right and bottom edges, never the left or top, and never shrinks the
        /// shape. Because of the 1-unit gap, an edge already more than one unit past the child
        /// stays put. Example: parent right 200, child right 205 and child margin 10 give 199 &lt;
        /// 205, so the right edge moves to 215 and the bottom-right corner follows.
        /// </summary>
        private void ExpandWhenIsShape(IShape child)
        {
            if (child == null)
                return;
            Avalonia.Rect crc = child.GetSceneRectangle();
            Avalonia.Point[] ps = GetScenePos(false);
            bool ischanged = false;
            const int gap = 1;
            if (ps[1].X - gap < crc.Right)
            {
                ps[1] = new Avalonia.Point(crc.Right + child.ToAttachElemEdgeDistance, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[1].X, ps[2].Y);
                ischanged = true;
            }
            if ( ps[2].Y - gap < crc.Bottom)
            {
                ps[2] = new Avalonia.Point(ps[2].X, crc.Bottom + child.ToAttachElemEdgeDistance);
                ps[3] = new Avalonia.Point(ps[3].X, ps[2].Y);
                ischanged = true;
            }
            // The new corners are recorded through UpdateBorderPoints only when an edge actually
            // moved.
            if(ischanged)
            Diagram.UpdateBorderPoints(this, ps);
        }
        private void ExpandWhenIsPort()
        {
        }
        public void MoveTo(Avalonia.Point centerPt,bool operCmd=true)
        {
            Avalonia.Point pre = GetCenterPoint();
            // A target coordinate of exactly 0 is treated as no move on that axis. Example: a
            // centre of (60,45) and a target of (100,0) give a delta of (40,0).
            double dx = centerPt.X == 0 ? 0 : centerPt.X - pre.X;
            double dy = centerPt.Y == 0 ? 0 : centerPt.Y - pre.Y;
            if (dx != 0 || dy != 0)
            {
                Avalonia.Point[] ps = new Avalonia.Point[Points.Length];
                for (int i = 0; i < Points.Length; i++)
                {
                    ps[i] = new Avalonia.Point(Points[i].X + dx, Points[i].Y + dy);
                }
                // The shifted raw points are recorded through UpdateBorderPoints when operCmd is
                // true, and otherwise assigned to Points without a record.
                if (operCmd)
                {
                    Diagram.UpdateBorderPoints(this, ps);
                }
                else
                {
                    Points = ps;
                }
            }
        }
        /// <summary>
        /// Moves the shape so its top-left corner lands on the scene point; on a diagram the move
        /// goes through UpdateBorderPoints, so it can be undone.
        /// </summary>
        public void SetLocation(Avalonia.Point sceneLocation)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps.Length == 0) return;
            // The scene left-top corner drives the delta. GeoToolkit.GetOffsetPoint applies it to
            // the scene points for the diagram, or to the raw Points when there is no diagram.
            var delta = new Avalonia.Point(sceneLocation.X - ps[0].X, sceneLocation.Y - ps[0].Y);
            if (delta.X == 0 && delta.Y == 0) return;
            if (Diagram != null)
                Diagram.UpdateBorderPoints(this, GeoToolkit.GetOffsetPoint(ps, delta));
            else
                Points = GeoToolkit.GetOffsetPoint(Points, delta);
        }
        public virtual bool AllowCreatElement(IElement trgElem)
        {
            return true;
        }
        public virtual bool AllowAttachBy(IShape srcShape)
        {
            return true;
        }
        public virtual bool AllowAttachTo(IShape trgShape)
        {
            return true;
        }
        /// <summary>
        /// Same as SetAttachID(attachID, borderPoints, true): recorded through the diagram.
        /// </summary>
        public void SetAttachID(string attachID, Avalonia.Point[] borderPoints)
        {
            SetAttachID(attachID, borderPoints, true);
        }
        /// <summary>
        /// With triggerBusiness the attach ID and border are recorded through the diagram.
        /// Otherwise the field and points are set silently, and the cached AttachElem is cleared.
        /// </summary>
        public void SetAttachID(string attachID, Avalonia.Point[] borderPoints, bool triggerBusiness)
        {
            // The old ID is read before either path changes it, so OnAttachIDChanged receives the
            // real previous value. The notification runs whenever the old or the new ID is
            // non-empty, including when they are equal.
            if (Diagram == null)
                return;
            string old = m_attachID;
            if (triggerBusiness)
            {
                Diagram.UpdateValue(this, "AttachID", attachID, false);
                if (!ExtendClass.IsEmpty<Point>(borderPoints))
                {
                    Diagram.UpdateBorderPoints(this, borderPoints);
                }
            }
            else
            {
                m_attachID = attachID;
                m_attachElem = null;
                if (!ExtendClass.IsEmpty<Point>(borderPoints))
                    AddBorderPoint(borderPoints, false);
            }
            //记录父节点发生变化
            if (!string.IsNullOrEmpty(old) || !string.IsNullOrEmpty(attachID))
            {
                OnAttachIDChanged(old, attachID);
            }
        }
        public virtual void OnAttachIDChanged(string oldAttachID, string newAttachID)
        {
            // The new parent, if it is a Shape, is told through OnAttachedBy. The diagram hears of
            // the change only when the IDs actually differ and at least one of them is non-empty.
            if (!string.IsNullOrEmpty(newAttachID) && Parent is Shape _shape)
            {
                _shape.OnAttachedBy(this);
            }
            if ((!string.IsNullOrEmpty(oldAttachID) || !string.IsNullOrEmpty(newAttachID)) &&oldAttachID != newAttachID)
                Diagram.OnAttachIDChanged(this, oldAttachID, newAttachID);
        }
        protected virtual void OnAttachedBy(IShape shape)
        {
        }
        protected override void BorderPointChanged(Avalonia.Point[] oldPs, Avalonia.Point[] newPs)
        {
            // After the base handling, the parent is grown when this shape's scene rectangle is no
            // longer inside the parent's, and the diagram is then asked to enlarge its own extent.
            base.BorderPointChanged(oldPs, newPs);
            if (AllowExpandParentWhenAttach && Parent is IShape p)
            {
                Avalonia.Rect prc = p.GetSceneRectangle();
                Avalonia.Rect rc = GetSceneRectangle();
                if (!prc.Contains(rc))
                    ExpandParentElement();
            }
            Diagram.ExpandDiagram();
        }
        /// <summary>
        /// Chooses where a port of the given half size sits on an edge: outside it, inside it or
        /// straddling it, depending on attachType; any other type is treated as outside. distance
        /// runs along the edge from its start corner. Returns EmptyPoint when the shape has no
        /// points.
        /// </summary>
        public Avalonia.Point GetAttachPortCenterPoint(IDiagram dgm, double distance, int borderNo, int halfWidth, int halfHeight, PortAttachType attachType)
        {
            Avalonia.Point[] points = GetScenePos(false);
            if (points.Length != 0)
            {
                switch (attachType)
                {
                    case PortAttachType.Out: return GetAttachPortCenterPointWhenOut(points, distance, borderNo, halfWidth, halfHeight);
                    case PortAttachType.Inner: return GetAttachPortCenterPointWhenInner(points, distance, borderNo, halfWidth, halfHeight);
                    case PortAttachType.Half: return GetAttachPortCenterPointWhenHalf(points, distance, borderNo, halfWidth, halfHeight);
                    default: return GetAttachPortCenterPointWhenOut(points, distance, borderNo, halfWidth, halfHeight);
                }
            }
            return ExtendClass.EmptyPoint;
        }
        /// <summary>
        /// Edge 0 measures from the left-top corner, edge 1 from right-top, edge 2 from left-bottom
        /// and edge 3 from left-top, moving the centre half a port away from the shape. Example:
        /// left-top (10,20), distance 30 and halfHeight 5 on edge 0 give (40,15). An unknown edge
        /// returns the first corner.
        /// </summary>
        protected virtual Avalonia.Point GetAttachPortCenterPointWhenOut(Avalonia.Point[] ps, double distance, int edgeIndex, int halfWidth, int halfHeight)
        {
            if (ps.Length == 4)
            {
                switch (edgeIndex)
                {
                    case 0: return new Avalonia.Point(ps[0].X + distance, ps[0].Y - halfHeight);
                    case 1: return new Avalonia.Point(ps[1].X + halfWidth, ps[1].Y + distance);
                    case 2: return new Avalonia.Point(ps[3].X + distance, ps[3].Y + halfHeight);
                    case 3: return new Avalonia.Point(ps[0].X - halfWidth, ps[0].Y + distance);
                    default: return ps[0];
                }
            }
            return ExtendClass.EmptyPoint;
        }
        /// <summary>
        /// Mirror of the outside case: the centre moves half a port into the shape. Example:
        /// left-top (10,20), distance 30 and halfHeight 5 on edge 0 give (40,25). Unlike the
        /// outside case, the point count is not checked here.
        /// </summary>
        protected virtual Avalonia.Point GetAttachPortCenterPointWhenInner(Avalonia.Point[] ps, double distance, int edgeIndex, int halfWidth, int halfHeight)
        {
            switch (edgeIndex)
            {
                case 0: return new Avalonia.Point(ps[0].X + distance, ps[0].Y + halfHeight);
                case 1: return new Avalonia.Point(ps[1].X - halfWidth, ps[1].Y + distance);
                case 2: return new Avalonia.Point(ps[3].X + distance, ps[3].Y - halfHeight);
                case 3: return new Avalonia.Point(ps[0].X + halfWidth, ps[0].Y + distance);
                default: return ps[0];
            }
        }
        /// <summary>
        /// The centre lies on the edge itself, so half of the port is inside and half outside;
        /// halfWidth and halfHeight are not used.
        /// </summary>
        protected virtual Avalonia.Point GetAttachPortCenterPointWhenHalf(Avalonia.Point[] ps, double distance, int edgeIndex, int halfWidth, int halfHeight)
        {
            switch (edgeIndex)
            {
                case 0: return new Avalonia.Point(ps[0].X + distance, ps[0].Y);
                case 1: return new Avalonia.Point(ps[1].X, ps[1].Y + distance);
                case 2: return new Avalonia.Point(ps[3].X + distance, ps[3].Y);
                case 3: return new Avalonia.Point(ps[0].X, ps[0].Y + distance);
                default: return ps[0];
            }
        }
        public void GetDistanceAndEgdeIndex(IDiagram dgm, Avalonia.Point point, out double distance, out int borderNo)
        {
            // Finds the nearest edge, projects the point onto it, clamps the projection to the
            // edge's extent and returns the rounded offset from the same start corner that port
            // placement uses. Example: on a top edge running from x 10 to 110, a point at x 130
            // clamps to 110, giving distance 100 on edge 0. An edge number outside 0 to 3 leaves
            // distance at 0.
            distance = 0;
            borderNo = 0;
            borderNo = GeoToolkit.GetNearestIndexWithShape(GetScenePos(false), point);
            Avalonia.Point[] sPos = GetScenePos(false);
            double detX = 0;
            double detY = 0;
            switch (borderNo)
            {
                case 0:
                    detX = point.X;
                    if (detX > sPos[1].X)
                        detX = sPos[1].X;
                    else if (detX < sPos[0].X)
                        detX = sPos[0].X;
                    distance = Convert.ToInt32(detX - sPos[0].X);
                    break;
                case 1: detY = point.Y;
                    if (detY < sPos[1].Y)
                        detY = sPos[1].Y;
                    else if (detY > sPos[2].Y)
                        detY = sPos[2].Y;
                    distance = Convert.ToInt32(detY - sPos[1].Y);
                    break;
                case 2:
                    detX = point.X;
                    if (detX > sPos[2].X)
                        detX = sPos[2].X;
                    else if (detX < sPos[3].X)
                        detX = sPos[3].X;
                    distance = Convert.ToInt32(detX - sPos[3].X);
                    break;
                case 3:
                    detY = point.Y;
                    if (detY < sPos[0].Y)
                        detY = sPos[0].Y;
                    else if (detY > sPos[3].Y)
                        detY = sPos[3].Y;
                    distance = Convert.ToInt32(detY - sPos[0].Y);
                    break;
            }
        }
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Writes the shape's entries after the base ones. The parent ID and positions are left
            // out of templates, and the flags are written only when they differ from their
            // defaults (fixedPoint and autoWrap when true, autoResize when false), so a reader
            // must treat a missing entry as the default.
            base.WriteValueTo(entities, isTemplate);
            if (!isTemplate && !string.IsNullOrEmpty(AttachID))
            {
                entities.Add(new EntityDefinition("attachID", AttachID));
            }
            if (AllowDoAttachIDSec && !string.IsNullOrEmpty(AttachIDSec))
            {
                entities.Add(new EntityDefinition("attachIDSec", AttachIDSec));
            }
            // The fill pattern is always written. The border pattern, and in templates the default
            // size, are written only for ShapeMeta and AloneText.
            EntityDefinition enti = new EntityDefinition("fillPattern", "fillPattern");
            FillPattern.WriteValueTo(enti.Entities, isTemplate);
            entities.Add(enti);
            var boo = this is ShapeMeta || this is MelveRel.DiagramMap.Core.Model.Text.AloneText;
            if (boo)
            {
                EntityDefinition enti1 = new EntityDefinition("borderPattern", "borderPattern");
                BorderPattern.WriteValueTo(enti1.Entities, isTemplate);
                entities.Add(enti1);
            }
            if (isTemplate & boo)
            {
                entities.Add(new EntityDefinition("defaultWidth", this.DefaultWidth.ToString()));
                entities.Add(new EntityDefinition("defaultHeight", this.DefaultHeight.ToString()));
            }
            if (!isTemplate)
            {
                // "rect" holds scene coordinates. For an attached shape, "rect2" also holds the
                // raw points relative to the parent, and ReadValueFrom reads back whichever entry
                // matches the presence of an attach ID.
                if(Points!=null&&Points.Length>0)
                    entities.Add(new EntityDefinition("rect", GetShapePointStrWhenWriteValue(GetScenePos(false))));
                if (!string.IsNullOrEmpty(AttachID) && Points != null)
                {
                    entities.Add(new EntityDefinition("rect2", GetShapePointStrWhenWriteValue(Points.ToArray())));
                }
                if (this is ShapeMeta || this is Model.Text.AloneText || (this is ITextMeta m && m.Index > 0))
                {
                    entities.Add(new EntityDefinition("index", this.Index.ToString()));
                }
            }
            if (UseFixedConnectionPoint)
                entities.Add(new EntityDefinition("fixedPoint", UseFixedConnectionPoint.ToString()));
            if (!AutoResize)
                entities.Add(new EntityDefinition("autoResize", AutoResize.ToString()));
            if (AutoWrap)
                entities.Add(new EntityDefinition("autoWrap", AutoWrap.ToString()));
            // "area" is written as "width,height" from GetAreaSize, for every non-template shape
            // except AttachText.
            if (!isTemplate&&!(this is MelveRel.DiagramMap.Core.Model.Text.AttachText))
            {
                Size si = GetAreaSize();
                entities.Add(new EntityDefinition("area", si.Width.ToString() + "," + si.Height.ToString()));
            }
        }
        protected virtual string GetShapePointStrWhenWriteValue(Avalonia.Point[] ps)
        {
            // Four points are saved as a rectangle string; any other count is saved as a list of
            // points.
            if (ps.Length == 4)
            {
                return GetRectString(ps);
            }
            else
            {
                return GetPointString(ps);
            }
        }
        private string GetRectString(Avalonia.Point[] ps)
        {
            // The format is "x,y,width,height", with the width taken from the top edge and the
            // height from the right edge. Example: corners (10,20), (110,20), (110,70), (10,70)
            // give "10,20,100,50".
            if (ps.Length == 0)
            {
                return "";
            }
            else
            {
                double width = ps[1].X - ps[0].X;
                double height = ps[2].Y - ps[1].Y;
                string str = ps[0].X.ToString() + "," + ps[0].Y.ToString() + "," + width.ToString() + "," + height.ToString();
                return str;
            }
        }
        private string GetPointString(Avalonia.Point[] ps)
        {
            // Each point becomes "x y", points are joined with commas, and the trailing comma is
            // cut. Example: (1,2) and (3,4) give "1 2,3 4"; no points give an empty string.
            string str = null;
            foreach (Avalonia.Point p in ps)
            {
                str += p.X.ToString() + " " + p.Y.ToString() + ",";
            }
            if (str != null)
                str = str.Substring(0, str.Length - 1);
            else
                str = "";
            return str;
        }
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // The attach ID is read before any position, so the right entry is chosen: "rect" in
            // scene coordinates for a top-level shape, "rect2" in parent-relative coordinates for
            // an attached one. The ID is assigned to the field directly, so no change notification
            // runs and the cached AttachElem is kept.
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "index", ed =>
            {
                int value = 0;
                // An index that fails to parse becomes 0.
                int.TryParse(ed.Value, out value);
                this.Index =value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "attachID", ed =>
            {
                m_attachID = ed.Value;
            }, true);
            CommonFun.ReadValueFrom(entities, "attachIDSec", ed =>
            {
                AttachIDSec = ed.Value;
            }, true);
            if (string.IsNullOrEmpty(m_attachID))
            {
                CommonFun.ReadValueFrom(entities, "rect", ed =>
                {
                    FormShapePointWhenReadValue(ed.Value);
                }, !isTemplate);
            }
            else
            {
                CommonFun.ReadValueFrom(entities, "rect2", ed =>
                {
                    FormShapePointWhenReadValue(ed.Value);
                }, !isTemplate);
            }
            CommonFun.ReadValueFrom(entities, "defaultWidth", ed =>
            {
                int value = this.DefaultWidth;
                int.TryParse(ed.Value, out value);
                this.DefaultWidth = value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "defaultHeight", ed =>
            {
                int value = this.DefaultHeight;
                int.TryParse(ed.Value, out value);
                this.DefaultHeight = value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "fillPattern", ed =>
            {
                FillPattern.ReadValueFrom(ed.Entities,isTemplate);
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "borderPattern", ed =>
            {
                BorderPattern.ReadValueFrom(ed.Entities,isTemplate);
            }, !isTemplate);
           
            // Each boolean flag falls back to false when its text does not parse.
            CommonFun.ReadValueFrom(entities, "fixedPoint", ed =>
            {
                bool value = false;
                bool.TryParse(ed.Value, out value);
                this.UseFixedConnectionPoint = value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "autoResize", ed =>
            {
                bool value = false;
                bool.TryParse(ed.Value, out value);
                AutoResize = value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "autoWrap", ed =>
            {
                bool value = false;
                bool.TryParse(ed.Value, out value);
                this.AutoWrap = value;
            }, !isTemplate);
            // Expects two integers as "width,height". A malformed pair, or a width or height that
            // is 0 or does not parse, leaves MinSize unchanged. Example: "20,30" sets 20 by 30.
            CommonFun.ReadValueFrom(entities, "minSize", ed =>
            {
                string[] ss = ed.Value.Split(',');
                if (ss.Length == 2)
                {
                    int width = 0;
                    int height = 0;
                    int.TryParse(ss[0], out width);
                    int.TryParse(ss[1], out height);
                    if (width != 0 && height != 0)
                    {
                        this.MinSize = new Size(width, height);
                    }
                }
            }, !isTemplate);
        }
        protected virtual void FormShapePointWhenReadValue(string str)
        {
            // Exactly four comma-separated parts are read as a rectangle and anything else as a
            // point list, matching the two formats GetShapePointStrWhenWriteValue writes.
            string[] ss = str.Split(',');
            if (ss.Length == 4)
            {
                FormPointsWhenFourPont(ss);
            }
            else
            {
                FormPointsWhenNoFourPoint(ss);
            }
        }
        private void FormPointsWhenFourPont(string[] ss)
        {
            double x = Convert.ToDouble(ss[0]);
            double y = Convert.ToDouble(ss[1]);
            double w = Convert.ToDouble(ss[2]);
            double h = Convert.ToDouble(ss[3]);
            Avalonia.Rect rc = new Avalonia.Rect(x, y, w, h);
            Avalonia.Point[] ps = GeoToolkit.GetPoints(rc);
            this.Points = ps;
        }
        private void FormPointsWhenNoFourPoint(string[] ss)
        {
            // Parts that do not split into exactly two space-separated values are skipped, and a
            // value that fails to parse becomes 0. Example: "1 2,3 4" gives (1,2) and (3,4).
            List<Avalonia.Point> cs = new List<Point>();
            foreach (string s in ss)
            {
                string[] ss2 = s.Split(' ');
                if (ss2.Length == 2)
                {
                    double x;
                    double.TryParse(ss2[0],out x);
                    double y;
                    double.TryParse(ss2[1],out y);
                    cs.Add(new Avalonia.Point(x, y));
                }
            }
            this.Points = cs.ToArray();
        }
        public override Avalonia.Point GetDistancePoint(int borderNo, double distance)
        {
            // Inverse of GetDistanceAndEgdeIndex: walks distance along the edge from its start
            // corner. Example: left-top (10,20), edge 0 and distance 30 give (40,20). No points,
            // or an unknown edge, gives (0,0).
            Avalonia.Point[] ps = GetScenePos(false);
            double x = 0;
            double y = 0;
            if (!ExtendClass.IsEmpty<Avalonia.Point>(ps))
            {
                switch (borderNo)
                {
                    case 0:
                        x = ps[0].X + distance;
                        y = ps[0].Y;
                        break;
                    case 2:
                        x = ps[3].X + distance;
                        y = ps[3].Y;
                        break;
                    case 1:
                        x = ps[1].X;
                        y = ps[1].Y + distance;
                        break;
                    case 3:
                        x = ps[0].X;
                        y = ps[0].Y + distance;
                        break;
                }
            }
            return new Avalonia.Point(x, y);
        }
        /// <summary>
        /// 获取传入点与最近边界点的距离
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetPointDistance(int borderNo, Point point)
        {
            // With fixed connection points the result is half the edge length, whatever the point,
            // so lines attach at the edge midpoint; a top edge 100 wide gives 50. Otherwise the
            // result is the point's offset from the edge's start corner, rounded. Unknown edge
            // numbers give 0.
            if (this.UseFixedConnectionPoint)
            {
                Avalonia.Point[] ps = GetScenePos(false);
                switch (borderNo)
                {
                    case 0: return Convert.ToInt32((ps[1].X - ps[0].X) / 2);
                    case 2: return Convert.ToInt32((ps[2].X - ps[3].X) / 2);
                    case 1: return Convert.ToInt32((ps[2].Y - ps[1].Y) / 2);
                    case 3: return Convert.ToInt32((ps[3].Y - ps[0].Y) / 2);
                }
            }
            else
            {
                Avalonia.Point[] ps = GetScenePos(false);
                if (ps.Length == 0)
                    return 0;
                switch (borderNo)
                {
                    case 0: return Convert.ToInt32(point.X - ps[0].X);
                    case 2: return Convert.ToInt32(point.X - ps[3].X);
                    case 1: return Convert.ToInt32(point.Y - ps[1].Y);
                    case 3: return Convert.ToInt32(point.Y - ps[0].Y);
                }
            }
            return 0;
        }
        /// <summary>
        /// 因为element类实现了多选图形移动图形时纠正移动距离的功能，这里重写的是增加了判断图形最小大小的功能
        /// 主要功能为移动图形时不能移动出画布
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="movEle"></param>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        public override Avalonia.Point CorrectMovedDeltaPoint(IDiagram dgm, Common.MovedElement movEle, Avalonia.Point deltaPoint)
        {
            // The base correction is computed in every case, but it is returned only when two or
            // more points are moving. With no moved points the whole shape moves and is kept from
            // crossing the canvas's left or top edge; with exactly one moved point a corner is
            // being dragged.
            var p = base.CorrectMovedDeltaPoint( dgm, movEle, deltaPoint);
            if (movEle.MovedPoints.Count == 0)
            {
                p = GetDeltaPtWhenOutOfCanvas(movEle, deltaPoint);
            }
            else if (movEle.MovedPoints.Count == 1)
            {
                // The lower limit is computed once per drag from the attached content, then
                // replaced by any non-empty rectangle the diagram reports from its attach shape;
                // this cast requires the diagram to be a Views.Diagram.
                if (m_optimalSize == ExtendClass.EmptySize)
                {
                    m_optimalSize = GetOptimalSize(OptimalSizeType.DragPoint, 0);
                    var r = ((Views.Diagram)Diagram).GetRectFromAttachShape();
                    if(r!=ExtendClass.EmptyRect)
                    {
                        m_optimalSize = r.Size;
                    }
                }
                // With both auto-resize and wrap on, the limit is recomputed on every move from
                // the prospective width.
                if (AutoResize && AutoWrap)
                {
                    m_optimalSize = GetOptimalSize(deltaPoint);
                }
                // The dragged corner is first kept on the canvas, and then the size limit is
                // applied against the original corner positions.
                p = GetDeltaPtWhenOutOfCanvas(movEle.MovedPoints[0].OriPoint, deltaPoint);
                p = GetDeltaPt(movEle, movEle.OrignalPoints, p);
            }
            return p;
        }
        private Avalonia.Point GetDeltaPtWhenOutOfCanvas(Avalonia.Point pt, Avalonia.Point deltaPt)
        {
            // Clamps the delta so that pt plus delta stays at or above 0 on each axis. Example: pt
            // (5,10) and delta (-8,3) give (-5,3). When nothing is clamped, the original delta is
            // returned.
            double dx = deltaPt.X;
            double dy = deltaPt.Y;
            if ((pt.X + deltaPt.X) < 0)
                dx = -pt.X;
            if ((pt.Y + deltaPt.Y) < 0)
                dy = -pt.Y;
            if (dx == deltaPt.X && dy == deltaPt.Y)
                return deltaPt;
            else
                return new Avalonia.Point(dx, dy);
        }

        /// <summary>
        /// 图形宽度 ，图形最小宽度>自然宽度>用户设置宽度
        /// 最小宽度：目前计算图形关联图形间的这度间距之和
        /// 自然宽度：根据图形内部文本动态调节
        /// </summary>
        /// <returns></returns>
        protected virtual Avalonia.Point GetDeltaPt(Common.MovedElement movEle, Avalonia.Point[] ps, Avalonia.Point deltaPt)
        {
            // Width and height come from the corners as they were when the drag began. For each
            // corner, only the directions that shrink the shape are clamped. Example: dragging the
            // right-bottom corner with w = 100, an optimal width of 80 and deltaX -30 gives 70 <
            // 80, so deltaX becomes 80 - 100 = -20.
            double w = ps[1].X - ps[0].X;
            double h = ps[2].Y - ps[1].Y;
            if (movEle.MovedPoints[0].Index == 0)
            {
                if (deltaPt.X > 0)
                {
                    if (w - deltaPt.X < m_optimalSize.Width)
                        deltaPt = new Avalonia.Point(w - m_optimalSize.Width, deltaPt.Y);
                }
                if (deltaPt.Y > 0)
                {
                    if (h - deltaPt.Y < m_optimalSize.Height)
                        deltaPt = new Avalonia.Point(deltaPt.X, h - m_optimalSize.Height);
                }
            }
            else if (movEle.MovedPoints[0].Index == 1)
            {
                if (deltaPt.X < 0)
                {
                    if ( w + deltaPt.X < m_optimalSize.Width)
                        deltaPt = new Avalonia.Point(m_optimalSize.Width-w,  deltaPt.Y);
                }
                if (deltaPt.Y > 0)
                {
                    if (h - deltaPt.Y < m_optimalSize.Height)
                        deltaPt = new Avalonia.Point(deltaPt.X, h - m_optimalSize.Height);
                }
            }
            else if (movEle.MovedPoints[0].Index == 2)
            {
                if (deltaPt.X < 0)
                {
                    if ( w + deltaPt.X < m_optimalSize.Width)
                        deltaPt = new Avalonia.Point(m_optimalSize.Width -w , deltaPt.Y);
                }
                if (deltaPt.Y < 0)
                {
                    if (h + deltaPt.Y < m_optimalSize.Height)
                        deltaPt = new Avalonia.Point(deltaPt.X, m_optimalSize.Height - h);
                }
            }
            else if (movEle.MovedPoints[0].Index == 3)
            {
                if (deltaPt.X > 0)
                {
                    if (w - deltaPt.X < m_optimalSize.Width)
                        deltaPt = new Avalonia.Point(w - m_optimalSize.Width, deltaPt.Y);
                }
                if (deltaPt.Y < 0)
                {
                    if (h + deltaPt.Y < m_optimalSize.Height)
                        deltaPt = new Avalonia.Point(deltaPt.X, m_optimalSize.Height - h);
                }
            }
            return deltaPt;
        }
        private Avalonia.Point GetDeltaPtWhenOutOfCanvas(Common.MovedElement movEle, Avalonia.Point deltaPt)
        {
            // The same clamp as the point overload, applied to the first original corner of the
            // moved element; with no original points the delta passes through unchanged.
            if ( ExtendClass.IsEmpty<Avalonia.Point>(movEle.OrignalPoints))
                return deltaPt;
            double dx = deltaPt.X;
            double dy = deltaPt.Y;
            Avalonia.Point pt = movEle.OrignalPoints[0];
            if ((pt.X + deltaPt.X) < 0)
                dx = -pt.X;
            if ((pt.Y + deltaPt.Y) < 0)
                dy = -pt.Y;
            if (dx == deltaPt.X && dy == deltaPt.Y)
                return deltaPt;
            else
                return new Avalonia.Point(dx, dy);
        }
        public override Avalonia.Point GetCenterPoint(IEndPoint ep)
        {
            // Every end point receives the rounded centre of the shape.
            return GetCenterPoint();
        }
        /// <summary>
        /// 获取传入点最近的边界序号
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetBorderNo(Avalonia.Point point)
        {
            // Returns -1 when there are no points, otherwise the nearest edge index from
            // GeoToolkit.
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps == null || ps.Length == 0)
                return -1;
            return GeoToolkit.GetNearestIndexWithShape(ps, point);
        }
        public override int GetBorderNo(IElement otherShape, Avalonia.Point point)
        {
            return GetBorderNo(point);
        }
        public override bool AllowConnLine(ILine line, bool asStart)
        {
            // A line may not end on this shape when it starts at one of this shape's own ports;
            // any other connection, and any start, is allowed.
            if (!asStart)
            {
                if (line.GetSourceElement() is Port p && p.Parent == this)
                    return false;
            }
            return true;
        }
        public void SetOptimalSize(SetSizeType type = SetSizeType.None)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps.Length == 0)
                return;
            // DragUp requests the DragUp size type, and every other type requests DragPoint. With
            // Do, the right and bottom edges are set to exactly the optimal size, growing or
            // shrinking; with other types they only grow. Example: left 10, right 60 and an
            // optimal width of 80 give 90 > 60, so the right edge moves to 90.
            bool reExpand = type == SetSizeType.Do;
            var optimType = type == SetSizeType.DragUp ? OptimalSizeType.DragUp : OptimalSizeType.DragPoint;
            Size minSz = GetOptimalSize(optimType);
            bool changed = false;
            if ((reExpand && ps[0].X + minSz.Width != ps[1].X) || (!reExpand && ps[0].X + minSz.Width > ps[1].X))//从小变大，或者强制变大，如果减小,需要强制调整
            {
                ps[1] = new Avalonia.Point(ps[0].X + minSz.Width, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[1].X, ps[2].Y);
                changed = true;
            }
            if ((reExpand && ps[1].Y + minSz.Height != ps[2].Y) || (!reExpand && ps[1].Y + minSz.Height > ps[2].Y))//从小变大，或者强制变大，如果减小需强制调整
            {
                ps[2] = new Avalonia.Point(ps[2].X, ps[1].Y + minSz.Height);
                ps[3] = new Avalonia.Point(ps[3].X, ps[2].Y);
                changed = true;
            }
            if (changed)
            {
                // All changes are grouped between BeginCommandSet and EndCommandSet. The parent
                // cascade runs only for Do, and the text metas of an ITextOper are repositioned,
                // with their formatted text cleared except for DocumentShape.
                Diagram.BeginCommandSet();
                Diagram.UpdateBorderPoints(this, ps);
                Shape shape = null;
                if (reExpand && (shape = Parent as Shape) != null) shape.ExpandShapeCascade(this);
                SetOptimalSizeComplete();
                if (this is ITextOper t)
                {
                    t.ResetAllTextMetasBorderPoints(Diagram, true);
                    if (!(t is DocumentShape))
                        t.TextMeta.FormattedText = null;
                }
                Diagram.EndCommandSet();
            }
        }
        protected virtual void SetOptimalSizeComplete()
        {

        }
        private enum DirectionType { None, Hor, Ver }
        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            // On a release over the optimal-size mark, the cached drag limit is cleared and the
            // shape is fitted with DragUp. ClickMark runs afterwards in every case; when the mark
            // is allowed and hit, it applies a forced Do fit inside a business operation.
            base.OnMouseUp(e);
            Avalonia.Rect rc = GetOptimalSizeSymbolRectangle(Diagram);
            Avalonia.Point p = Diagram.GetScenePtByDiagramPt(e.GetPosition((Views.Diagram)Diagram));
            if (rc.Contains(p))
            {
                m_optimalSize =ExtendClass.EmptySize;
                SetFormattedTextMaxSizeWhenDragUp();
                SetOptimalSize(SetSizeType.DragUp);
            }
            ClickMark(e);
        }
        protected virtual void SetFormattedTextMaxSizeWhenDragUp()
        {

        }
        private void ClickMark(PointerReleasedEventArgs e)
        {
            // Both marks are checked against the rectangles used to draw them, after the mouse
            // position is converted to scene coordinates; nothing happens without Update
            // permission.
            if ((Diagram.PermissionType & PermissionType.Update) == PermissionType.Update)
            {
                Avalonia.Point p = Diagram.GetMousePos(e);
                if (AllowDrawOptimalSizeMark())
                {
                    Avalonia.Rect rect = GetOptimalSizeSymbolRectangle(Diagram);
                    Avalonia.Point p1 = Diagram.GetScenePtByDiagramPt(p);
                    if (rect.Contains(p1))
                    {
                        Diagram.OnTriggerBusinessOperStart();
                        SetOptimalSize(SetSizeType.Do);
                        Diagram.OnTriggerBusinessOperEnd(TriggerBusinessOperType.Moving);
                    }
                }
                if (AllowDrawGotoSizeMark())
                {
                    Avalonia.Rect rect = GetGotoMarkRectangle(Diagram);
                    Avalonia.Point p1 = Diagram.GetScenePtByDiagramPt(p);
                    if (rect.Contains(p1))
                    {
                        Diagram.OnClickedGotoMark(this, p);
                    }
                }
            }
        }
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            // Only added names move attached elements, by the height of one line measured from the
            // first new name in the stereotype's font, times the number of names added. Example:
            // going from one to three names with a 14-unit line height gives 28. Removing names
            // does nothing here.
            if (newNames.Length > oldNames.Length)
            {
                if (Diagram != null)
                {
                    Size sz = Diagram.MeasureString(newNames[0], Stereotype.FontPattern.FontName, Stereotype.FontPattern.FontSize, double.PositiveInfinity, FontStyle.Normal);
                    AttachEleMoveWhenStereotypeNameChanged(sz.Height * (newNames.Length - oldNames.Length));
                }
            }
        }
        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {
            base.OnStereotypeVisTypeChanged(type);
            // When stereotype images are not allowed, the two image styles are replaced by their
            // icon counterparts and the replacement is recorded; OnlyShapeImage and the other
            // styles are left unchanged.
            if (!AllowStereotypeImageVis)
            {
                if (type == StereotypeVisibleStyle.ShapeImage)
                {
                    type = StereotypeVisibleStyle.Icon;
                    Diagram.UpdateValue(this, Stereotype, "VisibleStyle", type, false);
                }
                else if (type == StereotypeVisibleStyle.ShapeImageAndText)
                {
                    type = StereotypeVisibleStyle.IconAndText;
                    Diagram.UpdateValue(this, Stereotype, "VisibleStyle", type, false);
                }
            }
        }
        protected virtual void ResetSizeWhenStereotypeNameAndVisChanged()
        {
            // Only grows the shape: each axis is enlarged to the optimal size when AutoResize is
            // on, otherwise the current size is kept and nothing changes. Text metas, and
            // ShapeMeta shapes that must not change their border on text changes, are skipped.
            if (this is ITextMeta)
                return;
            if (this is ShapeMeta sm && !sm.AllowChangeBorderByTextChanged)
                return;
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps == null || ps.Length == 0)
                return;
            Size oldSize = new Size(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y);
            Size newSize;
            if (AutoResize)
                newSize = GetOptimalSize(OptimalSizeType.None);
            else
                newSize = new Size(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y);
            bool changed = false;
            if (ps[1].X - ps[0].X < newSize.Width)
            {
                ps[1] = new Avalonia.Point(ps[0].X + newSize.Width, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[1].X, ps[2].Y);
                changed = true;
            }
            if (ps[2].Y - ps[1].Y < newSize.Height)
            {
                ps[2] = new Avalonia.Point(ps[2].X, ps[1].Y + newSize.Height);
                ps[3] = new Avalonia.Point(ps[3].X, ps[2].Y);
                changed = true;
                SizeChangedWhenLoadCompleted(oldSize, newSize);
            }
            if (changed)
            {
                Diagram.UpdateBorderPoints(this, ps);
                SizeChangedWhenLoadCompleted(oldSize, newSize);
            }
        }
        protected virtual void SizeChangedWhenLoadCompleted(Size oldSz, Size newSz)
        {
        }
        protected virtual void AttachEleMoveWhenStereotypeNameChanged(double deltaY)
        {
        }
        private bool SizeIsEqual()
        {
            // Compares the current width and height with the natural size, passing a tolerance of
            // 1 to GeoToolkit.ValueIsEqual for each.
            Size sz = GetOptimalSize(OptimalSizeType.Nature);
            Avalonia.Point[] ps = GetScenePos(false);
            var r = GeoToolkit.ValueIsEqual(ps[1].X - ps[0].X, sz.Width, 1)
                && GeoToolkit.ValueIsEqual(ps[2].Y - ps[1].Y, sz.Height, 1);
            return r;
        }
        protected virtual int GetMainTextToTopDis()
        {
            IElement[] ports;
            // For ports on the top edge, returns the Y of the third point CommonFun.GetPoints
            // gives for them minus the shape's top, rounded; with no top ports the result is 0.
            ports = GetAttachElement().Where(s => s is IPort p && p.BorderNo == 0).ToArray();
            if (ports.Length != 0)
            {
                Avalonia.Point[] ps = CommonFun.GetPoints(ports);
                Avalonia.Point[] points = GetScenePos(false);
                double dis = ps[2].Y - points[1].Y;
                if (dis == 0)
                    return 0;
                else
                    return Convert.ToInt32(dis);
            }
            else
                return 0;
        }
        protected virtual int GetMainTextToLeftDis(int compartID)
        {
            // The first left-edge port decides the inset: half a port size when it straddles the
            // edge, a full port size when it sits inside, and 0 when it is outside or absent.
            Port port = GetAttachElement().FirstOrDefault(s => s is Port && (s as Port).BorderNo == 3) as Port;
            if (port != null)
            {
                if (port.PortAttachType == PortAttachType.Half)
                {
                    return ConstantDefine.PortSize / 2;
                }
                else if (port.PortAttachType == PortAttachType.Inner)
                {
                    return ConstantDefine.PortSize;
                }
            }
            return 0;
        }
        protected virtual int GetMainTextToRightDis(int compartID)
        {
            // Same rule for the right edge; GetOptimalSizeSymbolRectangle uses it to keep the size
            // mark clear of right-edge ports.
            IPort port = GetAttachElement().FirstOrDefault(s => s is Port && (s as Port).BorderNo == 1) as IPort;
            if (port != null)
            {
                if (port.PortAttachType == PortAttachType.Half)
                {
                    return ConstantDefine.PortSize / 2;
                }
                else if (port.PortAttachType == PortAttachType.Inner)
                {
                    return ConstantDefine.PortSize;
                }
            }
            return 0;
        }
        protected virtual int GetToBottomDis()
        {
            IElement[] ports;
            // Only input ports on the bottom edge count. The result is how far the shape's bottom
            // lies below the second point CommonFun.GetPoints gives for them, rounded and never
            // negative.
            ports = GetAttachElement().Where(s => s is Port p && p.ArrowType == ArrowType.Input && p.BorderNo == 2).ToArray();
            if (ports.Length != 0)
            {
                Avalonia.Point[] ps = CommonFun.GetPoints(ports);
                Avalonia.Point[] points = GetScenePos(false);
                double dis = points[2].Y - ps[1].Y;
                if (dis <= 0)
                    return 0;
                else
                    return Convert.ToInt32(dis);
            }
            else
                return 0;
        }
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Business updates are dispatched by their UpdateType code, and codes not handled here
            // go to the base class. For the first code, only exactly one item is accepted, and
            // only the text "1" turns the flag on.
            if (content.UpdateType == 18)
            {
                if (dgm != null && content.Items.Count == 1)
                {
                    bool value = content.Items[0].Text == "1";
                    dgm.UpdateValue(this, "UseFixedConnectionPoint", value, false);
                }
            }
            else if (content.UpdateType == 19)
            {
                LayoutPort(dgm, content);
            }
            else if (content.UpdateType == 22)
            {
                LayoutTopBottomPort(dgm, content);
            }
            else if (content.UpdateType == 54)
            {
                LayoutPortByIndex(dgm, content);
            }
            else if (content.UpdateType == 27)
            {
                UpdateDashStyle(dgm, content);
            }
            else if (content.UpdateType == 48)
            {
                UpdateFillColor(dgm, content);
            }
            else if (content.UpdateType == 49)
            {
                UpdateIsFill(dgm, content);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }
        private void LayoutPort(IDiagram dgm, BusinessUpdateContent content)
        {
            // Nothing happens when there are no items or no diagram.
            if (content.Items.Count == 0)
                return;
            if (dgm != null)
            {
                LayoutPortWhenHaveDgm(dgm, content.Items);
            }
        }
        private void LayoutPortWhenHaveDgm(IDiagram dgm, List<PropertyItem> items)
        {
            // New ports are placed before deleted ones are removed, so ports about to be deleted
            // still count as occupied positions during placement. An empty shape gets a plain
            // grid, while a shape with ports reuses the free slots between them.
            List<PropertyItem> cs = items.Where(s => s.OperType == OperType.Add).ToList();
            if (cs.Count > 0)
            {
                List<Port> ps = GetAttachElement<Port>();
                if (ps.Count == 0)
                {
                    LayoutPortWhenHaveDgmWhenNoPort(dgm, cs);
                }
                else
                {
                    LayoutPortWhenHaveDgmWhenHavePort(dgm, cs, ps);
                }
            }
            var dels = items.Where(s => s.OperType == OperType.Delete).ToArray();
            if (dels.Length != 0)
            {
                DeletePort(dgm, dels);
            }
        }
        private void LayoutPortWhenHaveDgmWhenNoPort(IDiagram dgm, List<PropertyItem> items)
        {
            // Capacity is the number of slots per edge times two sides, each edge holding (length
            // - P) / (2P) slots, truncated, where P is the port size. Example: with P 10, a 90 by
            // 50 shape holds 4 columns and 2 rows, so (4 + 2) x 2 = 12 ports; 15 items grow the
            // shape for the 3 extra.
            int portCount = items.Count;
            Avalonia.Point[] ps = GetScenePos(false);
            double oldWidth = ps[1].X - ps[0].X;
            double oldHeight = ps[2].Y - ps[1].Y;
            int columnCount = 0;
            if (AllowTopBottomLayoutPort)
                columnCount = (int)((oldWidth - ConstantDefine.PortSize) / (ConstantDefine.PortSize + ConstantDefine.PortSize));
            int rowCount = 0;
            if (AllowLeftRightLayoutPort)
                rowCount = (int)((oldHeight - ConstantDefine.PortSize) / (ConstantDefine.PortSize + ConstantDefine.PortSize));
            if ((columnCount + rowCount) * 2 < portCount)
            {
                ExtendShape(portCount - (columnCount + rowCount) * 2);
            }
            //由于设置图形大小后坐标已改变
            ps = GetScenePos(false);
            // Top and bottom rows are filled first. Each placement call removes the items it used,
            // so the side columns receive only what is left.
            if (AllowTopBottomLayoutPort)
            {
                CreatePortDirectionIsHor(ps, items);
            }
            if (items.Count > 0 && AllowLeftRightLayoutPort)
            {
                CreatePortDirectionIsVer(ps, items);
            }
        }
        private void CreatePortDirectionIsHor(Avalonia.Point[] ps, List<PropertyItem> items)
        {
            // Rows start 1.5 port sizes in from the left corner, centred half a port outside the
            // top edge; the remainder then goes half a port outside the bottom edge.
            double tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            double tmpY = ps[0].Y - ConstantDefine.PortSize / 2;
            CreatePortHor(ps, tmpCenterX, tmpY, items);
            if (items.Count > 0)
            {
                tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                tmpY = ps[3].Y + ConstantDefine.PortSize / 2;
                CreatePortHor(ps, tmpCenterX, tmpY, items);
            }
        }
        private void CreatePortHor(Avalonia.Point[] ps, double centerX, double y, List<PropertyItem> items)
        {
            // Places ports every 2 port sizes while the centre is left of the right edge, stopping
            // early when the items run out. Used items are removed only after the loop, so the
            // running index stays valid.
            List<PropertyItem> createdItems = new List<PropertyItem>();
            int index = 0;
            while (centerX < ps[1].X)
            {
                CreatePort(items[index], new Avalonia.Point(centerX, y));
                createdItems.Add(items[index]);
                index++;
                if (index >= items.Count)
                {
                    break;
                }
                centerX += ConstantDefine.PortSize + ConstantDefine.PortSize;
            }
            foreach (PropertyItem tmp in createdItems)
            {
                items.Remove(tmp);
            }
        }
        private void CreatePortDirectionIsVer(Avalonia.Point[] ps, List<PropertyItem> items)
        {
            // Columns start 1.5 port sizes below the top, first on the left side and then half a
            // port outside the right edge.
            double centerX = ps[0].X - ConstantDefine.PortSize;
            double centerY = ps[0].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            CreatePortVer(ps, centerX, centerY, items);
            if (items.Count > 0)
            {
                centerX = ps[1].X + ConstantDefine.PortSize / 2;
                centerY = ps[1].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                CreatePortVer(ps, centerX, centerY, items);
            }
        }
        private void CreatePortVer(Avalonia.Point[] ps, double x, double y, List<PropertyItem> items)
        {
            // Vertical counterpart of CreatePortHor: placement stops when the centre reaches the
            // bottom edge or the items run out.
            List<PropertyItem> createdItems = new List<PropertyItem>();
            int index = 0;
            while (y < ps[3].Y)
            {
                CreatePort(items[index], new Avalonia.Point(x, y));
                createdItems.Add(items[index]);
                index++;
                if (index >= items.Count)
                {
                    break;
                }
                y += ConstantDefine.PortSize + ConstantDefine.PortSize;
            }
            foreach (PropertyItem tmp in createdItems)
            {
                items.Remove(tmp);
            }
        }
        private void CreatePort(PropertyItem item, Avalonia.Point pt)
        {
            // Items without a type are skipped.
            if (string.IsNullOrEmpty(item.TypeID))//业务类中有目录项，通过目录项再去和图形映射
                return;
            // The port is created through the diagram as a child of this shape, carrying the
            // item's name, text, type and, when present, its business ID.
            ShapeCreatingParam param = new ShapeCreatingParam(null,item.Name,item.Text, item.TypeID,pt){AttachID=ID};
            if (!string.IsNullOrEmpty(item.BusinessID))
                param.InitProperty.Add("BusinessID",item.BusinessID);
            IElement[] creatings = Diagram.CreateShapeElement(param);
            PortTrace port;
            if (creatings.Length > 0 && (port=creatings[0] as PortTrace) != null)
            {
                // For a PortTrace result, image types "1", "2" and "3" map to Input, Output and
                // Both, any other value except "0" maps to None, and the chosen arrow type is
                // recorded.
                if (!string.IsNullOrEmpty(item.ImgageTypeID) && item.ImgageTypeID != "0")
                {
                    ArrowType arrowType = ArrowType.None;
                    if (item.ImgageTypeID == "1")
                        arrowType = ArrowType.Input;
                    else if (item.ImgageTypeID == "2")
                        arrowType = ArrowType.Output;
                    else if (item.ImgageTypeID == "3")
                        arrowType = ArrowType.Both;
                    Diagram.UpdateValue(port, "ArrowType", arrowType, false);
                }
            }
        }
        private void ExtendShape(int portCount)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            // The shape grows by half of P + n x 2P along one axis: to the right when top and
            // bottom rows are allowed, otherwise downward. Example: with P 10 and n = 3 the value
            // is 70, so the growth is 35.
            int height = ConstantDefine.PortSize + portCount * (ConstantDefine.PortSize + ConstantDefine.PortSize);
            bool isHor = false;
            if (AllowTopBottomLayoutPort)
            {
                ps[1] = new Avalonia.Point(ps[1].X + height / 2, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[1].X, ps[2].Y);
                isHor = true;
            }
            else
            {
                ps[2] = new Avalonia.Point(ps[2].X, ps[2].Y + height / 2);
                ps[3] = new Avalonia.Point(ps[3].X, ps[2].Y);
                isHor = false;
            }
            // When the shape itself is a port, AllowChangeBorderNo is set to false before the
            // resize and again after it.
            Port port = this as Port;
            if (port != null)
                port.AllowChangeBorderNo = false;//之前只是根据边确定了下来，没有确定距离，而边的距离有变，需要调整之前的距离，需要标记退出
            Diagram.UpdateBorderPoints((BaseElement)this, ps);
            if (port != null)
                port.AllowChangeBorderNo = false;
            //由于拉长，坐标的变化需要重新设置port的fixdistance值
            List<Port> shapes = GetAttachElement<Port>().Where(s => isHor ? s.BorderNo == 1 : s.BorderNo == 2).ToList();
            // Ports on the edge that moved, the right edge for horizontal growth or the bottom for
            // vertical, have their text points cleared.
            foreach (Port x in shapes)
            {
                x.ClearTextPoints(true);
            }
            // A port shape then widens itself around itself and each of its ancestors through
            // ExpandShapeCascade.
            Port self = this as Port;
            if (self != null)
            {
                self.ExpandShapeCascade(self);
            }
        }
        private void LayoutPortWhenHaveDgmWhenHavePort(IDiagram dgm, List<PropertyItem> items, List<Port> ports)//边界的前几个索引个数相同，然后在设置大小，然后布局，防止调整大小后数量不一致
        {
            // One pass fills the free slots. If items remain, the shape grows by their count, the
            // port list is refreshed to include the new ports, and a second pass places what it
            // can.
            LayoutPortWhenHaveDgmWhenHavePort(items, ports);
            if (items.Count > 0)
            {
                ExtendShape(items.Count);
                ports = GetAttachElement<Port>();
                LayoutPortWhenHaveDgmWhenHavePort(items, ports);
            }
        }
        private void LayoutPortWhenHaveDgmWhenHavePort(List<PropertyItem> items, List<Port> ports)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            List<Avalonia.Rect> rcs = new List<Avalonia.Rect>();
            // Occupied rectangles are captured once at the start, so ports created during this
            // pass are not obstacles for later slots in it.
            ports.ForEach(s => { rcs.Add(s.GetSceneRectangle()); }); //图符是点形状，但却是矩形图形，所以直接用矩形看有无相交，这样就不用通过边是第几边了
            if (AllowTopBottomLayoutPort)
            {
                CreatePortDirectionIsHorWhenHavePort(ps, items, rcs);
            }
            if (items.Count > 0 && AllowLeftRightLayoutPort)
            {
                CreatePortDirectionIsVerWhenHavePort(ps, items, rcs);
            }
        }

        private void CreatePortDirectionIsHorWhenHavePort(Avalonia.Point[] ps, List<PropertyItem> items, List<Avalonia.Rect> rcs)
        {
            double tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            double tmpY = ps[0].Y - ConstantDefine.PortSize / 2;
            CreatPortHorWhenHavePort(ps, tmpCenterX, tmpY, items, rcs);
            if (items.Count > 0)
            {
                tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                tmpY = ps[3].Y + ConstantDefine.PortSize / 2;
                CreatPortHorWhenHavePort(ps, tmpCenterX, tmpY, items, rcs);
            }
        }
        private void CreatePortDirectionIsVerWhenHavePort(Avalonia.Point[] ps, List<PropertyItem> items, List<Avalonia.Rect> rcs)
        {
            double tmpCenterX = ps[0].X - ConstantDefine.PortSize / 2;
            double tmpCenterY = ps[0].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            CreatePortVerWhenHavePort(ps, tmpCenterX, tmpCenterY, items, rcs);
            if (items.Count > 0)
            {                       
                tmpCenterX = ps[1].X + ConstantDefine.PortSize / 2;
                tmpCenterY = ps[1].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                CreatePortVerWhenHavePort(ps, tmpCenterX, tmpCenterY, items, rcs);
            }
        }
        private void CreatPortHorWhenHavePort(Avalonia.Point[] ps, double x, double y, List<PropertyItem> items, List<Avalonia.Rect> rcs)
        {
            List<PropertyItem> createdItems = new List<PropertyItem>();
            int index = 0;
            // Walks slots every 2 port sizes while the slot's far side stays left of the right
            // edge. A slot that overlaps an existing port moves x to that port's right minus half
            // a port, so the next step lands past it. If the slot after that also collides within
            // two port sizes of the edge, the row ends.
            while (x + ConstantDefine.PortSize < ps[1].X)
            {
                Avalonia.Rect rect = new Avalonia.Rect(x, y, ConstantDefine.PortSize, ConstantDefine.PortSize);
                var rect2 = CrossRect(rect, rcs);
                if (rect2 != ExtendClass.EmptyRect)//如果相交，第一步先在相交矩形右边放置第二个图符中心点，第二步然后再布点放置
                {
                    double tmp = rect2.Right + ConstantDefine.PortSize;
                    x = rect2.Right - ConstantDefine.PortSize/2;
                    rect = new Avalonia.Rect(tmp, y, ConstantDefine.PortSize, ConstantDefine.PortSize);
                    rect2 = CrossRect(rect, rcs);
                    if (rect2 != ExtendClass.EmptyRect && rect2.Right + 2*ConstantDefine.PortSize >= ps[1].X)
                        break;
                }
                else
                {
                    CreatePort(items[index], new Avalonia.Point(x, y));
                    createdItems.Add(items[index]);
                    index++;
                    if (index >= items.Count)
                    {
                        break;
                    }
                }
                x += ConstantDefine.PortSize + ConstantDefine.PortSize;
            }
            foreach (PropertyItem tmp in createdItems)
            {
                items.Remove(tmp);
            }
        }
        private void CreatePortVerWhenHavePort(Avalonia.Point[] ps, double x, double y, List<PropertyItem> items, List<Avalonia.Rect> rcs)
        {
            List<PropertyItem> createdItems = new List<PropertyItem>();
            int index = 0;
            // Vertical counterpart of CreatPortHorWhenHavePort, measured against the bottom edge.
            while (y + ConstantDefine.PortSize < ps[3].Y)
            {
                Avalonia.Rect rect = new Avalonia.Rect(x, y, ConstantDefine.PortSize, ConstantDefine.PortSize);
                var rect2 = CrossRect(rect, rcs);
                if (rect2 != ExtendClass.EmptyRect)
                {
                    y = rect2.Bottom - ConstantDefine.PortSize / 2;
                    double tmp = rect2.Bottom + ConstantDefine.PortSize;        
                    rect = new Avalonia.Rect(x, tmp, ConstantDefine.PortSize, ConstantDefine.PortSize);
                    rect2 = CrossRect(rect, rcs);
                    if (rect2 != ExtendClass.EmptyRect && rect2.Bottom+2*ConstantDefine.PortSize >= ps[2].Y)
                        break;
                }
                else
                {
                    CreatePort(items[index], new Avalonia.Point(x, y));
                    createdItems.Add(items[index]);
                    index++;
                    if (index >= items.Count)
                    {
                        break;
                    }
                }
                y += ConstantDefine.PortSize + ConstantDefine.PortSize;
            }
            foreach (PropertyItem tmp in createdItems)
            {
                items.Remove(tmp);
            }
        }
        private Avalonia.Rect CrossRect(Avalonia.Rect rc, List<Avalonia.Rect> rcs)
        {
            // Returns the first occupied rectangle that intersects rc, or EmptyRect when the slot
            // is free.
            foreach (Avalonia.Rect rc2 in rcs)
            {
                if (rc2.Intersects(rc))
                {
                    return rc2;
                }
            }
            return ExtendClass.EmptyRect;
        }
        private void LayoutTopBottomPort(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items.Count == 0)
                return;
            if (dgm != null)
            {
                LayoutTopBottomPortWhenHaveDgm(dgm, content.Items);
            }
        }
        private void LayoutTopBottomPortWhenHaveDgm(IDiagram dgm, List<PropertyItem> items)
        {
            // Added items with image type "1" go on the top edge and "2" on the bottom edge, while
            // other added items are ignored. Deletions run afterwards.
            List<PropertyItem> cs = items.Where(s => s.OperType == OperType.Add).ToList();
            if (cs.Count > 0)
            {
                var dics = cs.Where(s => s.ImgageTypeID == "1").ToArray();
                if (dics.Length != 0)
                    CreatTopBottomPorts(dgm, dics, true);
                var outs = cs.Where(s => s.ImgageTypeID == "2").ToArray();
                if (outs.Length != 0)
                    CreatTopBottomPorts(dgm, outs, false);
            }
            var dels = items.Where(s => s.OperType == OperType.Delete).ToArray();
            if (dels.Length != 0)
            {
                DeletePort(dgm, dels);
            }
        }
        private void CreatTopBottomPorts(IDiagram dgm, PropertyItem[] items, bool isTop)
        {
            // Ports already on the same edge are obstacles. If the row fills before the items run
            // out, the right edge grows by 2 port sizes per remaining item, right-edge ports clear
            // their text points, and the rest continue along the widened row without overlap
            // checks.
            Avalonia.Point[] ps = GetScenePos(false);
            double tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            double tmpY = isTop ? ps[0].Y - ConstantDefine.PortSize / 2 : ps[3].Y + ConstantDefine.PortSize / 2;
            int index = 0;
            List<Port> ports = GetAttachElement<Port>().Where(s => isTop ? s.BorderNo == 0 : s.BorderNo == 2).ToList();
            List<Avalonia.Rect> rcs = new List<Avalonia.Rect>();
            ports.ForEach(s => { rcs.Add(s.GetSceneRectangle()); });
            List<PropertyItem> creatings = new List<PropertyItem>();
            while (tmpCenterX < ps[1].X)//超过宽度，在一行上就不能再布点了
            {
                Avalonia.Rect rect = new Avalonia.Rect(tmpCenterX, tmpY, ConstantDefine.PortSize, ConstantDefine.PortSize);
                var rect2 = CrossRect(rect, rcs);
                if (rect2 != ExtendClass.EmptyRect)
                {
                    tmpCenterX = rect2.Right - ConstantDefine.PortSize / 2;
                }
                else
                {
                    CreatePort(items[index], new Avalonia.Point(tmpCenterX, tmpY));
                    creatings.Add(items[index]);
                    index++;
                    if (index >= items.Length)
                    {
                        break;
                    }
                }
                tmpCenterX += ConstantDefine.PortSize + ConstantDefine.PortSize;
            }
            if (items.Length - index > 0)
            {
                // Example: with P 10 and 3 items left, the shape widens by 60.
                int append = (items.Length - index) * (ConstantDefine.PortSize + ConstantDefine.PortSize);
                ps[1] = new Avalonia.Point(ps[1].X + append, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[1].X, ps[2].Y);
                Diagram.UpdateBorderPoints(this, ps);
                List<Port> shapes = GetAttachElement<Port>().Where(s => s.BorderNo == 1).ToList();
                foreach (Port s in shapes)
                    s.ClearTextPoints(true);
                ps = GetScenePos(false);
                while (tmpCenterX < ps[1].X)//超过宽度，在一行上就不能再布点了
                {
                    CreatePort(items[index], new Avalonia.Point(tmpCenterX, tmpY));
                    creatings.Add(items[index]);
                    index++;
                    if (index >= items.Length)
                    {
                        break;
                    }
                    tmpCenterX += ConstantDefine.PortSize + ConstantDefine.PortSize;
                }
            }
        }
        private void LayoutPortByIndex(IDiagram dgm, BusinessUpdateContent content)//参考工作节点调整port位置
        {
            // Items are sorted onto edges by their FixedText, then placed either next to existing
            // ports or on empty edges.
            if (content.Items.Count == 0)
                return;
            List<PropertyItem> items = content.Items;
            if (dgm != null)
            {
                List<PropertyItem>[] cs = SplitPropertyItemByImageIndex(items);
                //主要分下：当前是否存在port
                List<Port> ports = GetAttachElement<Port>();
                if (ports.Count > 0)
                {
                    LayoutPortByIndexWhenExistPort(dgm, cs, ports);
                }
                else
                {
                    LayoutPortByIndexWhenNoExistPort(dgm, cs);
                }
            }
        }
        private List<PropertyItem>[] SplitPropertyItemByImageIndex(List<PropertyItem> items)//按照方向把虚拟域port位置参数分割成4部分
        {
            List<PropertyItem> topOut = new List<PropertyItem>();
            List<PropertyItem> rightIn = new List<PropertyItem>();
            List<PropertyItem> bottomIn = new List<PropertyItem>();
            List<PropertyItem> leftOut = new List<PropertyItem>();
            foreach (PropertyItem item in items)
            {
                // FixedText "0" to "3" selects top, right, bottom and left, and other values are
                // dropped.
                if (item.FixedText == "0")
                    topOut.Add(item);
                else if (item.FixedText == "1")
                    rightIn.Add(item);
                else if (item.FixedText == "2")
                    bottomIn.Add(item);
                else if (item.FixedText == "3")
                    leftOut.Add(item);
            }
            // A port shape folds the groups for the two edges perpendicular to its own edge into
            // its edge's group. A port on the top edge, for example, takes the right and left
            // items on top, while bottom items stay on the bottom.
            if (this is Port)//port只能布置当前stencil的方向入方向节点
            {
                switch ((this as Port).BorderNo)
                {
                    case 0:
                        if (rightIn.Count > 0)
                        {
                            topOut.AddRange(rightIn);
                            rightIn.Clear();
                        }
                        if (leftOut.Count > 0)
                        {
                            topOut.AddRange(leftOut);
                            leftOut.Clear();
                        }
                        break;
                    case 1:
                        if (topOut.Count > 0)
                        {
                            rightIn.AddRange(topOut);
                            topOut.Clear();
                        }
                        if (bottomIn.Count > 0)
                        {
                            rightIn.AddRange(bottomIn);
                            bottomIn.Clear();
                        }
                        break;
                    case 2:
                        if (rightIn.Count > 0)
                        {
                            bottomIn.AddRange(rightIn);
                            rightIn.Clear();
                        }
                        if (leftOut.Count > 0)
                        {
                            bottomIn.AddRange(leftOut);
                            leftOut.Clear();
                        }
                        break;
                    case 3:
                        if (topOut.Count > 0)
                        {
                            leftOut.AddRange(topOut);
                            topOut.Clear();
                        }
                        if (bottomIn.Count > 0)
                        {
                            leftOut.AddRange(bottomIn);
                            bottomIn.Clear();
                        }
                        break;
                }
            }
            return new List<PropertyItem>[] { topOut, rightIn, bottomIn, leftOut };
        }
        private void LayoutPortByIndexWhenNoExistPort(IDiagram dgm, List<PropertyItem>[] itemss)
        {
            // Placement order is top, bottom, right, left; the array order is top, right, bottom,
            // left.
            CreateTopBottmPorts(dgm, itemss[0].ToArray(), true);
            CreateTopBottmPorts(dgm, itemss[2].ToArray(), false);
            CreateLeftRightPorts(dgm, itemss[1].ToArray(), false);
            CreateLeftRightPorts(dgm, itemss[3].ToArray(), true);
        }
        private void CreateLeftRightPorts(IDiagram dgm, PropertyItem[] items, bool isLeft)
        {
            if (items.Length == 0)
                return;
            // Ports sit one unit inside the left or right edge, starting 1.5 port sizes below the
            // top and spaced 2 port sizes apart. Before each port, ExpandParent makes sure the
            // bottom reaches 1.5 port sizes past its centre. Example: with P 10 and top 0, the
            // first centre is at y 15 and the bottom must reach 30.
            Avalonia.Point[] ps = GetScenePos(false);
            double tmpX = isLeft ? ps[0].X + 1 : ps[1].X - 1;
            double tmpCenterY = ps[0].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            int borderNo = isLeft ? 3 : 1;
            for (int i = 0; i < items.Length; i++)
            {
                ExpandParent(dgm, this, borderNo, tmpCenterY + ConstantDefine.PortSize + ConstantDefine.PortSize / 2, false);
                CreatePort(items[i], new Avalonia.Point(tmpX, tmpCenterY));
                tmpCenterY += ConstantDefine.PortSize * 2;
            }

        }
        private void CreateTopBottmPorts(IDiagram dgm, PropertyItem[] items, bool isTop)
        {
            if (items.Length == 0)
                return;
            // Same scheme for the top and bottom edges, one unit inside, growing the right edge.
            Avalonia.Point[] ps = GetScenePos(false);
            double tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
            double tmpY = isTop ? ps[0].Y + 1 : ps[3].Y - 1;
            int borderNo = isTop ? 0 : 2;
            for (int i = 0; i < items.Length; i++)
            {
                ExpandParent(dgm, this, borderNo, tmpCenterX + ConstantDefine.PortSize + ConstantDefine.PortSize / 2, true);
                CreatePort(items[i], new Avalonia.Point(tmpCenterX, tmpY));
                tmpCenterX += ConstantDefine.PortSize * 2;
            }
        }
        //场景坐标
        private void ExpandParent(IDiagram dgm, IShape shape, int index, double value, bool isHor)
        {
            // Pushes the given shape's right edge (isHor) or bottom edge out to value and
            // remembers the growth as delta. A port is resized without changing its edge number;
            // other shapes go through UpdateBorderPoints.
            double delta = 0;
            Avalonia.Point[] ps = shape.GetScenePos(false);
            if (isHor)
            {
                if (ps[1].X < value)
                {
                    delta = value - ps[1].X;
                    ps[1] = ps[1].WithX(value);
                    ps[2] = ps[2].WithX(value);
                }
            }
            else
            {
                if (ps[3].Y < value)
                {
                    delta = value - ps[3].Y;
                    ps[3] = ps[3].WithY(value);
                    ps[2] = ps[2].WithY(value);
                }
            }
            if (delta != 0)
            {
                if (shape is Port p)
                {
                    p.SetBorderPontsNoChangeBorderNo(ps);
                }
                else
                {
                    dgm.UpdateBorderPoints(shape, ps);
                }
            }
            // When the grown shape is attached, the parent's ports on the same edge that lie
            // beyond its left-top are slid along by delta. The parent is then grown in turn if
            // those ports now reach past its right or bottom. index is replaced by this shape's
            // own edge number when this shape is a port.
            if (shape.Parent is IShape parent)
            {
                if (this is Port p)
                    index = p.BorderNo;
                List<Port> ports = parent.GetAttachElement<Port>().Where(s => s.BorderNo == index).ToList();//会同时有多个port改变位置，记录至沿着边方向排序好的集合中
                if (ports.Count > 0)
                {
                    if (index == 0 || index == 2)//port所在parent的锚点所在边个方位不同，index等于0有上下,index等于1表示左右
                    {
                        RevisePoint(dgm, shape, ports, delta, () => new ElementXComparer(),
                            port => { return port.GetScenePos(false)[0].X > ps[0].X; });
                    }
                    else
                    {
                        RevisePoint(dgm, shape, ports, delta, () => new ElementYComparer(),
                            port => { return port.GetScenePos(false)[0].Y > ps[0].Y; });
                    }
                }
                //最近一端是Port时，另一端是图形，当port坐标改变，要检测图形是否能满足当前port的改变值，如果不满足，需要扩大图形面积，如果是另一个port则没有必要，因为main本身就能包含它
                bool isCheckParent = true;
                double otherValue = 0;
                IElement[] portElems = ports.ToArray();
                ps = CommonFun.GetPoints(portElems);
                Avalonia.Point[] mainPs = parent.GetScenePos(false);
                if (isHor)
                {
                    otherValue = mainPs[1].X;
                    isCheckParent = ps[1].X > otherValue;
                }
                else
                {
                    otherValue = mainPs[3].Y;
                    isCheckParent = ps[3].Y > otherValue;
                }
                // The recursion passes the parent's old edge plus delta, so each level grows by
                // the same amount.
                if(isCheckParent)
                {
                    ExpandParent( dgm, parent, index, otherValue + delta, isHor);
                }
            }
        }
        private void RevisePoint(IDiagram dgm, IShape shape, List<Port> ports, double deltaValue, Func<System.Collections.Generic.Comparer<IShape>> func, Func<Port, bool> valueCompare)
        {
            // Ports are sorted first with the comparer func supplies. Each port other than the one
            // that grew, and accepted by valueCompare, gets its Distance raised by deltaValue; its
            // lines then drop their cached end positions, and lines with key points are revised.
            ports.Sort(func());
            foreach (Port port in ports)
            {
                //如果port是新创建的，当port没有入真正的形状数据驱动时，是不需要调整的
                if (port != shape && valueCompare(port))
                {
                    dgm.UpdateValue(port, "Distance", port.Distance + deltaValue, false);
                    foreach (ILine l in port.GetLines())//出现这种情况时，需要在连接时立即创建好坏点，因为目前之前需要创建好连接线
                    {
                        l.ClearEndPointPosition();
                        if (l.GetKeyPoints().Length != 0)//如果有坏点，需要重新创建坏点
                        {
                            l.ReviseLine();
                        }
                    }
                }
            }
        }

        private void LayoutPortByIndexWhenExistPort(IDiagram dgm, List<PropertyItem>[] itemss, List<Port> existPorts)
        {
            // Placement order here is top, bottom, left, right.
            CreateTopBottmPorts(dgm, itemss, existPorts, true);
            CreateTopBottmPorts(dgm, itemss, existPorts, false);
            CreateLeftRightPorts(dgm, itemss, existPorts, true);
            CreateLeftRightPorts(dgm, itemss, existPorts, false);
        }
        private void CreateTopBottmPorts(IDiagram dgm, List<PropertyItem>[] itemss, List<Port> existPorts, bool isTop)
        {
            // With no existing ports on the edge, this falls back to the plain placement.
            // Otherwise the row starts half a port inside the edge, and each centre is pushed past
            // overlapping ports by AllCreatePort before the shape grows and the port is created.
            List<PropertyItem> items = isTop ? itemss[0] : itemss[2];
            if (items.Count == 0)
                return;
            Avalonia.Point[] ps = GetScenePos(false);
            List<Avalonia.Rect> rcs = new List<Avalonia.Rect>();
            int borderNo = isTop ? 0 : 2;
            existPorts.Where(s => s.BorderNo == borderNo).ToList().ForEach(s => rcs.Add(s.GetSceneRectangle()));
            if (rcs.Count == 0)//无相交
            {
                CreateTopBottmPorts(dgm, items.ToArray(), isTop);
            }
            else//有相交
            {
                double tmpCenterX = ps[0].X + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                double tmpY = isTop ? ps[0].Y + ConstantDefine.PortSize / 2 : ps[2].Y - ConstantDefine.PortSize / 2;
                for (int i = 0; i < items.Count; i++)
                {
                    double v1 = tmpCenterX - ConstantDefine.PortSize / 2;
                    double v2 = tmpCenterX + ConstantDefine.PortSize / 2;
                    tmpCenterX = AllCreatePort(rcs, v1, v2, tmpCenterX, true);
                    ExpandParent(dgm, this, borderNo, tmpCenterX + ConstantDefine.PortSize + ConstantDefine.PortSize / 2, true);
                    CreatePort(items[i], new Avalonia.Point(tmpCenterX, tmpY));
                    tmpCenterX += ConstantDefine.PortSize * 2;
                }
            }
        }
        private void CreateLeftRightPorts(IDiagram dgm, List<PropertyItem>[] itemss, List<Port> existPorts, bool isLeft)
        {
            // Vertical counterpart of the existing-port top and bottom placement, starting half a
            // port inside the left or right edge.
            List<PropertyItem> items = isLeft ? itemss[3] : itemss[1];
            if (items.Count == 0)
                return;
            Avalonia.Point[] ps = GetScenePos(false);
            List<Avalonia.Rect> rcs = new List<Avalonia.Rect>();
            int borderNo = isLeft ? 3 : 1;
            existPorts.Where(s => s.BorderNo == borderNo).ToList().ForEach(s => rcs.Add(s.GetSceneRectangle()));
            if (rcs.Count == 0)//无相交
            {
                CreateLeftRightPorts(dgm, items.ToArray(), isLeft);
            }
            else//有相交
            {
                double tmpX = isLeft ? ps[0].X + ConstantDefine.PortSize / 2 : ps[1].X - ConstantDefine.PortSize / 2;
                double tmpCenterY = ps[0].Y + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                for (int i = 0; i < items.Count; i++)
                {
                    double v1 = tmpCenterY - ConstantDefine.PortSize / 2;
                    double v2 = tmpCenterY + ConstantDefine.PortSize / 2;
                    tmpCenterY = AllCreatePort(rcs, v1, v2, tmpCenterY, false);
                    ExpandParent(dgm, this, borderNo, tmpCenterY + ConstantDefine.PortSize + ConstantDefine.PortSize / 2, false);
                    CreatePort(items[i], new Avalonia.Point(tmpX, tmpCenterY));
                    tmpCenterY += ConstantDefine.PortSize * 2;
                }
            }
        }
        //如果有包围矩形和port共存的情况，此时port已有，但是带入的port布置，需要预留出空间来，防止布置port覆盖了port，目前做法是有相交重复布置的port，目前间距离来看
        //就是port的间距
        private double AllCreatePort(List<Avalonia.Rect> list, double v1, double v2, double v, bool isHor)
        {
            // Treats v1 to v2 as the slot's span on the axis. When it overlaps any existing
            // rectangle, v moves to 1.5 port sizes past that rectangle's far side, and the test
            // repeats until nothing overlaps. Example: with P 10, v 15 spans 10 to 20; a port
            // covering 12 to 22 moves v to 37, spanning 32 to 42, which is returned if that span
            // is free.
            double oldV = v;
            foreach (Avalonia.Rect rc in list)
            {
                if (isHor)
                {
                    if (v1 < rc.Right && v2 > rc.Left)
                    {
                        v = rc.Right +  ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                        break;
                    }
                }
                else
                {
                    if (v1 < rc.Bottom && v2 > rc.Top)
                    {
                        v = rc.Bottom + ConstantDefine.PortSize + ConstantDefine.PortSize / 2;
                        break;
                    }
                }
            }
            if (v != -1 && v != oldV)
            {
                v1 = v - ConstantDefine.PortSize / 2;
                v2 = v + ConstantDefine.PortSize / 2;
                v = AllCreatePort(list, v1, v2, v, isHor);
            }
            return v;
        }
        private void UpdateDashStyle(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items.Count == 0)
                return;
            PropertyItem item = content.Items[0];
            // Text "0" means solid and anything else dashed. With a diagram the change is
            // recorded; otherwise it is set directly.
            LineDashStyle style = item.Text=="0"? LineDashStyle.Solid : LineDashStyle.Dash;
            if (dgm != null)
                dgm.UpdateValue(this, BorderPattern, "DashStyle", style, false);
            else
                BorderPattern.DashStyle = style;
        }
        private void UpdateFillColor(IDiagram dgm, BusinessUpdateContent content)
        {
            // The text is parsed as a packed ARGB value for Color.FromUInt32 and applied to both
            // fill colours, giving a single-colour fill; missing or unparsable text gives 0.
            // Example: 4294901760, which is 0xFFFF0000, is opaque red.
            uint cor = 0;
            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
                uint.TryParse(content.Items[0].Text, out cor);
            Avalonia.Media.Color c = Avalonia.Media.Color.FromUInt32(cor);
            if (dgm == null)
            {
                FillPattern.FillColor1 = c;
                FillPattern.FillColor2 = c;
            }
            else
            {
                dgm.UpdateValue(this, FillPattern, new string[] { "FillColor1", "FillColor2" }, new object[] { c, c }, false);
            }
        }
        private void UpdateIsFill(Interface.IDiagram dgm, Common.BusinessUpdateContent content)
        {
            // Missing text keeps the default 1, so fill stays on, while "0" turns it off. Text
            // that does not parse also gives 0, because TryParse writes 0 on failure.
            int isFill = 1;
            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
                int.TryParse(content.Items[0].Text, out isFill);
            bool value = isFill != 0;
            if (dgm == null)
            {
                FillPattern.IsFill = value;
            }
            else
            {
                dgm.UpdateValue(this, FillPattern, "IsFill", value, false);
            }
        }
        private void DeletePort(IDiagram dgm, PropertyItem[] items)
        {
            // Gathers every attached port whose BusinessID matches any item's, then removes all of
            // them in one diagram call.
            List<Port> ports = new List<Port>();
            foreach (PropertyItem item in items)
            {
                IEnumerable<Port> ps = GetAttachElement<Port>().Where(s => s.BusinessID == item.BusinessID);
                if (ps != null && ps.Count() > 0)
                    ports.AddRange(ps);
            }
            dgm.RemoveElement(ports.ToArray());
        }
        public virtual Avalonia.Point[] GetRevisePoint(Point[] ps)
        {
            return ps;
        }
        public void SetFixConnPoint(bool fixedPoint)
        {
            // The flag is recorded, and when it is turned on, each connected line is told to fix
            // its end point on this shape. Turning it off leaves the lines as they are.
            Diagram.UpdateValue(this, "UseFixedConnectionPoint", fixedPoint, false);
            if (fixedPoint)
            {
                foreach (IEndPoint ep in EndPoints)
                {
                    ep.Line.SetUseFixedConnectionPoint(ep);
                }
            }
        }
        public override void MoveElement(double deltaX, double deltaY)
        {
            // Shifts the scene corners by the delta and records them; a zero delta records
            // nothing.
            if(deltaX!=0||deltaY!=0)
            {
                Avalonia.Point[] ps = GetScenePos(false);
                for (int i = 0; i < ps.Length; i++)
                {
                    ps[i] = new Avalonia.Point(ps[i].X + deltaX, ps[i].Y + deltaY);
                }
                Diagram.UpdateBorderPoints(this, ps);
            }
        }
        public virtual bool AllowSplitLine(ILine line)
        {
            return true;
        }
        public virtual bool AllowCopyMapElement(IDiagram dgm, IShape[] shapes)
        {
            return true;
        }
        /// <summary>
        /// 如果切换泳道时，切换时需要同步切换子图形的父连接点位置
        /// </summary>
        public virtual void OnAttachElementPositionChanged(IShape childShape)
        {

        }
        /// <summary>
        /// These setters record the change on the pattern object through the diagram rather than
        /// assigning it.
        /// </summary>
        public void SetFillColor1(Avalonia.Media.Color c1)
        {
            Diagram.UpdateValue(this, FillPattern, "FillColor1", c1, false);
        }
        public void SetFillColor2(Avalonia.Media.Color c2)
        {
            Diagram.UpdateValue(this, FillPattern, "FillColor2", c2, false);
        }
        public Avalonia.Media.Color GetFillColor1()
        {
            return FillPattern.FillColor1;
        }
        public Avalonia.Media.Color GetFillColor2()
        {
            return FillPattern.FillColor2;
        }
        public void SetIsFillColor(bool isFill)
        {
            Diagram.UpdateValue(this, FillPattern, "IsFill", isFill, false);
        }
        public bool GetIsFillColor()
        {
            return FillPattern.IsFill;
        }
        public void SetBorderColor(Avalonia.Media.Color borderColor)
        {
            Diagram.UpdateValue(this, BorderPattern, "LineColor", borderColor, false);
        }
        public void SetLineWidth(int lineWidth)
        {
            Diagram.UpdateValue(this, BorderPattern, "LineWidth", lineWidth, false);
        }

        public void SetAutoResize(bool autoSize)
        {
            // The flag is recorded only when it changes, but the follow-up always runs for true.
            // AloneText resets its border, the shape grows to its optimal size, and ShapeMeta text
            // metas are repositioned and reformatted, centred, to their width and height.
            if(AutoResize!=autoSize)
            Diagram.UpdateValue(this, "AutoResize", autoSize, false);
            if (autoSize)
            {
                if (this is MelveRel.DiagramMap.Core.Model.Text.AloneText t)
                {
                    t.ResetFormBorderPoints(true);
                }
                SetOptimalSize();
                if (this is ShapeMeta sm)
                {
                    sm.ResetAllTextMetasBorderPoints(Diagram, true);
                    foreach (ITextMeta tm in sm.GetAllTextMeta())
                    {
                        var ps = tm.GetScenePos(false);
                        tm.SetFormattedText(ps[1].X - ps[0].X, ps[2].Y - ps[0].Y, Avalonia.Media.TextAlignment.Center);
                    }
                }
            }
        }

        public void SetAutowords(bool isWrap)
        {
            // Turning wrap off grows the shape to its optimal size. In both directions, ShapeMeta
            // text metas are repositioned and reformatted.
            if(AutoWrap!=isWrap)
            Diagram.UpdateValue(this, "AutoWrap", isWrap, false);
            if (!isWrap)
            {
                if (this is MelveRel.DiagramMap.Core.Model.Text.AloneText t)
                {
                    t.ResetFormBorderPoints(true);
                }
                SetOptimalSize();
            }
            if (this is ShapeMeta sm)
            {
                sm.ResetAllTextMetasBorderPoints(Diagram, true);
                foreach (ITextMeta tm in sm.GetAllTextMeta())
                {
                    var ps = tm.GetScenePos(false);
                    tm.SetFormattedText(ps[1].X - ps[0].X, ps[2].Y - ps[0].Y, Avalonia.Media.TextAlignment.Center);
                }
            }
        }

        public void SetFixedConnPoint(bool fixConn)
        {
            Diagram.UpdateValue(this, "UseFixedConnectionPoint", fixConn, false);
        }
        public void SetBorderStyle(Avalonia.Media.DashStyle style)
        {
            // Compares against the stored dash style converted by CommonFun.GetDashStyle, so an
            // equal style records nothing.
            if(style != CommonFun.GetDashStyle(BorderPattern.DashStyle ))
            Diagram.UpdateValue(this, BorderPattern, "DashStyle", style, false);
        }
        public virtual void AttachedWhenCreatedElement(IShape creatingShape)
        {

        }
        public virtual bool AllowAttachIDSec(IShape shape)
        {
            return false;
        }
        public override bool DeletingElement(IElement[] eles)
        {
            // General lines on this shape have their generalization layout undone on the diagram
            // before the base deletion runs.
            foreach (ILine l in GetLines())
            {
                if (l.IsGenLine)
                {
                    ((Views.Diagram)Diagram).UnGeneralizationLayout(l);
                }
            }
            return base.DeletingElement(eles);
        }
        public override void UndoCommand(ICommand cmd)
        {
            // After undo or redo, the end points of every descendant are cleared.
            base.UndoCommand(cmd);
            ReseAttachElemsEndPoint();
        }
        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
            ReseAttachElemsEndPoint();
        }
        /// <summary>
        /// 由于图形撤销和重做时会引起线移动需要重新正在连线的端点位置和循环的领域内的连线也会乱，所以需要重置
        /// </summary>
        private void ReseAttachElemsEndPoint()
        {
            // Sets every end point of each descendant to EmptyPoint, with false as the second
            // argument.
            var shapes = GetAttachAllElement();
            foreach (IShape s in shapes)
            {
                foreach (IEndPoint ep in s.EndPoints)
                {
                    ep.SetPoint(ExtendClass.EmptyPoint, false);
                }
            }
        }
        public override double ReviseMoveDistaneWhenIncOrDecSpace(Interface.IElement[] movElems, double deltaValue, bool isVer)
        {
            // Delegates the spacing distance to the parent's hook, which returns it unchanged by
            // default; a shape without a parent keeps the value.
            var self = AttachElem as Shape;
            if (self != null)
            {
                var dis = self.ReviseMoveDistaneWhenIncOrDecSpaceNotifyParent(movElems, this, deltaValue, isVer);
                return dis;
            }else
            return deltaValue;
        }
        public virtual double ReviseMoveDistaneWhenIncOrDecSpaceNotifyParent(Interface.IElement[] movElems, Interface.IElement attachElem, double deltaValue, bool isVer)
        {
            return deltaValue;
        }
        /// <summary>
        /// 跟随父图形调整而调整的图形，该方法被docunemtshape使用到
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="deltaPoint"></param>
        public override void IncOrDecSpaceCompleted(Common.MovedElement mov, Interface.IElement[] eles, Avalonia.Point deltaPoint)
        {
            // After the base handling, the parent is notified with this shape as the child.
            base.IncOrDecSpaceCompleted(mov, eles, deltaPoint);
            var p = AttachElem as Shape;
            if (p != null)
            {
                p.IncOrDecSpaceCompletedNotfiyParent(eles, this);
            }
        }
        public virtual void IncOrDecSpaceCompletedNotfiyParent(Interface.IElement[] eles, Interface.IElement childElem)
        {
        }
        public virtual List<Interface.IShape> GetDragPointControlRangeElements()
        {
            // By default the range is the direct children.
            return GetAttachElement();
        }
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            // Clears the drag limit, so the next corner drag recomputes it.
            m_optimalSize = ExtendClass.EmptySize;
        }
        public virtual AttachType GetAttachTypeWhenNoAloneExist()
        {
            return AttachType.None;
        }
    }
}
