/*
 * Models a port that sits on one side of another element. BorderNo picks the side (0 top, 1 right,
 * 2 bottom, 3 left, as the drawing offsets show) and Distance picks the position along that side.
 * While AttachID is set, the four corners are rebuilt on each request from the attached element
 * through GetAttachPos, not read from stored points. Moves and resizes pass through SetBorderPos,
 * AddBorderPoint and BorderPointChanged; these turn a new center into Distance and BorderNo and
 * write the results through the diagram. Drawing adds a half circle for the text at index 1 and a
 * circle for the text at index 2, and text rectangles are placed from the same side number.
 * Several side-dependent paths use the opposite side, (BorderNo + 2) % 4, when the port hangs on a
 * Canvas. WriteValueTo persists the state as named entities and ReadValueFrom restores it.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using System.Dynamic;
using Avalonia.Media.TextFormatting;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using static MelveRel.DiagramMap.Core.Common.EntityDefinition;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// While AttachID is set, the source of truth is m_borderNo, m_distance and the default size,
    /// and the stored Points are refreshed copies written by ClearPoints followed by
    /// AddBorderPoint.
    /// </summary>
    public class Port : BaseMetaClass, IPort
    {
        /// <summary>
        /// Created on first access of EndPointPostionInfer and reused after that.
        /// </summary>
        IElementEndPointPositionInfer m_creatingInfer;

        /// <summary>
        /// The setter only stores the value and does not notify the diagram. BorderPointChanged
        /// routes changes through Diagram.UpdateValue("DefaultWidth") when the diagram must record
        /// them. GetAttachPos halves this value with integer division, so an odd width such as 15
        /// gives a half width of 7.
        /// </summary>
        public override int DefaultWidth
        {
            get { return m_width; }
            set {
                if (m_width != value)
                {
                    m_width = value;
                }
            }
        }
        public override int DefaultHeight
        {
            get { return m_height; }
            set {
                if (m_height != value)
                {
                    m_height = value;
                }
            }
        }
        /// <summary>
        /// The field is assigned before anything else runs, so RotateWidthHeight, OnBorderNoChanged
        /// and the Canvas notification all read the new side. While an undo command is running,
        /// only the width/height rotation does work, because OnBorderNoChanged returns at once in
        /// that state.
        /// </summary>
        public int BorderNo
        {
            get { return m_borderNo; }
            set
            {
                if (m_borderNo != value)
                {
                    int oldBorderNo = m_borderNo;
                    m_borderNo = value;
                    if (Diagram != null && Diagram.IsOperatingUndoCommand)
                    {
                        // Rotation happens only during undo and only for ports whose PortPinType
                        // is not None, so the port's orientation follows the restored side.
                        if (PortPinType != PortPinType.None)
                            RotateWidthHeight();
                    }
                    OnBorderNoChanged(oldBorderNo, m_borderNo);
                    if (Parent is Canvas c)
                        c.AttachPortBorderNoChanged(this);
                }
                // This block sits outside the change check. Assigning 0 re-lays out the parent's
                // texts and resizes the parent even when BorderNo was already 0, and the parent is
                // used as an IShape here.
                if (m_borderNo == 0 && Parent is ITextOper t)
                {
                    t.ResetAllTextMetasBorderPoints(Diagram, true);
                    ((IShape)t).SetOptimalSize(SetSizeType.None);
                }
            }
        }
        /// <summary>
        /// Offset along the current side. It is handed to the attached element's
        /// GetAttachPortCenterPoint, which turns it into a center point. The setter stores it
        /// without notifying the diagram.
        /// </summary>
        public double Distance
        {
            get { return m_distance; }
            set
            {
                if (m_distance != value)
                {
                    m_distance = value;
                }
            }
        }
        public PortType PortType
        {
            get; set;
        }
        public PortAttachType PortAttachType
        {
            get; set;
        }
        public virtual bool AllowSelectedPoint => false;
        /// <summary>
        /// Governs the half circle for the index 1 text. The index 2 layout also reads it: the
        /// circle can sit centered only when this marker is hidden or has no text and no lines are
        /// connected.
        /// </summary>
        public bool VisibleInputPort
        {
            get { return m_visInputPort; }
            set {
                if (m_visInputPort != value)
                {
                    m_visInputPort = value;
                }
            }
        }
        /// <summary>
        /// Governs the circle for the index 2 text. The half-circle layout reads it the same way to
        /// choose between its centered and offset positions.
        /// </summary>
        public bool VisibleOutputPort 
        {
            get { return m_visOutputPort; }
            set
            {
                if (m_visOutputPort != value)
                {
                    m_visOutputPort = value;
                }
            }
        }

        /// <summary>
        /// When true, Draw overlays both diagonals of the port, each clipped to the ellipse that
        /// fits the port bounds.
        /// </summary>
        public bool AllowCrossMark
        {
            get { return m_cross; }
            set { m_cross = value; }
        }

        /// <summary>
        /// Lazily creates one PortInfer bound to this port and returns that instance on every later
        /// call.
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (m_creatingInfer == null)
                    m_creatingInfer = new PortInfer(this);

                return m_creatingInfer;
            }
        }

        /// <summary>
        /// Same lazy pattern for the crossing helper, stored in m_crossInfer.
        /// </summary>
        public override ICrossInfor CrossInfer
        {
            get
            {
                if (m_crossInfer == null)
                    m_crossInfer = new PortCrossInfer(this);

                return m_crossInfer;
            }
        }

        /// <summary>
        /// Width and height both start at ConstantDefine.PortSize, the same value the constructor
        /// uses for MinSize.
        /// </summary>
        int m_width = ConstantDefine.PortSize;
        int m_height = ConstantDefine.PortSize;
        int m_borderNo = 0;
        double m_distance = 0;
        bool m_visInputPort = true;
        bool m_visOutputPort = true;
        /// <summary>
        /// These three fields set the marker geometry. m_radius is the radius of the circle or arc
        /// (6). m_optimalDis is the stem length out from the side (30). m_skewDis is the sideways
        /// shift (20) used when both markers or connected lines need room.
        /// </summary>
        int m_radius = 6;
        int m_optimalDis = 30;
        int m_skewDis = 20;
        ICrossInfor m_crossInfer = null;
        /// <summary>
        /// SetBorderPontsNoChangeBorderNo sets this to false only around one UpdateBorderPoints
        /// call, so BorderPointChanged then re-measures the distance on the current side instead of
        /// choosing a new one.
        /// </summary>
        bool m_changeBorderNo = true;


        public ArrowType ArrowType { get; set; } = ArrowType.None;

        /// <summary>
        /// Any value other than None makes the BorderNo setter rotate width and height during undo,
        /// and makes WriteValueTo emit portWHPinType.
        /// </summary>
        public virtual PortPinType PortPinType { get; set; } = PortPinType.None;
        public bool AllowChangeBorderNo { get; set; } = true;
        /// <summary>
        /// True by default. It routes stereotype, constraint, tag value, name and marker texts to
        /// the port-specific placement below. Update types 262144 and 262145 turn it off.
        /// </summary>
        public bool IsSimplePort { get; set; } = true;

        bool m_cross = false;//线条是否形成十字交叉

        /// <summary>
        /// Turns off the grid snapping, layout, goto marks, main marks and text-driven resizing
        /// that general shapes use. It keeps point moves enabled and sets the minimum size to one
        /// PortSize square.
        /// </summary>
        public Port()
        {
            AllowAlignByGrid = false;   //不能吸附到网格上
            AllowPointMove = true;          //可以修改端点位置
            VisibleOptimalSize = false;
            AllowGotoMark = false;//不显示GoRight等标记
            AllowExpandParentWhenAttach = false;
            VisibleRightMainMark = false;
            VisibleLeftMainMark = false;
            AllowChangeBorderByTextChanged = false;//文本自动变化时不同步大小
            AllowLayout = false;
            AllowDoAttachIDSec = false;
            MinSize = new Size(ConstantDefine.PortSize, ConstantDefine.PortSize);
        }

        #region draw
        /// <summary>
        /// The base draws the body first, then the markers are drawn against the side. On a Canvas
        /// the side is flipped, so BorderNo 1 becomes (1 + 2) % 4 = 3 and the markers face the
        /// other way.
        /// </summary>
        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            base.Draw(graphics, dgm);
            int i = BorderNo;
            if (AttachElem is Canvas)
                i = (i + 2) % 4;

            // Each marker method returns without drawing when its text is missing or empty, so a
            // visibility flag set to true does not by itself produce a marker.
            if (VisibleInputPort)
                DrawHalfCircle(graphics, dgm, i);
            if (VisibleOutputPort)
                DrawCircle(graphics, dgm, i);
            if (AllowCrossMark)
                DrawLineCrossMark(graphics, dgm);
        }

        /// <summary>
        /// Only PortType.Rectangle keeps the base outline. Every other port type draws its outline
        /// as the ellipse inside the bounding rectangle of the screen points.
        /// </summary>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            if (PortType == PortType.Rectangle)
                base.DrawBorder(context, dgm, screenPs);
            else {
                Rect rc = GeoToolkit.GetRect(screenPs);
                context.DrawEllipse(null, BorderPattern.Pen, rc);
            }
        }
        /// <summary>
        /// Fill follows the same rule as the border: the base fill for rectangles, and an ellipse
        /// filled with FillPattern's brush otherwise.
        /// </summary>
        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            if (PortType == PortType.Rectangle)
                base.FillShape(context, dgm, screenPs);
            else
            {
                var rc = GeoToolkit.GetRect(screenPs);
                context.DrawEllipse(FillPattern.FillBrush, null, rc);
            }
        }
        /// <summary>
        /// Draws the index 1 marker, which needs a text with Index 1, UpdateTypeID 0 and non-empty
        /// text. The side-specific helper computes a stem and a marker center in scene coordinates.
        /// Both are converted with the diagram's scene-to-diagram mappings before drawing, so zoom
        /// and scroll apply to the marker as well.
        /// </summary>
        void DrawHalfCircle(DrawingContext graphics, IDiagram dgm,int borderNo)
        {
            var txts = GetAllTextMeta().ToArray();
            var m = (from s in txts where ((AttachText)s).Index == 1 && s.UpdateTypeID == 0 select s).FirstOrDefault();
            if (m == null || string.IsNullOrEmpty(m.Text))
                return;

            Point cirPt = ExtendClass.EmptyPoint;
            Point lineP1 = ExtendClass.EmptyPoint;
            Point lineP2 = ExtendClass.EmptyPoint;
            Point centerPt = GetCenterPoint();
            Point[] scenePs = GetScenePos(false);
            // A side outside 0..3 leaves all three points at ExtendClass.EmptyPoint.
            switch (borderNo)
            {
                case 0:
                    GetLineHalfCirclePtWhenEdge0(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 1:
                    GetLineHalfCirclePtWhenEdge1(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 2:
                    GetLineHalfCirclePtWhenEdge2(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 3:
                    GetLineHalfCirclePtWhenEdge3(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
            }

            // The marker's bounding square is 2 * m_radius = 12 units wide, centered on cirPt.
            Rect rc = new Rect(cirPt.X - m_radius, cirPt.Y - m_radius, m_radius * 2, m_radius * 2);

            DrawArc(graphics, dgm.GetDiagramRectangle(rc), borderNo);
            Point dp1 = dgm.GetDiagramPtByScenePt(lineP1);
            Point dp2 = dgm.GetDiagramPtByScenePt(lineP2);

            graphics.DrawLine(BorderPattern.Pen, dp1, dp2);
        }
        /// <summary>
        /// Draws an arc between two adjacent corners of rc, with radii equal to half the rectangle
        /// size. For a 12 by 12 square the corners are 12 apart and the radius is 6, so the arc is
        /// a half circle spanning that edge. The edge is the top for side 0, right for 1, bottom
        /// for 2 and left for 3.
        /// </summary>
        void DrawArc(DrawingContext graphics, Rect rc, int borderNo)
        {
            Point p1 = ExtendClass.EmptyPoint;
            Point p2 = ExtendClass.EmptyPoint;
            switch (borderNo)
            {
                case 0:
                    p1 = rc.TopLeft;
                    p2 = rc.TopRight;
                    break;
                case 1:
                    p1 = rc.TopRight;
                    p2 = rc.BottomRight;
                    break;
                case 2:
                    p1 = rc.BottomRight;
                    p2 = rc.BottomLeft;
                    break;
                case 3:
                    p1 = rc.BottomLeft;
                    p2 = rc.TopLeft;
                    break;
            }
            // Any other side keeps p1 at EmptyPoint, and the arc is skipped.
            if (p1 != ExtendClass.EmptyPoint)
            {
                ExtendClass.DrawArc(graphics, BorderPattern.Pen, p1, p2, rc.Size / 2, false, SweepDirection.CounterClockwise);
            }
        }
        /// <summary>
        /// Top side. The centered layout runs a stem from the middle of the top edge straight up
        /// m_optimalDis. For center (100,100) and height 10 the stem runs from (100,95) to
        /// (100,70), and the marker center is (100,70). The offset layout starts at the top-left
        /// corner ps[0] and moves 20 left and 30 up, which leaves the right-hand room to the output
        /// circle.
        /// </summary>
        void GetLineHalfCirclePtWhenEdge0(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 2 select s).FirstOrDefault();
            // The centered layout needs two things: no usable output text (missing, empty or
            // hidden) and an empty GetLines(). Any connected line forces the offset layout even
            // when there is no output text.
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleOutputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X, centerPt.Y - m_optimalDis);
                lineP1 = new Point(centerPt.X, centerPt.Y - DefaultHeight / 2);
                lineP2 = new Point(centerPt.X, centerPt.Y - m_optimalDis);
            }
            else
            {
                cirPt = new Point(ps[0].X - m_skewDis, ps[0].Y - m_optimalDis);
                lineP1 = ps[0];
                lineP2 = new Point(ps[0].X - m_skewDis, ps[0].Y - m_optimalDis);
                
            }            
        }
        /// <summary>
        /// Right side. The centered stem leaves the right edge at the center's height. The offset
        /// layout starts at the bottom-right corner ps[2] and goes 30 right and 20 down. For ps[2]
        /// = (110,105) the stem ends at (140,125), which is also the marker center.
        /// </summary>
        void GetLineHalfCirclePtWhenEdge1(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 2 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleOutputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(ps[2].X + m_optimalDis, centerPt.Y);
                lineP1 = new Point(ps[1].X, centerPt.Y);
                lineP2 = new Point(ps[1].X + m_optimalDis, centerPt.Y);
            }
            else
            {
                cirPt = new Point(ps[2].X + m_optimalDis, ps[2].Y + m_skewDis);
                lineP1 = new Point(ps[2].X, ps[2].Y);
                lineP2 = new Point(ps[2].X + m_optimalDis, ps[2].Y + m_skewDis);

            }
        }
        /// <summary>
        /// Bottom side. The centered stem drops m_optimalDis below the center. The offset layout
        /// starts at the bottom-left corner ps[3] and moves 20 left and 30 down, the mirror of the
        /// top-side rule.
        /// </summary>
        void GetLineHalfCirclePtWhenEdge2(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 2 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleOutputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X, centerPt.Y + m_optimalDis);
                lineP1 = new Point(centerPt.X, centerPt.Y + DefaultHeight / 2);
                lineP2 = new Point(centerPt.X, centerPt.Y + m_optimalDis);
            }
            else
            {
                cirPt = new Point(ps[3].X - m_skewDis, ps[3].Y + m_optimalDis);
                lineP1 = ps[3];
                lineP2 = new Point(ps[3].X - m_skewDis, ps[3].Y + m_optimalDis);

            }
        }
        /// <summary>
        /// Left side. The centered stem leaves the left edge at the center's height. The offset
        /// layout starts at the bottom-left corner ps[3] and moves 30 left and 20 down, which keeps
        /// the upper slot free for the output circle.
        /// </summary>
        void GetLineHalfCirclePtWhenEdge3(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 2 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleOutputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X - m_optimalDis, centerPt.Y);
                lineP1 = new Point(centerPt.X - DefaultWidth / 2, centerPt.Y);
                lineP2 = new Point(centerPt.X - m_optimalDis, centerPt.Y);
            }
            else
            {
                cirPt = new Point(ps[3].X - m_optimalDis, ps[3].Y + m_skewDis);
                lineP1 = ps[3];
                lineP2 = new Point(ps[3].X - m_optimalDis, ps[3].Y + m_skewDis);
            }
        }

        /// <summary>
        /// The mirror of DrawHalfCircle for the index 2 text. It draws a full circle instead of an
        /// arc, and its helpers shift the opposite way, so both markers can appear side by side.
        /// </summary>
        void DrawCircle(DrawingContext graphics, IDiagram dgm, int borderNo)
        {
            var txts = GetAllTextMeta().ToArray();
            var m = (from s in txts where ((AttachText)s).Index == 2 && s.UpdateTypeID == 0 select s).FirstOrDefault();
            if (m == null || string.IsNullOrEmpty(m.Text))
                return;

            Point cirPt = ExtendClass.EmptyPoint;
            Point lineP1 = ExtendClass.EmptyPoint;
            Point lineP2 = ExtendClass.EmptyPoint;
            Point centerPt = GetCenterPoint();
            Point[] scenePs = GetScenePos(false);
            switch (borderNo)
            {
                case 0:
                    GetLineCirclePtWhenEdge0(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 1:
                    GetLineCirclePtWhenEdge1(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 2:
                    GetLineCirclePtWhenEdge2(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
                case 3:
                    GetLineCirclePtWhenEdge3(txts, centerPt, scenePs, out lineP1, out lineP2, out cirPt);
                    break;
            }

            Rect rc = new Rect(cirPt.X - m_radius, cirPt.Y - m_radius, m_radius * 2, m_radius * 2);

            graphics.DrawEllipse(null, BorderPattern.Pen, dgm.GetDiagramRectangle(rc));
            Point dp1 = dgm.GetDiagramPtByScenePt(lineP1);
            Point dp2 = dgm.GetDiagramPtByScenePt(lineP2);

            graphics.DrawLine(BorderPattern.Pen, dp1, dp2);
        }

        /// <summary>
        /// Top side. The circle center sits m_radius further out than the stem end, so the stem
        /// meets the circle's edge: center (100,100) gives a stem end of (100,70) and a circle
        /// center of (100,64). The offset layout starts at the top-right corner ps[1] and shifts 20
        /// right, opposite to the half circle.
        /// </summary>
        void GetLineCirclePtWhenEdge0(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 1 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleInputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X, centerPt.Y - m_optimalDis - m_radius);
                lineP1 = new Point(centerPt.X, centerPt.Y - DefaultHeight / 2);
                lineP2 = new Point(centerPt.X, centerPt.Y - m_optimalDis);
            }
            else
            {
                cirPt = new Point(ps[1].X + m_skewDis, ps[1].Y - m_optimalDis - m_radius);
                lineP1 = ps[1];
                lineP2 = new Point(ps[1].X + m_skewDis, ps[1].Y - m_optimalDis);

            }
        }
        /// <summary>
        /// Right side. The offset layout starts at the top-right corner ps[1] and shifts 20 up, the
        /// opposite of the half circle's shift down from ps[2].
        /// </summary>
        void GetLineCirclePtWhenEdge1(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 1 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleInputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X + m_optimalDis + m_radius, centerPt.Y);
                lineP1 = new Point(centerPt.X + DefaultWidth / 2, centerPt.Y);
                lineP2 = new Point(centerPt.X + m_optimalDis, centerPt.Y);
            }
            else
            {
                cirPt = new Point(ps[1].X + m_optimalDis + m_radius, ps[1].Y - m_skewDis);
                lineP1 = ps[1];
                lineP2 = new Point(ps[1].X + m_optimalDis, ps[1].Y - m_skewDis);

            }
        }
        /// <summary>
        /// Bottom side. The offset layout starts at the bottom-right corner ps[2] and shifts 20
        /// right, so it sits to the right of the half circle.
        /// </summary>
        void GetLineCirclePtWhenEdge2(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 1 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleInputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X, centerPt.Y + m_optimalDis + m_radius);
                lineP1 = new Point(centerPt.X, centerPt.Y + DefaultHeight / 2);
                lineP2 = new Point(centerPt.X, centerPt.Y + m_optimalDis);
            }
            else
            {
                cirPt = new Point(ps[2].X + m_skewDis, ps[2].Y + m_optimalDis + m_radius);
                lineP1 = ps[2];
                lineP2 = new Point(ps[2].X + m_skewDis, ps[2].Y + m_optimalDis);

            }
        }
        /// <summary>
        /// Left side. The offset layout starts at the top-left corner ps[0] and shifts 20 up. The
        /// circle center is a further m_radius left of the stem end.
        /// </summary>
        void GetLineCirclePtWhenEdge3(ITextMeta[] txts, Point centerPt, Point[] ps, out Point lineP1, out Point lineP2, out Point cirPt)
        {
            var m = (from s in txts where ((AttachText)s).Index == 1 select s).FirstOrDefault();
            if ((m == null || string.IsNullOrEmpty(m.Text) || !VisibleInputPort) && GetLines().Count == 0)
            {
                cirPt = new Point(centerPt.X - m_optimalDis - m_radius, centerPt.Y);
                lineP1 = new Point(centerPt.X - DefaultWidth / 2, centerPt.Y);
                lineP2 = new Point(centerPt.X - m_optimalDis, centerPt.Y);
            }
            else
            {
                cirPt = new Point(ps[0].X - m_optimalDis - m_radius, ps[0].Y - m_skewDis);
                lineP1 = ps[0];
                lineP2 = new Point(ps[0].X - m_optimalDis, ps[0].Y - m_skewDis);

            }
        }
        /// <summary>
        /// Returns ExtendClass.EmptyRect whatever size is passed.
        /// </summary>
        Rect GetSterotypeRectangleWhenIsSimplePort(Size sz)
        {
            return ExtendClass.EmptyRect;
        }
        #region line cross
        /// <summary>
        /// Draws the two diagonals of the port, top-left to bottom-right and top-right to
        /// bottom-left, each clipped to the port's ellipse.
        /// </summary>
        void DrawLineCrossMark(DrawingContext graphics, IDiagram dgm)
        {
            Point[] ps = GetScenePos(false);

            DrawLine(graphics, dgm, ps, ps[0], ps[2]);
            DrawLine(graphics, dgm, ps, ps[1], ps[3]);
        }

        /// <summary>
        /// The ellipse is centered on the midpoint of the port bounds and sized by the bounds'
        /// width and height. The segment is drawn only when exactly two intersection points come
        /// back, so a line that misses the ellipse or only touches it draws nothing.
        /// </summary>
        void DrawLine(DrawingContext graphics, IDiagram dgm, Point[] ps, Point p1, Point p2)
        {
            Point cp = new Point((ps[0].X + ps[1].X) / 2, (ps[1].Y + ps[2].Y) / 2);
            var pts = GeoToolkit.IntersectEllipseLine(cp, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, p1, p2, false);
            if (pts.Count() == 2)
                graphics.DrawLine(BorderPattern.Pen, dgm.GetDiagramPtByScenePt(pts.ElementAt(0)), dgm.GetDiagramPtByScenePt(pts.ElementAt(1)));
        }
        #endregion
        /// <summary>
        /// For simple ports the base draws only when three things hold: the stereotype has names,
        /// FriendName is not null and the port has a main TextMeta. Non-simple ports always use the
        /// base drawing.
        /// </summary>
        protected override void DrawStereotype(DrawingContext graphics, IDiagram dgm, Point[] scenePs)
        {
            if (IsSimplePort)//防止调用getstereorect,出现死循环
            {
                if (!ExtendClass.IsEmpty(Stereotype.Names))
                {
                    string sName = Stereotype.FriendName;
                    if (sName != null)
                    {
                        Size szText = dgm.MeasureString(sName, Stereotype.FontPattern);
                        if (TextMeta != null)
                        {
                            base.DrawStereotype(graphics, dgm, scenePs);

                        }
                    }
                }
            }
            else
                base.DrawStereotype(graphics, dgm, scenePs);
        }
        #endregion
        /// <summary>
        /// For simple ports the icon is a 16 by 16 square placed one unit right of the stereotype
        /// text rectangle. It falls back to the main text's rectangle when the stereotype rectangle
        /// is empty, and returns EmptyRect if both are empty. A text rectangle with right edge 80
        /// and top 40 gives an icon at (81,40,16,16).
        /// </summary>
        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            if (IsSimplePort)
            {
                Rect rc = GetStereotypeTextRectangle(Diagram, scenePs);
                if (rc == ExtendClass.EmptyRect)
                    rc = TextMeta.GetSceneRectangle();
                if (rc != ExtendClass.EmptyRect)
                    rc = new Rect(rc.Right + 1, rc.Y, 16, 16);
                return rc;
            }
            else
                return base.GetStereotypeIconRectangle(scenePs);
        }
        //IsSimplePort=true;时，需要重载该函数
        protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            // Simple-port placement puts the stereotype text one unit above the main text for
            // sides 0 and 1, below it for side 2, and right-aligned above it for side 3. EmptyRect
            // is returned while the port is still being created, when FriendName is empty, and
            // when there is no main text.
            if (!IsSimplePort)
                return base.GetStereotypeTextRectWhenTextOnly(dgm, ps);

            if (ElementState == ElementState.Creating)
                return ExtendClass.EmptyRect;
            String str = Stereotype.FriendName;
            if (string.IsNullOrEmpty(str))
                return ExtendClass.EmptyRect;
            Size sz = dgm.MeasureString(str, Stereotype.FontPattern);
            int borderNo = BorderNo;
            // The side is flipped on a Canvas, as in Draw.
            if (AttachElem is Canvas)
                borderNo = (BorderNo + 2) % 4;

            if (TextMeta == null)
                return ExtendClass.EmptyRect;

            Rect rcTextMeta = TextMeta.GetSceneRectangle();
            if (rcTextMeta != ExtendClass.EmptyRect)
            {
                switch (borderNo)
                {
                    case 0:
                    case 1:
                        return new Rect(rcTextMeta.Left, rcTextMeta.Top - 1 - sz.Height, sz.Width, sz.Height);
                    case 2:
                        return new Rect(rcTextMeta.Left, rcTextMeta.Bottom + 1, sz.Width, sz.Height);
                    case 3:
                        return new Rect(rcTextMeta.Right - sz.Width, rcTextMeta.Top - 1 - sz.Height, sz.Width, sz.Height);
                    default:
                        return ExtendClass.EmptyRect;
                }
            }
            else
            {
                // This path runs only when the main text has no scene rectangle, and it positions
                // from the port corners instead. For sides 0 and 1 the text starts one unit right
                // of the top-right corner and ends one unit above it.
                switch (borderNo)
                {
                    case 0:
                    case 1:
                        return new Rect(ps[1].X + 1, ps[1].Y - 1 - sz.Height, sz.Width, sz.Height);
                    case 2:
                        return new Rect(ps[1].X + 1, rcTextMeta.Bottom + 1, sz.Width, sz.Height);
                    case 3:
                        return new Rect(ps[0].X - 1 - sz.Width, ps[0].X - 1 - sz.Height, sz.Width, sz.Height);
                }
                return ExtendClass.EmptyRect;
            }
        }//IsSimplePort=true;时，需要重载该函数
        /// <summary>
        /// Simple ports use the text-only placement for image-with-text stereotypes as well.
        /// </summary>
        protected override Rect GetStereotypeTextRectWhenImageText(IDiagram dgm, Point[] ps)
        {
            if (IsSimplePort)
                return GetStereotypeTextRectWhenTextOnly(dgm, ps);

            return base.GetStereotypeTextRectWhenImageText(dgm, ps);
        }
        /// <summary>
        /// The same text-only placement applies to icon-with-text stereotypes on simple ports.
        /// </summary>
        protected override Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] ps)
        {
            if (IsSimplePort)
                return GetStereotypeTextRectWhenTextOnly(dgm, ps);
            return base.GetStereotypeTextRectWhenIconText(dgm, ps);
        }
        /// <summary>
        /// For simple ports the constraint text is placed by the side and rc is ignored. Side 0
        /// goes above and to the left of the top-left corner: for ps[0] = (50,50) and text 30 by 12
        /// the result is (19,37,30,12). Side 1 goes right of the port, just below its bottom. Sides
        /// 2 and 3 go left of the port, just below its bottom.
        /// </summary>
        protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            if (IsSimplePort)
            {
                int borderNo = BorderNo;
                if (AttachElem is Canvas)
                    borderNo = (BorderNo + 2) % 4;

                Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                Point[] ps = GetScenePos(false);
                switch (borderNo)
                {
                    case 0:
                        return new Rect(ps[0].X - sz.Width - 1, ps[0].Y - sz.Height - 1, sz.Width, sz.Height);
                    case 1:
                        return new Rect(ps[1].X + 1, ps[3].Y + 1, sz.Width, sz.Height);
                    case 2:
                        return new Rect(ps[0].X - sz.Width - 1, ps[3].Y + 1, sz.Width, sz.Height);
                    case 3:
                        return new Rect(ps[0].X - sz.Width - 1, ps[3].Y + 1, sz.Width, sz.Height);
                    default:
                        return ExtendClass.EmptyRect;
                }
            }
            return base.GetConstraintTextMetaRectangle(dgm, txtElem, rc);
        }
        /// <summary>
        /// Tag values stack against the first visible constraint text. For side 0 the tag goes
        /// above it, right-aligned. For side 1 it goes below it, left-aligned. For sides 2 and 3 it
        /// goes below it, right-aligned. With no visible constraint the tag value takes the
        /// constraint's own slot. BorderNo is used here without the Canvas flip.
        /// </summary>
        protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            if (!IsSimplePort)
                return base.GetTagValueTextMetaRectangle(dgm, txtElem, rc);

            Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            ITextMeta t = GetAllTextMeta().FirstOrDefault(s => s.Visible && s.TextType == TextMetaType.Constraint);
            if (t != null)
            {
                Rect rc1 = t.GetSceneRectangle();
                switch (BorderNo)
                {
                    case 0:
                        return new Rect(rc1.Right - sz.Width, rc1.Top - 1 - sz.Height, sz.Width, sz.Height);
                    case 1:
                        return new Rect(rc1.Left, rc1.Bottom + 1, sz.Width, sz.Height);
                    case 2:
                        return new Rect(rc1.Right - sz.Width, rc1.Bottom + 1, sz.Width, sz.Height);
                    case 3:
                        return new Rect(rc1.Right - sz.Width, rc1.Bottom + 1, sz.Width, sz.Height);
                    default:
                        return ExtendClass.EmptyRect;
                }
            }
            else
                return GetConstraintTextMetaRectangle(dgm, txtElem, rc);
        }
        /// <summary>
        /// An attached port does not take the point as a free position. The point is converted into
        /// a side and distance on the attached element.
        /// </summary>
        public override void SetBorderPos(Point centerScenePt)
        {
            if (string.IsNullOrEmpty(AttachID))
            {
                base.SetBorderPos(centerScenePt);
            }
            else{             
                SetDistanceAndBorderNoBy(centerScenePt);
            }
        }
        /// <summary>
        /// After base creation, a fixed main text is made movable and its stored points are
        /// cleared. It is re-laid out at once unless the creation was done with the mouse. A port
        /// whose attach type is not Out also makes a ShapeMeta parent re-lay out its texts and
        /// resize, then the diagram is repainted.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (TextMeta.AllowMove == false)
            {
                TextMeta.AllowMove = true;
                TextMeta.ClearPoints();
                if (!dgm.IsCreateByMouse)
                    ResetAllTextMetasBorderPoints(Diagram, true);
            }
                
            if (PortAttachType != PortAttachType.Out && Parent is ShapeMeta parentShape)
            {
                parentShape.ResetAllTextMetasBorderPoints(dgm, true);
                parentShape.SetOptimalSize(SetSizeType.None);
                Diagram.Invalidate();
            }
        }
        /// <summary>
        /// Turns a scene point, the intended port center, into Distance and BorderNo through the
        /// attached IAttachedShape. It then replaces the stored points with the snapped corners.
        /// When AllowChangeBorderNo is false, only the distance along the current side is
        /// re-measured. When AttachID names no IAttachedShape, the port is centered on the point at
        /// its default size: (100,100) with a 10 by 10 port gives corners (95,95), (105,95),
        /// (105,105) and (95,105).
        /// </summary>
        void SetDistanceAndBorderNoBy(Point point)
        {
            if (Diagram == null || string.IsNullOrEmpty(AttachID))
                return;

            if (Diagram.GetElement(AttachID) is IAttachedShape shape)
            {
                if (AllowChangeBorderNo)
                {
                    shape.GetDistanceAndEgdeIndex(Diagram,point, out double dist, out int edge);

                    // Setting BorderNo runs its setter side effects, so the assignment is skipped
                    // when neither value changed.
                    if (Distance != dist || BorderNo != edge)
                    {
                        Distance = dist;
                        BorderNo = edge;
                    }
                }
                else
                {
                    Distance = ((IShape)shape).GetPointDistance(BorderNo, point);
                }
                    

                Point[] ps = GetScenePos(false);
                // Clearing first matters. With Points empty, the AddBorderPoint override goes
                // straight to the base implementation instead of calling back into this method.
                ClearPoints();
                AddBorderPoint(ps);
            }
            else
            {
                ClearPoints();
                Point p0 = new Point(point.X - DefaultWidth / 2, point.Y - DefaultHeight / 2);
                Point p1 = new Point(p0.X + DefaultWidth, p0.Y);
                Point p2 = new Point(p1.X, p1.Y + DefaultHeight);
                Point p3 = new Point(p0.X, p2.Y);

                AddBorderPoint([p0, p1, p2, p3]);
            }
        }

        /// <summary>
        /// The first call, with no stored points, stores the points through the base. Later calls
        /// with four corners take the width and height from them and re-derive side and distance
        /// from their center; corners (0,0), (20,0), (20,10), (0,10) give 20 by 10 and center
        /// (10,5). Convert.ToInt32 rounds half to even, so a width of 10.5 becomes 10. Arrays of
        /// any other length are ignored once points exist. If Diagram is null or AttachID is empty,
        /// the points stay as they were.
        /// </summary>
        public override void AddBorderPoint(Point[] scenePs, bool operCmd = false)
        {
            if (Points.Length == 0)
                base.AddBorderPoint(scenePs, operCmd);
            else
            {
                if (scenePs.Length == 4)
                {
                    DefaultWidth = Convert.ToInt32(scenePs[1].X - scenePs[0].X);
                    DefaultHeight = Convert.ToInt32(scenePs[2].Y - scenePs[1].Y);


                    Point cp = new Point((scenePs[0].X + scenePs[1].X) / 2, (scenePs[1].Y + scenePs[2].Y) / 2);

                    SetDistanceAndBorderNoBy(cp);

                }
            }
        }

        /// <summary>
        /// After the base runs, a size change is written as DefaultWidth or DefaultHeight updates
        /// through the diagram. The new center is then mapped to a side and distance on the parent.
        /// If either one changed, both are written in a single update and the corners are rebuilt
        /// from GetAttachPos. The points are rewritten only when those snapped corners differ from
        /// newPs.
        /// </summary>
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);

            // After these lines, defaultWidth always equals the new width. The update below runs
            // only when that width differs from the current DefaultWidth.
            int nWidth = Convert.ToInt32(newPs[1].X - newPs[0].X);
            int defaultWidth = DefaultWidth;
            if (defaultWidth != nWidth)
                defaultWidth = nWidth;

            int nHeight = Convert.ToInt32(newPs[2].Y - newPs[1].Y);
            int defaultHeight = DefaultHeight;
            if (defaultHeight != nHeight)
                defaultHeight = nHeight;
            if (defaultWidth != DefaultWidth)
            {
                Diagram.UpdateValue(this, "DefaultWidth", defaultWidth);
            }
            if (defaultHeight != DefaultHeight)
            {
                Diagram.UpdateValue(this, "DefaultHeight", defaultHeight);
            }

            if (Parent is IShape shape)
            {
                double newx = (newPs[0].X + newPs[1].X) / 2;
                double newy = (newPs[1].Y + newPs[2].Y) / 2;
                Point newPt = new Point(newx, newy);

                // While m_changeBorderNo is false, the current side is kept and only the distance
                // along it is measured again.
                int newBorderNo = m_changeBorderNo ? shape.GetBorderNo(newPt) : BorderNo;
                // newDist is an int, so Distance takes a whole-number value whenever this path
                // writes it.
                int newDist = shape.GetPointDistance(newBorderNo, newPt);

                if (BorderNo != newBorderNo || Distance != newDist)
                {
                    Diagram.UpdateValue(this, ["Distance", "BorderNo"], [newDist, newBorderNo], true);

                    Point[] ps1 = GetAttachPos();
                    if (!GeoToolkit.IsEqual(newPs, ps1))
                    {
                        Diagram.UpdateBorderPoints(this, ps1);
                    }
                }

                // A Canvas parent is notified after every border point change, whether or not the
                // side or distance moved.
                if (Parent is Canvas c && shape != null)
                    c.AttachPortBorderNoChanged(this);
            }
        }


        /// <summary>
        /// Returns at once during an undo command. A move to or from a horizontal side (0 or 2)
        /// resets the LenX and LenY offsets of every parent text to 0 and re-lays out the parent's
        /// texts. Any side change re-lays out the port's own texts and repaints.
        /// </summary>
        protected virtual void OnBorderNoChanged(int oldBorderNo, int newBorderNo)
        {
            if (Diagram != null && Diagram.IsOperatingUndoCommand)
                return;

            if ((oldBorderNo == 0 || oldBorderNo == 2 || newBorderNo == 0 || newBorderNo == 2))
            {
                if (Parent is ShapeMeta p)
                {
                    foreach (ShapeAttachText m in p.GetAllTextMeta())
                    {
                        if (m.LenX != 0)
                            Diagram.UpdateValue(m, "LenX", 0);
                        if (m.LenY != 0)
                            Diagram.UpdateValue(m, "LenY", 0);
                    }
                    p.ResetAllTextMetasBorderPoints(Diagram, true);
                }
            }
            ResetAllTextMetasBorderPoints(Diagram, true);
            Diagram.Invalidate();
        }
        /// <summary>
        /// A free port returns the base's stored points, with the base's default argument. An
        /// attached port computes its corners on each call and gets an empty array when the
        /// attached element cannot be resolved.
        /// </summary>
        public override Point[] GetScenePos(bool isRealValue = false)
        {
            if (string.IsNullOrEmpty(AttachID))
            {
                return base.GetScenePos();
            }
            else {
                return GetAttachPos();

            }
        }
        /// <summary>
        /// Returns the corners in the order top-left, top-right, bottom-right, bottom-left, around
        /// the center the attached element gives for this distance, side, half size and attach
        /// type. The half sizes use integer division, so a 15 by 10 port gives half extents 7 and 5
        /// and corners that span 14 by 10.
        /// </summary>
        Point[] GetAttachPos()
        {
            if (Diagram == null || string.IsNullOrEmpty(AttachID))
                return [];

            if (Diagram.GetElement(AttachID) is IAttachedShape shape)
            {
                int width = DefaultWidth / 2;
                int height = DefaultHeight / 2;

                Point p0 = shape.GetAttachPortCenterPoint(Diagram, Distance, BorderNo, width, height, PortAttachType);
                Point newP0 = new Point(p0.X - width, p0.Y - height);
                Point newP1 = new Point(p0.X + width, p0.Y - height);
                Point newP2 = new Point(p0.X + width, p0.Y + height);
                Point newP3 = new Point(p0.X - width, p0.Y + height);

                return new Point[] { newP0, newP1, newP2, newP3 };
            }
            else
            {
                return [];
            }
        }
        /// <summary>
        /// Compares the points element by element with exact equality. Null arrays or arrays of
        /// different lengths count as unequal, so two nulls are unequal, while two empty arrays are
        /// equal.
        /// </summary>
        bool PointIsEqual(Point[] ps1, Point[] ps2)
        {
            if (ps1 != null && ps2 != null && ps1.Length == ps2.Length)
            {
                for (int i = 0; i < ps1.Length; i++)
                {
                    if (ps1[i] != ps2[i])
                        return false;
                }
                return true;
            }
            else
                return false;

        }
        /// <summary>
        /// Rotates the corners with GeoToolkit.GetRotate when the port's shape does not match its
        /// side, and writes them through Diagram.UpdateBorderPoints. Long pins end up long along
        /// the side: taller than wide on sides 1 and 3, wider than tall on sides 0 and 2. Every
        /// other pin type ends up long across the side. Square ports and ports with no corners are
        /// left alone.
        /// </summary>
        void RotateWidthHeight()
        {
            if (Diagram == null)
                return;

            Point[] ps = GetScenePos(false);
            if (ps.Length == 0)
                return;

            double width = ps[1].X - ps[0].X;
            double height = ps[2].Y - ps[1].Y;

            if (width == height)
                return;

            if (PortPinType == PortPinType.Long)
            {
                if (width > height)
                {
                    if (BorderNo == 1 || BorderNo == 3)
                    {
                        ps = GeoToolkit.GetRotate(ps);
                        Diagram.UpdateBorderPoints(this, ps);
                    }
                }
                else if (width < height)
                {
                    if (BorderNo == 0 || BorderNo == 2)
                    {
                        ps = GeoToolkit.GetRotate(ps);
                        Diagram.UpdateBorderPoints(this, ps);
                    }
                }
            }
            else {
                if (width > height)
                {
                    if (BorderNo == 0 || BorderNo == 2)
                    {
                        ps = GeoToolkit.GetRotate(ps);
                        Diagram.UpdateBorderPoints(this, ps);
                    }
                }
                else if (width < height)
                {
                    if (BorderNo == 1 || BorderNo == 3)
                    {
                        ps = GeoToolkit.GetRotate(ps);
                        Diagram.UpdateBorderPoints(this, ps);
                    }
                }
            }
            
        }

        /// <summary>
        /// When the whole port is dragged (no single point moved) while it is attached, the delta
        /// is clamped so the port stays within the attached element's corners. The allowed area is
        /// widened outward by half the port size for Half, by the full port size for Out, and not
        /// at all for other attach types. With a left edge of 100, a port left of 105 and a delta
        /// of -10, dx becomes 100 - 105 = -5.
        /// </summary>
        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            deltaPoint = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);

            if (movEle.MovedPoints.Count == 0 && !string.IsNullOrEmpty(AttachID))
            {
                IElement t = dgm.GetElement(AttachID);
                if (t != null)
                {
                    Point[] ps = t.GetScenePos(false);
                    Point[] movPoints = movEle.OrignalPoints;

                    double xOffset = 0;
                    if (PortAttachType == PortAttachType.Half)
                        xOffset = (movPoints[1].X - movPoints[0].X) / 2;
                    else if (PortAttachType == PortAttachType.Out)
                        xOffset = movPoints[1].X - movPoints[0].X;

                    double yOffset = 0;
                    if (PortAttachType == PortAttachType.Half)
                        yOffset = (movPoints[2].Y - movPoints[1].Y) / 2;
                    else if (PortAttachType == PortAttachType.Out)
                        yOffset = movPoints[2].Y - movPoints[1].Y;

                    double dx = deltaPoint.X;
                    double dy = deltaPoint.Y;
                    // The left check runs before the right check, so when the port is wider than
                    // the allowed span, the right clamp decides dx. The same order applies to the
                    // top and bottom checks for dy.
                    if (movPoints[0].X + deltaPoint.X < ps[0].X - xOffset)
                        dx = ps[0].X - xOffset - movPoints[0].X;
                    if (movPoints[1].X + deltaPoint.X > ps[1].X + xOffset)
                        dx =ps[1].X + xOffset - movPoints[1].X;

                    if (movPoints[0].Y + deltaPoint.Y < ps[0].Y - yOffset)
                        dy = ps[0].Y - yOffset - movPoints[0].Y;
                    if (movPoints[3].Y + deltaPoint.Y > ps[3].Y + yOffset)
                        dy = ps[3].Y + yOffset - movPoints[3].Y;

                    deltaPoint = new Point(dx, dy);
                }
            }
            return deltaPoint;
        }

        /// <summary>
        /// Simple ports place their texts themselves. Ports attached Inner or Half to the element
        /// whose AttachID is "Canvas" use the inner layout. Other simple ports place texts by
        /// Index: 0 is the name, 1 and 2 are the marker labels, and other indexes or an empty
        /// corner array give EmptyRect. Non-simple ports always defer to the base, whether or not
        /// the text can move.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.AllowMove || IsSimplePort)
            {
                Rect rc = ExtendClass.EmptyRect;
                if (IsSimplePort)
                {
                    Point[] ps = GetScenePos(false);
                    if (ps.Length != 0)
                    {
                        if ((PortAttachType == PortAttachType.Inner || PortAttachType == PortAttachType.Half)
                            && AttachID == "Canvas")
                        {
                            rc = GetTextDefaultRectangleWhenInner(dgm, txtElem, ps);
                        }
                        else
                        {
                            if(txtElem.Index == 0)//名称
                            {
                                rc = GetTextDefaultRectangle(dgm, txtElem, ps);
                            }
                            else if(txtElem.Index == 1)
                            {
                                rc = GetTextDefaultRectangleWhenIsRequestPort(dgm, txtElem, ps);
                            }
                            else if (txtElem.Index == 2)
                            {
                                rc = GetTextDefaultRectangleWhenIsOfferPort(dgm, txtElem, ps);
                            }
                        }
                    }
                }
                else
                    rc = base.GetTextMetaRectangle(dgm, txtElem);

                return rc;
            }
            else{
                return base.GetTextMetaRectangle(dgm, txtElem); ;
            }
        }
        /// <summary>
        /// Places the text on the inner side of the port. Side 0 puts it below the bottom-right
        /// corner. Side 1 puts it above and left of the top-left corner. Side 2 puts it above the
        /// top edge, starting at the right x. Side 3 puts it right of the top-right corner. Any
        /// other side gives (0,0).
        /// </summary>
        Rect GetTextDefaultRectangleWhenInner(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            double x, y;
            switch (m_borderNo)
            {
                case 0:
                    x = ps[2].X;
                    y = ps[2].Y + 1;
                    break;
                case 1:
                    x = ps[0].X - sz.Width - 1;
                    y = ps[0].Y - sz.Height;
                    break;
                case 2:
                    x = ps[1].X;
                    y = ps[1].Y - sz.Height - 1;
                    break;
                case 3:
                    x = ps[1].X + 1;
                    y = ps[1].Y;
                    break;
                default:
                    x = 0;
                    y = 0;
                    break;
            }
            return new Rect(x, y, sz.Width, sz.Height);
        }

        #region port name, offer and reqierd name
        /// <summary>
        /// Tag values and constraints get EmptyRect from the name placement. With a Canvas parent
        /// the side is flipped before placing.
        /// </summary>
        Rect GetTextDefaultRectangle(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            if (txtElem.TextType == TextMetaType.TagValue ||
    txtElem.TextType == TextMetaType.Constraint)
                return ExtendClass.EmptyRect;

            if(Parent is Canvas)
            {
                return GetTextDefaultRectangle(dgm, txtElem, ps, (m_borderNo + 2) % 4);
            }
            else
            {
                return GetTextDefaultRectangle(dgm, txtElem, ps, m_borderNo);
            }
        }
        /// <summary>
        /// Places the name by side. Side 0 puts it above, starting at the top-right x: ps[1] =
        /// (110,95) and a 40 by 12 text give (110,82,40,12). Side 1 puts it right of the top-right
        /// corner, with its bottom on the top edge. Side 2 puts it below, starting at the
        /// bottom-right x. Side 3 puts it left of the top-left corner, with its bottom on the top
        /// edge.
        /// </summary>
        Rect GetTextDefaultRectangle(IDiagram dgm, ITextMeta txtElem, Point[] ps, int index)
        {
            Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            double x, y;
            switch (index)
            {
                case 0:
                    x = ps[1].X;
                    y = ps[1].Y - sz.Height - 1;
                    break;
                case 1:
                    x = ps[1].X + 1;
                    y = ps[1].Y - sz.Height;
                    break;
                case 2:
                    x = ps[2].X;
                    y = ps[2].Y + 1;
                    break;
                case 3:
                    x = ps[0].X - sz.Width - 1;
                    y = ps[0].Y - sz.Height;
                    break;
                default:
                    x = 0;
                    y = 0;
                    break;
            }
            return new Rect(x, y, sz.Width, sz.Height);
        }
        /// <summary>
        /// Places the index 1 label beyond the half circle. On side 0, y = centerY - 30 - 6 -
        /// height - 12, so a center y of 100 and a text height of 12 give a top of 40. x follows
        /// the same centered-or-offset test the marker uses: centered on the port, or with its
        /// right edge m_skewDis left of ps[0]. Empty text gives EmptyRect.
        /// </summary>
        Rect GetTextDefaultRectangleWhenIsRequestPort(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            if (string.IsNullOrEmpty(txtElem.Text))
                return ExtendClass.EmptyRect;

            Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Point centerPt = GetCenterPoint();
            double x = 0.0;
            double y = 0.0;
            var t = (from s in GetAllTextMeta() where s.Index == 2 select s).FirstOrDefault();
            bool j = (t == null ||
                string.IsNullOrEmpty(t.Text) || !VisibleOutputPort)
                && GetLines().Count == 0;
            switch (BorderNo)
            {
                case 0:
                    if (j)
                        x = centerPt.X - Convert.ToInt32(sz.Width / 2);
                    else
                        x = ps[0].X - (m_skewDis + sz.Width);
                    y = centerPt.Y - m_optimalDis - m_radius - sz.Height - m_radius * 2;
                    break;
                case 1:
                    if (j)
                        y = centerPt.Y - sz.Height / 2;
                    else
                        y = ps[2].Y + m_skewDis - sz.Height / 2;
                    x = centerPt.X + m_optimalDis + m_radius + m_radius * 2;
                    break;
                case 2:
                    if (j)
                        x = centerPt.X - sz.Width / 2;
                    else
                        x = ps[3].X - m_skewDis - sz.Width;
                    y = centerPt.Y + m_optimalDis + m_radius + m_radius * 2;
                    break;
                case 3:
                    if (j)
                        y = centerPt.Y - sz.Height / 2;
                    else
                        y = ps[3].Y + m_skewDis - sz.Height / 2;
                    x = centerPt.X - m_optimalDis - sz.Width - m_radius - m_radius * 2;
                    break;
            }
            return new Rect(x, y, sz.Width, sz.Height);
        }
        /// <summary>
        /// Uses the same distance out from the port for the index 2 label. In the offset layout the
        /// label starts m_skewDis right of ps[1] on side 0, or centers on the line m_skewDis above
        /// ps[1] on side 1, matching the circle's shift away from the half circle.
        /// </summary>
        Rect GetTextDefaultRectangleWhenIsOfferPort(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            if (string.IsNullOrEmpty(txtElem.Text))
                return ExtendClass.EmptyRect;

            Size sz = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Point centerPt = GetCenterPoint();
            double x = 0;
            double y = 0;
            var m = (from s in GetAllTextMeta() where ((AttachText)s).Index == 1 select s).FirstOrDefault();
            bool j = (m == null ||
                string.IsNullOrEmpty(m.Text) || !VisibleInputPort) &&
                GetLines().Count == 0;
            switch (m_borderNo)
            {
                case 0:
                    if (j)
                        x = centerPt.X - Convert.ToInt32(sz.Width / 2);
                    else
                        x = ps[1].X + m_skewDis;
                    y = centerPt.Y - m_optimalDis - m_radius - sz.Height - m_radius * 2;
                    break;
                case 1:
                    if (j)
                        y = centerPt.Y - sz.Height / 2;
                    else
                        y = ps[1].Y - m_skewDis - sz.Height / 2;
                    x = centerPt.X + m_optimalDis + m_radius + m_radius * 2;
                    break;
                case 2:
                    if (j)
                        x = centerPt.X - sz.Width / 2;
                    else
                        x = ps[2].X + m_skewDis;
                    y = centerPt.Y + m_optimalDis + m_radius + m_radius * 2;
                    break;
                case 3:
                    if (j)
                        y = centerPt.Y - sz.Height / 2;
                    else
                        y = ps[0].Y - m_skewDis - sz.Height / 2;
                    x = centerPt.X - m_optimalDis - sz.Width - m_radius - m_radius * 2;
                    break;
            }
            return new Rect(x, y, sz.Width, sz.Height);
        }
        #endregion
        /// <summary>
        /// Returns false for this port type.
        /// </summary>
        public override bool AllowSelfAloneExist()
        {
            return false;
        }

        /// <summary>
        /// With no parent, returns the nearest edge of the port itself, or -1 if it has no corners.
        /// With a parent, a point inside the parent rectangle grown by 1 keeps the current axis and
        /// picks the nearer edge of the port. For side 0 with a top y of 50, a bottom y of 60 and a
        /// point y of 58, the distances are 8 and 2, so the result is 2; ties go to 2 or 3. A point
        /// outside the parent keeps the side, or gives the opposite side when the parent is a
        /// Canvas.
        /// </summary>
        public override int GetBorderNo(Point point)
        {
            if (Parent == null)
            {
                Point[] ps = GetScenePos(false);
                if (ps == null || ps.Length == 0)
                    return -1;

                return GeoToolkit.GetNearestIndexWithShape(ps, point);
            }
            else
            {
                Rect rc = ((IShape)Parent).GetSceneRectangle();
                rc=rc.Inflate(1);

                Point[] ps = GetScenePos(false);
                int curBorderNo = BorderNo;

                if (rc.Contains(point))
                {
                    if (curBorderNo == 0 || curBorderNo == 2)
                    {
                        return Math.Abs(point.Y - ps[0].Y) < Math.Abs(point.Y - ps[2].Y) ? 0 : 2;
                    }
                    else {
                        return Math.Abs(point.X - ps[1].X) < Math.Abs(point.X - ps[3].X) ? 1 : 3;
                    }
                }
                else
                {
                    if(Parent is Canvas)//当点在外部，且已经挂在画布上了，则调整换边对应关系
                    {
                        switch (BorderNo)
                        {
                            case 0:
                                return 2;
                            case 1:
                                return 3;
                            case 2:
                                return 0;
                            case 3:
                                return 1;
                            default:
                                return 0;
                        }
                    }
                    return BorderNo;
                }
            }
        }
        /// <summary>
        /// With no parent, behaves like the single-point overload. The Port containment test uses
        /// the parent rectangle before it is grown by 1, and keeps the side when the other port is
        /// not fully inside. The opposite side is returned when the parent is a Canvas, or when the
        /// point and the other IShape both lie inside the grown rectangle.
        /// </summary>
        public override int GetBorderNo(IElement otherShape,Point point)
        {
            if (Parent == null)
            {
                Point[] ps = GetScenePos(false);
                if (ps == null || ps.Length == 0)
                    return -1;

                return GeoToolkit.GetNearestIndexWithShape(ps, point);
            }
            else
            {
                Rect rc = ((IShape)Parent).GetSceneRectangle();

                if (otherShape is Port port)
                {
                    if (!rc.Contains(port.GetSceneRectangle()))
                        return BorderNo;
                }

                rc = rc.Inflate(1);

                bool bOtherShapeOK;
                if (otherShape is IShape p1)
                    bOtherShapeOK = rc.Contains(p1.GetSceneRectangle());
                else
                    bOtherShapeOK = false;

                if (Parent is Canvas || (rc.Contains(point) & bOtherShapeOK))
                {
                    switch (BorderNo)
                    {
                        case 0:
                            return 2;
                        case 1:
                            return 3;
                        case 2:
                            return 0;
                        case 3:
                            return 1;
                        default:
                            return 0;
                    }
                }
                return BorderNo;
            }
        }
        public bool IsGenearnalPort()
        {
            return false;
        }
        /// <summary>
        /// 根据Text改变Port大小
        /// </summary>
        /// <param name="size"></param>
        public virtual void OnSizeChanged(Size size)
        {
            // On each axis where GetOptimalSize exceeds the current corner extent, DefaultWidth or
            // DefaultHeight is set to that current extent, not to the optimal value. A real width
            // of 12 against an optimal width of 20 sets DefaultWidth to 12.
            Point[] ps = GetScenePos(false);
            double realWidth = ps[1].X - ps[0].X;
            double realHeight = ps[2].Y - ps[1].Y;
            Size sz = GetOptimalSize(OptimalSizeType.None, 0);
            bool flag = false;
            if (sz.Width > realWidth)
            {
                DefaultWidth = Convert.ToInt32(realWidth);
                flag = true;
            }
            if (sz.Height > realHeight)
            {
                DefaultHeight = Convert.ToInt32(realHeight);
                flag = true;
            }
            if (flag)
            {
            }
        }

        /// <summary>
        /// Update types 20 and 21 join the non-empty item texts with commas and write the result to
        /// the index 1 or index 2 text. Items "a", "" and "b" give "a,b", and all-empty items give
        /// null. Type 30 sets the cross mark. Every other type goes to the base.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas,BusinessUpdateContent content)
        {
            if (content.UpdateType == 20 ||
                content.UpdateType == 21)
            {
                string str = null;
                string temp = null;
                foreach (var pi in content.Items)
                {
                    temp = pi.Text;
                    if (!string.IsNullOrEmpty(temp))
                    {
                        str += temp + ",";
                    }
                }
                // str stays null when no item has text, so the trailing comma is trimmed only when
                // at least one text was appended.
                if (str != null)
                    str = str.Substring(0, str.Length - 1);

                UpdataInputOrOutputName(dgm, textMetas, content.UpdateType, str);
            }
            else if (content.UpdateType == 30)
            {
                UPdateLineCross(dgm, content);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }
        /// <summary>
        /// Does nothing when dgm is null.
        /// </summary>
        void UpdataInputOrOutputName(IDiagram dgm, ITextMeta[] textMetas, int updateType, string str)
        {
            if (dgm != null)
            {
                if (updateType == 20)
                {
                    AddInputOrOutputNames(1, str);
                }
                else if (updateType == 21)
                {
                    AddInputOrOutputNames(2, str);
                }
            }
            else
            {
            }
        }
        /// <summary>
        /// Creates the text at the given index when it is missing, as a movable, non-editable
        /// secondary text, and then clears the stored points of every non-main text. An existing
        /// text is changed through Diagram.TriggerTextChanged instead.
        /// </summary>
        void AddInputOrOutputNames(int index, string names)
        {
            ITextMeta m = (from s in GetAllTextMeta() where ((AttachText)s).Index == index select s).FirstOrDefault() as AttachText;
            if (m == null)
            {
                Dictionary<string, object> pars = new()
                {
                    {"Index",index},
                    {"AllowMove",true},
                    {"AllowToEdit",false},
                };
                m = CreateTextElement(null, null, names, TextMetaType.Sec, false, true, pars);
                // Runs only in the branch where a new text was just created.
                foreach (var mm in from s in GetAllTextMeta() where !s.IsMainText select s) 
                {
                    mm.ClearPoints();
                }
            }
            else
            {
                Diagram.TriggerTextChanged(m, names, false);
            }
        }
        /// <summary>
        /// The first item's text decides the flag. A missing or empty text counts as "0", and any
        /// other value, not only "1", turns the cross mark on. With a diagram the change goes
        /// through dgm.UpdateValue; without one the property is set directly.
        /// </summary>
        void UPdateLineCross(IDiagram dgm, BusinessUpdateContent content)
        {
            string str = content.Items.Count != 0 && !string.IsNullOrEmpty(content.Items[0].Text) ? content.Items[0].Text : "0";
            bool vis = str != "0";
            if (dgm == null)
            {
                AllowCrossMark = vis;
            }
            else
                dgm.UpdateValue(this, "AllowCrossMark", vis);
        }
        /// <summary>
        /// Update type 262144 switches the port to non-simple mode: the main text is fixed and text
        /// changes may resize the border. Without a diagram the fields are set directly; with one,
        /// SetPropertyWhenHaveDgm applies the change through the diagram.
        /// </summary>
        protected override void AddOrUpdateOrDeleteItemStart(IDiagram dgm, IElement[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == 262144)
            {
                if (dgm == null)
                {
                    ITextMeta txt = textMetas.FirstOrDefault(s => s is ITextMeta && ((ITextMeta)s).IsMainText) as ITextMeta;
                    if (txt != null)
                    {
                        txt.AllowMove = false;
                    }
                    IsSimplePort = false;
                    AllowChangeBorderByTextChanged = true;
                }
                else
                {
                    SetPropertyWhenHaveDgm(false, false, true);
                    
                }
            }
        }
        /// <summary>
        /// After a 262144 update, a visible compartment with TypeID 262145 has VisibleName turned
        /// off through the diagram. Nothing happens when there is no diagram.
        /// </summary>
        protected override void AddOrUpdateOrDeleteItemEnd(IDiagram dgm, IElement[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == 262144)
            {
                Compartment c = Compartments.FirstOrDefault(s => s.TypeID == 262145);
                if (c != null && c.Visible && dgm != null)
                {
                    dgm.UpdateValue(this, c, "VisibleName", false);
                }
            }
        }
        /// <summary>
        /// Writes only the values that differ from the target. The main text's AllowMove becomes
        /// false, and IsSimplePort false together with AllowChangeBorderByTextChanged true is sent
        /// as one update. Nothing happens without a diagram or a main text.
        /// </summary>
        void SetPropertyWhenHaveDgm(bool textAllowMove,bool isSimplePort,bool allowChangeBorderByTextChanged)
        {
            if (Diagram != null && TextMeta != null)
            {
                if (TextMeta.AllowMove )
                    Diagram.UpdateValue(TextMeta, "AllowMove", false);
                if (IsSimplePort || !AllowChangeBorderByTextChanged)
                    Diagram.UpdateValue(this, ["IsSimplePort", "AllowChangeBorderByTextChanged"], [false, true]);
            }
        }
        /// <summary>
        /// Type 262145 applies the same switch to non-simple mode after the base start step, and
        /// only when a diagram is present.
        /// </summary>
        protected override void UpdatePropertyValueStart(IDiagram dgm, BusinessUpdateContent content)
        {
            base.UpdatePropertyValueStart(dgm, content);
            if (content.UpdateType == 262145)
            {
                if (dgm != null)
                    SetPropertyWhenHaveDgm(false, false, true);
            }
        }
        /// <summary>
        /// A simple port with attached elements takes the base's text-driven size, raised to at
        /// least PortSize on each axis. Without attached elements it takes the current extent
        /// capped at PortSize, so an extent larger than PortSize gives PortSize and a smaller one
        /// is kept. Non-simple ports use the base.
        /// </summary>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            if (IsSimplePort)
            {
                if (GetAttachElement(false).Count > 0)
                {
                    //优先采用文本大小为依据
                    Size sz = base.GetOptimalSize(OptimalSizeType.None, 0);
                    double nWidth = Math.Max(sz.Width, ConstantDefine.PortSize);
                    double nHeight = Math.Max(sz.Height, ConstantDefine.PortSize);
                    return new Size(nWidth, nHeight);
                }
                else
                {
                    Point[] ps = GetScenePos(false);
                    double dWidth = ps[1].X - ps[0].X;
                    double dHeight = ps[2].Y - ps[1].Y;
                    double nWidth = dWidth < ConstantDefine.PortSize ? dWidth : ConstantDefine.PortSize;
                    double nHeight = dHeight < ConstantDefine.PortSize ? dHeight : ConstantDefine.PortSize;
                    return new Size(nWidth, nHeight);
                }
            }
            else
                return base.GetOptimalSize(type, cwidth);

        }
        /// <summary>
        /// Simple ports take the attached-element size even on this path. Non-simple ports call the
        /// base with cwidth forced to 0.
        /// </summary>
        protected override Size GetOptimalSizeWhenNoAttachShape(OptimalSizeType type, double cwidth = 0)
        {
            if (IsSimplePort)
            {
                return GetOptimalSizeWhenAttachElement();
            }
            else
                return base.GetOptimalSizeWhenNoAttachShape(type, 0);
        }
        /// <summary>
        /// Always writes borderNo, attachType, portType and arrowType. distance is left out of
        /// templates. portWHPinType is written only when it is not None. The flags are written only
        /// when they differ from their defaults: visibility false, cross mark true, simplePort
        /// false, visOptimalSize false. An absent key therefore stands for the default.
        /// </summary>
        public override void WriteValueTo(Collection entities,bool isTemplate=false)
        {
            base.WriteValueTo(entities, isTemplate);

            entities.Add(new EntityDefinition("borderNo", m_borderNo.ToString()));
            if (!isTemplate)
                entities.Add(new EntityDefinition("distance", Distance.ToString()));
            entities.Add(new EntityDefinition("attachType", ((int)PortAttachType).ToString()));
            if (PortPinType != PortPinType.None)
                entities.Add(new EntityDefinition("portWHPinType", ((int)PortPinType).ToString()));
            entities.Add(new EntityDefinition("portType", ((int)PortType).ToString()));
            entities.Add(new EntityDefinition("arrowType", ((int)ArrowType).ToString()));

            if (!VisibleInputPort)
                entities.Add(new EntityDefinition("inputPortVis", m_visInputPort.ToString()));

            if (!VisibleOutputPort)
                entities.Add(new EntityDefinition("outputPortVis", m_visOutputPort.ToString()));

            if (AllowCrossMark)
                entities.Add(new EntityDefinition("allowCrossMark", this.AllowCrossMark.ToString()));

            if (!IsSimplePort)
                entities.Add(new EntityDefinition("simplePort", IsSimplePort.ToString()));

            if (!VisibleOptimalSize)
                entities.Add(new EntityDefinition("visOptimalSize", VisibleOptimalSize.ToString()));
        }
        /// <summary>
        /// Each numeric key is parsed with TryParse, and a value that does not parse leaves the
        /// current setting. The fields are assigned directly, so the BorderNo setter's side effects
        /// do not run while loading.
        /// </summary>
        public override void ReadValueFrom(Collection entities, bool isTemplate=false)
        {
            base.ReadValueFrom(entities, isTemplate);

            CommonFun.ReadValueFrom(entities, "borderNo", ed =>
            {
                if (Int32.TryParse(ed.Value, out int n))
                    m_borderNo = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "distance", ed =>
            {
                if (double.TryParse(ed.Value, out double n))
                    m_distance = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "attachType", ed =>
            {
                if (Int32.TryParse(ed.Value, out int n))
                    PortAttachType = (PortAttachType)n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "portWHPinType", ed =>
            {
                if (Int32.TryParse(ed.Value, out int n))
                    PortPinType = (PortPinType)n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "portType", ed =>
            {
                if (Int32.TryParse(ed.Value, out int n))
                    PortType = (PortType)n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "arrowType", ed =>
            {
                if (Int32.TryParse(ed.Value, out int n))
                    ArrowType = (ArrowType)n;
            }, !isTemplate);
            // The default size is refreshed from Points as they stand after base.ReadValueFrom,
            // and only when there are four corners.
            Point[] ps = Points;
            if (ps.Length == 4)
            {
                DefaultWidth = Convert.ToInt32(ps[1].X - ps[0].X);
                DefaultHeight = Convert.ToInt32(ps[2].Y - ps[1].Y);
            }
            // bool.TryParse sets n to false when parsing fails, so an unparsable flag loads as
            // false even though n started as true.
            CommonFun.ReadValueFrom(entities, "inputPortVis", ed =>
            {
                bool n=true;
                bool.TryParse(ed.Value, out  n);
                m_visInputPort = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "outputPortVis", ed =>
            {
                bool n=true;
                bool.TryParse(ed.Value, out n);
                m_visOutputPort = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "allowCrossMark", ed =>
            {
                bool n=true;
                bool.TryParse(ed.Value, out  n);
                AllowCrossMark = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "simplePort", ed =>
            {
               bool n=true;
               bool.TryParse(ed.Value, out  n);
               IsSimplePort = n;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "visOptimalSize", ed =>
            {
                bool n = true;
                bool.TryParse(ed.Value, out n);
                VisibleOptimalSize = n;
            }, !isTemplate);
        }
        /// <summary>
        /// After loading, a Canvas parent receives AttachPortBorderNoChanged, as it does after each
        /// side change.
        /// </summary>
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            if (Parent is Canvas c)
                c.AttachPortBorderNoChanged(this);

            if (IsGenearnalPort() && TextMeta.AllowMove == false)
            {
                if (!TextMeta.AllowMove)
                    Diagram.UpdateValue(TextMeta, "AllowMove", true);
            }
        }
        /// <summary>
        /// Removes the port from a Canvas parent. A port on the top or bottom side also makes a
        /// ShapeMeta parent re-lay out its texts and repaint, the same horizontal-side rule
        /// OnBorderNoChanged uses.
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            if (Parent is Canvas c)
            {
                c.DeletePort(this);
            }
            if (BorderNo == 0 || BorderNo == 2)
            {
                if (Parent is ShapeMeta p)
                {
                    p.ResetAllTextMetasBorderPoints(Diagram, true);
                    Diagram.Invalidate();
                }
            }
        }
        /// <summary>
        /// request true targets VisibleInputPort and false targets VisibleOutputPort. The change
        /// goes through the diagram, and nothing changes when there is no diagram.
        /// </summary>
        public void SetRequestOrOffsetPortVisible(bool request, bool visible)
        {
            string name = request ? "VisibleInputPort" : "VisibleOutputPort";
            if (Diagram != null)
            {
                Diagram.UpdateValue(this, name, visible);
            }
        }
        /// <summary>
        /// Clears m_changeBorderNo for the length of one UpdateBorderPoints call, so a
        /// BorderPointChanged that runs during that call keeps the current side and only
        /// re-measures the distance.
        /// </summary>
        public void SetBorderPontsNoChangeBorderNo(Point[] newPs)
        {
            m_changeBorderNo = false;
            Diagram.UpdateBorderPoints(this, newPs);
            m_changeBorderNo = true;
        }
        /// <summary>
        /// Explicit interface implementation that forwards to the class's own SetTextVisible.
        /// </summary>
        void IElement.SetTextVisible(bool vis)
        {
            SetTextVisible(vis);
        }
    }
}
