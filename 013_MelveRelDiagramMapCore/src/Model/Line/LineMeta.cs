/*
 * Draws a diagram connector with its attached texts, lays those texts out, and keeps them in step
 * with business property updates. The line does not store its texts: each time they are needed it
 * scans the diagram for text elements whose AttachID equals its ID, and drawing, hit testing and
 * layout all work from that list. Center texts are stacked around the line's center point, and
 * endpoint texts are placed by Start and End. Two item-flow texts, marked by the Index values in
 * m_index1 and m_index2, each get a triangle arrow on the path. Flow captions that arrive before a
 * diagram exists are held in fields until LoadCompleted turns them into texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.Core.Model.Line
{
    /// <summary>
    /// State kept on the line itself is the cached center main text, the two triangle point lists
    /// and the pending flow captions; everything else about attached texts is recomputed from the
    /// diagram on each call.
    /// </summary>
    public class LineMeta : Line, ITextOper
    {
        #region "字段"
        /// <summary>
        /// Cached center main text, filled lazily by the TextMeta getter. Once something is found
        /// or created it stays here, so later diagram changes do not re-run the lookup.
        /// </summary>
        private ITextMeta m_textMeta = null;

        #endregion

        #region "属性"
        public ITextMeta TextMeta
        {
            get
            {
                // The lookup takes the text anchored at Center with type Main; if several match,
                // the first in diagram element order wins.
                if (m_textMeta == null) m_textMeta = GetAllTextMeta().FirstOrDefault(s => (s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.Main));
                // When no such text exists, a fresh LineAttachText is cached, so the getter never
                // returns null and callers such as SetTextVisible and WriteValueTo always get an
                // object.
                if (m_textMeta == null) m_textMeta = new LineAttachText();
                return m_textMeta;
            }
            set { m_textMeta = value; }
        }
        /// <summary>
        /// 状态1时记录中间点
        /// </summary>
        public List<Point> SToTPoints
        {
            get
            {
                // Created on first access with room for the three vertices of a triangle;
                // WriteValueTo serializes whatever it holds under the key st.
                if (m_points1 == null) m_points1 = new List<Point>(3);
                return m_points1;
            }
        }
        /// <summary>
        /// 状态1时记录中间点
        /// </summary>
        public List<Point> TToSPoints
        {
            get
            {
                // Created on first access like SToTPoints; WriteValueTo serializes its contents
                // under the key ts.
                if (m_Points2 == null) m_Points2 = new List<Point>(3);
                return m_Points2;
            }
        }
        #endregion

        #region "属性-Flag"
        /// <summary>
        /// Source-to-target flow caption received while no diagram was available; LoadCompleted
        /// turns it into a text and resets this field to null.
        /// </summary>
        private string m_flowCaption1 = null;
        /// <summary>
        /// Index value that marks the source-to-target flow text among the attached texts, while
        /// m_index2 marks the target-to-source one. Drawing, layout, update and deletion all match
        /// on these two values, so they must differ from each other and from the Index of every
        /// other attached text.
        /// </summary>
        private int m_index1 = 10000;
        private string m_flowCaption2 = null;
        private int m_index2 = 20000;
        /// <summary>
        /// Arrow triangle size in scene units: length along the path and width across it. Halves
        /// use integer division, so 12 puts the tip 6 ahead of the anchor and 10 puts the base
        /// corners 5 to each side.
        /// </summary>
        private int m_triangleLen = 12;
        private int m_triangleWidth = 10;
        private List<Point> m_points1 = null;
        private List<Point> m_Points2 = null;
        #endregion

        #region "方法"
        /// <summary>
        /// Painting order matters. The base line is drawn first, then the attached texts, then
        /// either the simulation marker or the flow arrows, and the recovery mark last so it sits
        /// on top.
        /// </summary>
        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            base.Draw(graphics, dgm);
            //
            DrawText(graphics, dgm);//绘制两个端点文本
            // During simulation the moving marker replaces the static flow arrows; DrawText also
            // hides the flow texts in that state.
            if (IsSimulationAnimationState && SimInfo is LineSimulationInfo info)
            {
                DrawSimAnimation(graphics, dgm, info);
            }
            else
            {
                DrawItemFlow(graphics, dgm);
            }

            // The recovery mark is offered only for non-curved lines that are selected and allowed
            // to show it, and only when CanShowMark finds a text moved away from its original
            // location.
            if (Selected && LineType != LineType.Bezier && LineType != LineType.Curve &&
               AllowSelectedMiddleMark)//绘制中间位置恢复标记
            {
                if (CanShowMark()) DrawLocRecoveryMark(graphics, dgm);
            }
        }

        /// <summary>
        /// The marker position is the frame counter taken as a fraction of the path. Frame 3 of a
        /// MoveCount of 12 gives 0.25, and a target-to-source run flips it to 0.75.
        /// </summary>
        private void DrawSimAnimation(DrawingContext graphics, IDiagram dgm, LineSimulationInfo info)
        {
            float frame = info.IndexOfSimAnimationFrame * 1.0f / info.MoveCount;
            if (!info.FromSrcToTrg) frame = 1 - frame;
            //
            Point pt = GetPercentPoint(frame);
            //
            if (info.IsTriangle)
            {
                // The triangle is drawn from the scene point, and pt is converted to diagram
                // coordinates only afterwards for the label. The dot branch converts first because
                // it draws directly in diagram space.
                DrawSimAnimationTriangle(graphics, dgm, info, pt);
                //
                pt = dgm.GetDiagramPtByScenePt(pt);
            }
            else
            {
                pt = dgm.GetDiagramPtByScenePt(pt);
                //
                graphics.DrawEllipse(LinePattern.Brush, LinePattern.Pen, new Rect(pt.X - 3, pt.Y - 3, 6, 6));
            }
            //
            if (!string.IsNullOrEmpty(info.SimName))
            {
                // The name label sits 5 units right of and 3 below the marker. Its measured size
                // is truncated and grown by one, so 40.7 by 13.2 becomes 41 by 14; the rect is
                // filled with SimBrush before the text is drawn on top.
                Size sizeF = dgm.MeasureString(info.SimName,
                    TextMeta.FontPattern);
                Rect rect = new Rect(pt.X + 5, pt.Y + 3, (int)sizeF.Width + 1, (int)sizeF.Height + 1);
                graphics.FillRectangle(info.SimBrush, rect);
                graphics.DrawText(info.GetFormattedText(this.TextMeta.FontPattern), rect.TopLeft);
            }
        }

        /// <summary>
        /// Orients the moving arrow along the path segment nearest the marker, so the arrow turns
        /// at each bend instead of keeping one fixed direction.
        /// </summary>
        private void DrawSimAnimationTriangle(DrawingContext graphics, IDiagram dgm, LineSimulationInfo info, Point pt)
        {
            // 获取线段上的所有点
            Point[] scenePos = GetScenePos(false);

            // 确保线段至少有两个端点
            if (scenePos.Length < 2) return;

            // 寻找最近的线段
            int nearestEdgeIndex = GetNearestEdgeIndex(pt);
            // An index outside the point array ends the method with no arrow drawn for that frame.
            if (nearestEdgeIndex < 0 || nearestEdgeIndex >= scenePos.Length) return;

            // 获取最近的线段的两个端点
            Point pt1 = scenePos[nearestEdgeIndex];
            Point pt2 = scenePos[nearestEdgeIndex + 1];
            Point p = pt;

            // 计算弧度
            double rad = 2 * Math.PI - Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);

            // 计算三角形的三个顶点
            Point pt11, pt12, pt13;
            // Before rotation, source-to-target places the tip ahead of p along +X, and the
            // reverse case mirrors it. With length 12 and width 10, the forward tip is (x+6,y) and
            // the base corners are (x-6,y-5) and (x-6,y+5).
            if (info.FromSrcToTrg)
            {
                pt11 = new Point(p.X + m_triangleLen / 2, p.Y);
                pt12 = new Point(pt11.X - m_triangleLen, p.Y - m_triangleWidth / 2);
                pt13 = new Point(pt12.X, pt12.Y + m_triangleWidth);
            }
            else
            {
                pt11 = new Point(p.X - m_triangleLen / 2, p.Y);
                pt12 = new Point(pt11.X + m_triangleLen, p.Y - m_triangleWidth / 2);
                pt13 = new Point(pt12.X, pt12.Y + m_triangleWidth);
            }

            // 绘制三角形
            DrawTriangle(graphics, dgm, p, pt11, pt12, pt13, rad, info.FromSrcToTrg, false);
        }
       
       

        private void DrawLocRecoveryMark(DrawingContext graphics, IDiagram dgm)
        {
            //绘制小方块
            Rect r = GetLocRecoveryMarkRect();
            // The mark is built in scene coordinates and then converted. It is a white 8x8 square
            // with a black outline, and the same rect inflated by -2 gives a 4x4 black core; for
            // example, center (50,50) gives outer (46,46,8,8) and inner (48,48,4,4).
            Rect dr = dgm.GetDiagramRectangle(r);
            graphics.FillRectangle(Avalonia.Media.Brushes.White, dr);
            graphics.DrawRectangle(Common.Pens.Black, dr);
            //
            r = r.Inflate(-2);
            graphics.FillRectangle(Avalonia.Media.Brushes.Black, dgm.GetDiagramRectangle(r));
        }
        /// <summary>
        /// Drawing, OnHitTest and OnMouseDown all use this rect, so the clickable area matches the
        /// drawn square: an 8x8 scene rect centered on GetCenterPoint.
        /// </summary>
        private Rect GetLocRecoveryMarkRect()
        {
            Point pt = GetCenterPoint();
            return new Rect(pt.X - 4, pt.Y - 4, 8, 8);
        }
        private void DrawItemFlow(DrawingContext graphics, IDiagram dgm)
        {

            // Flow texts are the non-main attached texts whose Index equals m_index1 or m_index2.
            // When only one exists, its arrow goes to the middle of the path; when both exist,
            // they split to 2/3 and 1/3 of the length so the arrows stay apart.
            var flows = GetAllTextMeta().Where(s => s.IsMainText == false).ToArray();
            ITextMeta flow1 = flows.FirstOrDefault(s => s.Index == m_index1);
            ITextMeta flow2 = flows.FirstOrDefault(s => s.Index == m_index2);
            //
            if (flow1 != null)
            {
                DrawItemFlowSignFromSrcToTrg(graphics, dgm, flow2 == null);
            }
            //
            if (flow2 != null)
            {
                DrawItemFlowSignFromTrgToSrc(graphics, dgm, flow1 == null);
            }

        }
        /// <summary>
        /// isMiddle is true when no reverse flow exists. GetRatioLengthPoint also returns the
        /// endpoints of the segment around the chosen point, and these give the arrow direction.
        /// </summary>
        private void DrawItemFlowSignFromSrcToTrg(DrawingContext graphics, IDiagram dgm, bool isMiddle)
        {
            Point[] ps = GetScenePos(false);
            if (ps.Length < 2) return;
            //
            Point pt1, pt2;
            Point pt;
            if (isMiddle) pt = GetRatioLengthPoint(0.5f, out pt1, out pt2);
            else pt = GetRatioLengthPoint(0.6667f, out pt1, out pt2);
            //进行三角旋转
            Point _pt11 = new Point(pt.X + m_triangleLen / 2, pt.Y);
            Point _pt12 = new Point(_pt11.X - m_triangleLen, pt.Y - m_triangleWidth / 2);
            Point _pt13 = new Point(_pt12.X, _pt12.Y + m_triangleWidth);
            // rad is 2π minus the segment angle. RotateAngle turns by the negative of its
            // argument, so the net turn equals the segment angle and the +X tip ends up pointing
            // from pt1 toward pt2.
            double rad = 2 * Math.PI - Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
            //
            DrawTriangle(graphics, dgm, pt, _pt11, _pt12, _pt13, rad, true, true);
        }
        /// <summary>
        /// Rotates the three scene-space vertices about p, converts them to diagram points
        /// together, then fills and outlines the polygon with the line's own brush and pen.
        /// </summary>
        private void DrawTriangle(DrawingContext graphics, IDiagram dgm, Point p, Point pt1, Point pt2, Point pt3, double arg, bool srcToTrg, bool write)
        {
            pt1 = RotateAngle(p, pt1, arg);
            pt2 = RotateAngle(p, pt2, arg);
            pt3 = RotateAngle(p, pt3, arg);
            //
            ExtendClass.DrawPolygon(graphics, LinePattern.Brush, LinePattern.Pen,
                dgm.GetDiagramPtsByScenePts(new Point[] { pt1, pt2, pt3 }));
            //
        }
        private void SaveFlowSign(List<Point> points, Point pt1, Point pt2, Point pt3)
        {
            //保存流向标志
            if (points.Count != 3 || points[0].X != pt1.X || points[0].Y != pt1.Y || points[1].X != pt2.X || points[1].Y != pt2.Y
                || points[2].X != pt3.X || points[2].Y != pt3.Y)
            {
                points.Clear();
                points.Add(pt1);
                points.Add(pt2);
                points.Add(pt3);
                Diagram.TriggerBusinessStore(this, false);
            }
        }
        /// <summary>
        /// Mirror of the source-to-target arrow. The tip is placed on the -X side so that after
        /// rotation it points from pt2 back toward pt1, and the anchor is 1/3 of the length when
        /// both flows exist.
        /// </summary>
        private void DrawItemFlowSignFromTrgToSrc(DrawingContext graphics, IDiagram dgm, bool isMiddle)
        {
            Point[] ps = GetScenePos(false);
            if (ps.Length < 2) return;
            Point pt1, pt2;
            Point pt;
            if (isMiddle) pt = GetRatioLengthPoint(0.5f, out pt1, out pt2);
            else pt = GetRatioLengthPoint(0.3333f, out pt1, out pt2);
            Point _pt11 = new Point(pt.X - m_triangleLen / 2, pt.Y);
            Point _pt12 = new Point(_pt11.X + m_triangleLen, pt.Y - m_triangleWidth / 2);
            Point _pt13 = new Point(_pt12.X, _pt12.Y + m_triangleWidth);
            //进行三角旋转
            double rad = 2 * Math.PI - Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
            //
            DrawTriangle(graphics, dgm, pt, _pt11, _pt12, _pt13, rad, false, true);
        }
        /// <summary>
        /// Attached texts draw themselves; this method only filters them. Stereotype texts are
        /// skipped when the line's stereotype is set to DoNotDisplay, and flow texts are skipped
        /// during simulation so the moving label is the only one shown. Any remaining text is drawn
        /// only when Visible.
        /// </summary>
        protected virtual void DrawText(DrawingContext graphics, IDiagram dgm)
        {
            var metas = GetAllTextMeta();
            foreach (var meta in metas)
            {
                //不绘制规则文本
                if ((meta.TextType == TextMetaType.Stereotype && Stereotype.VisibleStyle == StereotypeVisibleStyle.DoNotDisplay) ||
                    (IsSimulationAnimationState && (meta.Index == m_index1 || meta.Index == m_index2))) continue;
                //
                if (meta.Visible) meta.Draw(graphics, dgm);
            }
        }
       
        /// <summary>
        /// 命中测试--只进行连线的命中测试；画布命中如果没有命中，则需要进行区域选择
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            //状态1只获取中间控制点
            if (GetLocRecoveryMarkRect().Contains(scenePt) && AllowSelectedMiddleMark && VisibleSelectedMark && Selected)
            {
                // The recovery mark is tested before anything else, so a click on it while it is
                // selected and visible wins over overlapping texts and the line, and returns an
                // Other-coded hit for this line.
                return new HitTest(scenePt, this, HitTestCode.Other, this, Common.Cursors.Hand, Common.Cursors.Hand);
            }
            else
            {
                // Otherwise the first visible attached text that reports a hit wins, in
                // GetAllTextMeta order; the base line hit test runs only when no text is hit.
                var metas = GetAllTextMeta();
                foreach (var meta in metas)
                {
                    if (meta.Visible)
                    {
                        HitTest ht = meta.OnHitTest(dgm, scenePt, state);
                        if (ht != null) return ht;
                    }
                }
                //
                return base.OnHitTest(dgm, scenePt, state);
            }
        }
        /// <summary>
        /// 判断连线的相关文本是否挪动过，只要有一个文本不在原始位置则返回true
        /// </summary>
        /// <returns></returns>
        private bool CanShowMark()
        {
            // Returns true as soon as one attached text reports it is away from its original
            // location; with no attached texts it returns false and the mark stays hidden.
            var metas = GetAllTextMeta();
            foreach (var meta in metas)
            {
                var att = meta as LineAttachText;
                if (!att.TextIsOriLocation())
                {
                    return true;
                }
            }
            return false;
        }
        public List<ITextMeta> GetAllTextMeta()
        {
            // Nothing is cached. Each call scans every diagram element and keeps those
            // implementing ITextMeta whose AttachID equals this line's ID; without a diagram the
            // list is empty, and callers then see no texts.
            List<ITextMeta> list = new List<ITextMeta>();
            if (Diagram != null)
            {
                foreach (var e in Diagram.GetAllElement().Where(s => s is ITextMeta t && t.AttachID == ID))
                    list.Add((ITextMeta)e);
            }
            return list;
        }
        /// <summary>
        /// 强制重置文本的位置信息，通常在算法做了一些修改之后调用
        /// </summary>
        /// <param name="dgm"></param>
        public void ResetAllTextMetasBorderPoints(IDiagram dgm, bool cmdOper = true)
        {
            // Every attached text recomputes its border points, and cmdOper is passed through
            // unchanged to each one.
            var metas = GetAllTextMeta();
            foreach (var meta in metas) meta.ResetFormBorderPoints(cmdOper);
        }

        public virtual Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Invisible texts, and texts with neither text nor icon, get the empty rect and so
            // take no space.
            if (!txtElem.Visible || (string.IsNullOrEmpty(txtElem.FullText) && txtElem.Icon == null)) return ExtendClass.EmptyRect;
            LineAttachText attachText = (LineAttachText)txtElem;
            // Attached texts are cast to LineAttachText here. The line places Center texts itself;
            // Start texts are placed by the Start end, and every other anchor goes to the End end.
            if (attachText.StandardPointType == StandardPointType.Center)
            {
                // Flow texts sit under their arrows whatever their TextType; the remaining center
                // texts are stacked by type.
                if (((LineAttachText)txtElem).Index == m_index1 || attachText.Index == m_index2)
                {
                    return GetTextLocation(dgm, txtElem);
                }
                else
                {
                    if (txtElem.TextType == TextMetaType.Main) return GetMainTextMetaRectangle(dgm, txtElem);
                    else if (txtElem.TextType == TextMetaType.Stereotype) return GetStereotypeTextMetaRectangle(dgm, txtElem);
                    else if (txtElem.TextType == TextMetaType.Condition) return GetConditionTextMetaRectangle(dgm, txtElem);
                    else if (txtElem.TextType == TextMetaType.GenSetName) return GetGenSetNameRectangle(dgm, txtElem);
                    else return GetOtherTextMetaRectangle(dgm, txtElem);
                }
            }
            else if (attachText.StandardPointType == StandardPointType.Start)
            {
                return Start.GetTextMetaRectangle(dgm, txtElem);
            }
            else
            {
                return End.GetTextMetaRectangle(dgm, txtElem);
            }

        }
        //流向文本位置
        private Rect GetTextLocation(IDiagram dgm, ITextMeta txt)
        {
            //
            Point pt = GetStandardPointWhenNoFixedText(txt);
            // The text is centered horizontally on the arrow anchor and starts 1 unit below the
            // arrow's half-width. An anchor of (100,50) with width 10 gives a top of 56, so a
            // 30-wide text spans x 85 to 115.
            Size size = txt.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            double x = pt.X - size.Width / 2;
            double y = pt.Y + 1 + m_triangleWidth / 2;
            return new Rect(x, y, size.Width, size.Height);
        }
        /// <summary>
        /// For lines, the standard point of a non-fixed text is the anchor of its flow arrow.
        /// </summary>
        public override Point GetStandardPointWhenNoFixedText(ITextMeta txtMeta)
        {
            return GetArrowCenterPoint(txtMeta);
        }
        private Point GetArrowCenterPoint(ITextMeta txt)
        {
            // Mirrors the arrow placement in DrawItemFlow so each flow text lands under its own
            // arrow. The source-to-target text goes to 2/3 of the length when the other flow
            // exists and to 1/2 otherwise; any other text goes to 1/3 or 1/2 by the same rule. An
            // empty path gives EmptyPoint.
            Point[] ps = GetScenePos(false);
            if (ps.Length == 0) return ExtendClass.EmptyPoint;
            //
            Point pt1 = ExtendClass.EmptyPoint;
            Point pt2 = ExtendClass.EmptyPoint;
            Point pt;
            var metas = GetAllTextMeta();
            ITextMeta oriTxt = metas.FirstOrDefault(s => s.Index == m_index1);
            ITextMeta trgTxt = metas.FirstOrDefault(s => s.Index == m_index2);

            if (txt == oriTxt)
            {
                if (trgTxt == null)
                {
                    pt = GetRatioLengthPoint(1 / 2.0f, out pt1, out pt2);
                }
                else
                {
                    pt = GetRatioLengthPoint(0.6667f, out pt1, out pt2);
                }
            }
            else
            {
                if (oriTxt == null)
                {
                    pt = GetRatioLengthPoint(1 / 2.0f, out pt1, out pt2);
                }
                else
                {
                    pt = GetRatioLengthPoint(0.3333f, out pt1, out pt2);
                }
            }
            return pt;
        }

        /// <summary>
        /// Center texts stack downward from a top edge at center Y minus half their total height:
        /// stereotype first, condition next, main text after both. Stereotype 14, condition 14 and
        /// main 16 give a total of 44, so with center Y at 100 the stack top is 78 and the main
        /// text starts at 78 + 28 = 106.
        /// </summary>
        protected virtual Rect GetMainTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            var metas = GetCenterTextMetas();
            double addHeight = 0;
            var meta = metas.FirstOrDefault(s => s.TextType == TextMetaType.Stereotype);
            if (meta != null) addHeight += meta.GetTextMetaSize(dgm, double.PositiveInfinity, true).Height;
            //
            //查找出条件文本,也在中间，需预留其位置
            meta = metas.FirstOrDefault(s => s.TextType == TextMetaType.Condition);
            if (meta != null) addHeight += meta.GetTextMetaSize(dgm, double.PositiveInfinity, true).Height;
            //
            Point pt = GetCenterPoint();
            // GetCenterTextSize sums the heights of all visible center texts, so adding or hiding
            // any one of them shifts the whole stack.
            Size size2 = GetCenterTextSize();
            Size size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            return new Rect(pt.X - size.Width / 2, pt.Y - size2.Height / 2 + addHeight, size.Width, size.Height);
        }
        public Rect GetFixTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            return new Rect();
        }
        public void ClearTextPoints(bool containCascadeElem = true)
        {

        }

        /// <summary>
        /// While the text is being edited, it may grow only as far as its current scene rectangle.
        /// </summary>
        public Rect GetMaxRectWhenEditing(IDiagram dgm, ITextMeta txtElem)
        {
            return txtElem.GetSceneRectangle();
        }
        public ITextMeta[] GetCenterTextMetas()
        {
            // Only visible Center-anchored texts count, in diagram element order; that order also
            // fixes the stacking order of the extra texts.
            return GetAllTextMeta().Where(s => s.StandardPointType == StandardPointType.Center && s.Visible).ToArray();
        }
        /// <summary>
        /// Width is the widest entry and height is the sum of all entries, skipping those with
        /// neither text nor icon. An icon adds 17 to the width and sets a zero height to 17, so a
        /// 40x0 icon-only entry counts as 57x17.
        /// </summary>
        public override Size GetCenterTextSize()
        {
            var metas = GetCenterTextMetas();
            double wid = 0;
            double hei = 0;
            foreach (var meta in metas)
            {
                if (!string.IsNullOrEmpty(meta.FullText) || meta.Icon != null)
                {
                    var size = meta.GetTextMetaSize(Diagram, double.PositiveInfinity, true);
                    double width = size.Width;
                    double height = size.Height;
                    
                    if (meta.Icon != null)
                    {
                        width += 17;
                        height = height == 0 ? 17 : height;
                    }
                    if (wid < width) wid = width;
                    hei += height;
                }
            }
            return new Size(wid, hei);
        }

        protected virtual Rect GetStereotypeTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // The stereotype is the top entry of the center stack, so its top edge equals the
            // stack top.
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.DoNotDisplay) return ExtendClass.EmptyRect;
            Size size2 = GetCenterTextSize();
            Size csize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Point pt2 = GetCenterPoint();
            return new Rect(pt2.X - csize.Width / 2, pt2.Y - size2.Height / 2, csize.Width, csize.Height);
        }
        protected virtual Rect GetConditionTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            //
            double addHeight = 0;
            // The condition follows the stereotype, so only the stereotype's height is added below
            // the stack top.
            var cmeta = GetCenterTextMetas().FirstOrDefault(s => (s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.Stereotype));
            if (cmeta != null) addHeight += cmeta.GetTextMetaSize(dgm, double.PositiveInfinity, true).Height;
            Size size2 = GetCenterTextSize();
            Size csize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Point pt2 = GetCenterPoint();
            return new Rect(pt2.X - csize.Width / 2, pt2.Y - size2.Height / 2 + addHeight, csize.Width, csize.Height);
        }
        protected virtual Rect GetOtherTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            var cmetas = GetCenterTextMetas();
            double addHeight = 0;
            //获取没用预留的文本
            var topTextMetas = cmetas.Where(s => s.TextType == TextMetaType.Main || s.TextType == TextMetaType.Stereotype || s.TextType == TextMetaType.Condition).ToArray();
            // Extra texts come after the main, stereotype and condition texts, so the heights of
            // all three are reserved first.
            foreach (var meta in topTextMetas)
            {
                addHeight += meta.GetTextMetaSize(dgm, double.PositiveInfinity, true).Height;
            }
            // Next, the heights of the other extra texts that come before this one are added,
            // stopping at txtElem itself in GetCenterTextMetas order.
            foreach (var meta in cmetas.Except(topTextMetas))
            {
                if (meta == txtElem) break;
                addHeight += meta.GetTextMetaSize(dgm, double.PositiveInfinity, true).Height;
            }
            Size size2 = GetCenterTextSize();
            Size csize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Point pt2 = GetCenterPoint();
            Rect rect = new Rect(pt2.X - csize.Width / 2, pt2.Y - size2.Height / 2 + addHeight, csize.Width, csize.Height);
            return rect;
        }
        private Rect GetGenSetNameRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // The generalization-set name gets no label when no related gen lines exist. Otherwise
            // only the last segment is used, taken from the last two scene points.
            var gens = GetGenLines();
            if (gens.Length == 0) return ExtendClass.EmptyRect;
            //
            Point[] ps = GetScenePos(false);
            Point _pt09_ = ps[ps.Length - 1];
            Point _pt09 = ps[ps.Length - 2];
            Size size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);

            // On a generalization line, only the first line in gens shows the label. With several
            // gen lines, the label is centered on the path's end point shifted by 1; with one, it
            // is centered on the midpoint of the last segment. In every case its top edge is the
            // midpoint Y of that segment.
            if (IsGenLine)
            {
                if (gens[0] == this)
                {
                    if (gens.Length > 1)
                    {
                        return new Rect(_pt09_.X + 1 - size.Width / 2, (_pt09_.Y + _pt09.Y) / 2,
                      size.Width, size.Height);
                    }
                    else
                    {
                        return new Rect((_pt09_.X + _pt09.X) / 2 - size.Width / 2, (_pt09_.Y + _pt09.Y) / 2,
                        size.Width, size.Height);
                    }
                    
                }
                else
                {
                    return ExtendClass.EmptyRect;
                }
            }
            else
            {
                return new Rect((_pt09_.X + _pt09.X) / 2 - size.Width / 2, (_pt09_.Y + _pt09.Y) / 2,
                size.Width, size.Height);
            }
            
        }

        /// <summary>
        /// 创建文本元素
        /// </summary>
        /// <param name="businessID"></param>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <param name="type"></param>
        /// <param name="callCreatedEvent"></param>
        /// <returns></returns>
        protected ITextMeta CreateTextElement(string businessID, string name, string text, TextMetaType type, StandardPointType pointType,
            bool isFormatDesc, bool callCreatedEvent, Dictionary<string, object> dics = null)
        {
            //
            if (Diagram == null) return null;
            // The caller's dictionary is extended with Add, so it must not already hold
            // AllowToEdit, StandardPointType, or BusinessID when one is passed, or Add throws.
            // AllowToEdit is always set to false.
            if (dics == null) dics = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(businessID)) dics.Add("BusinessID", businessID);
            dics.Add("AllowToEdit", false);
            dics.Add("StandardPointType", pointType);
            var txt = Diagram.CreateAttachText(this, /*id*/null, name, text, type, pointType, isFormatDesc, callCreatedEvent, dics);
            if (txt != null)
            {
                // Once a new text exists, every text sharing its anchor recomputes its border
                // points so the group is laid out again around the new one.
                foreach (var t in GetAllTextMeta().Where(s => s.StandardPointType == pointType))
                    t.ResetFormBorderPoints(true);
            }
            return txt;
        }
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Each update code selects a text type, and the plain codes here create or update a
            // Center text from the first item, which must exist. Codes 10 and 11 dispatch further
            // by UpdateSecType to the start or end anchor. Codes 15 and 16 handle the two flow
            // directions, 31 and 33 have their own removal rules, and any other code goes to the
            // base class.
            int type = content.UpdateType;
            //
            if (type == 5)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Condition, StandardPointType.Center);
            }
            else if (type == 6)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Constraint, StandardPointType.Center);
            }
            else if (type == 7)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Multiplicity, StandardPointType.Center);
            }
            else if (type == 23)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.ExtendLocation, StandardPointType.Center);
            }
            else if (type == 262150)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.TagValue, StandardPointType.Center);
            }
            else if (type == 10)//起始端
            {
                AddOrUpdateLineStart(dgm, textMetas, content);
            }
            else if (type == 11)//终止端
            {
                AddOrUpdateLineEnd(dgm, textMetas, content);
            }
            else if (type == 15 || type == 16)//条目流向（MESSAGE）
            {
                UpdataItemFlow(dgm, textMetas, content);
            }
            else if (type == 32)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Characteristic, StandardPointType.Center);
            }
            else if (type == 31)
            {
                // An absent or empty exception value removes the existing Exception text, but only
                // when a diagram is present; otherwise the first item is applied as usual.
                if (content.Items == null || content.Items.Count == 0 || string.IsNullOrEmpty(content.Items[0].Text))
                {
                    if (dgm != null)
                    {
                        var tm = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Exception);
                        if (tm != null) dgm.RemoveElement(new IElement[] { tm });
                    }
                }
                else
                {
                    AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Exception, StandardPointType.Center);
                }
            }
            else if (type == 33)
            {
                UpdateGenSetName(dgm, textMetas, content);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }
        /// <summary>
        /// Start-anchored texts use the same UpdateSecType codes as the center update; codes not
        /// listed are ignored.
        /// </summary>
        private void AddOrUpdateLineStart(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateSecType == 1)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Main, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 2)
            {
                string ss = null;
                if (content.Items.Count > 0)
                {
                    for (int i = 0; i < content.Items.Count; i++)
                    {
                        // Each stereotype name is wrapped in guillemets, one per line. Two names
                        // become two lines joined by a line break and stored into the first item.
                        // With no items, an empty item is added so the stereotype text is cleared.
                        ss += $"«{content.Items[i].Text}»";
                        if (i != content.Items.Count - 1) ss += "\r\n";
                    }
                    content.Items[0].Text = ss;
                }
                else content.Items.Add(new PropertyItem());
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Stereotype, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 5)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Condition, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 6)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Constraint, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 7)
            {

                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Multiplicity, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 32)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Characteristic, StandardPointType.Start);
            }
            else if (content.UpdateSecType == 262150)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.TagValue, StandardPointType.Start);
            }

        }
        private void AddOrUpdateLineEnd(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateSecType == 1)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Main, StandardPointType.End);
            }
            else if (content.UpdateSecType == 2)
            {
                // Stereotype names are joined the same way as for the start end, but the result is
                // anchored at End.
                string ss = null;
                if (content.Items.Count > 0)
                {
                    for (int i = 0; i < content.Items.Count; i++)
                    {
                        ss += $"«{content.Items[i].Text}»";
                        if (i != content.Items.Count - 1) ss += "\r\n";
                    }
                    content.Items[0].Text = ss;
                }
                else content.Items.Add(new PropertyItem());
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Stereotype, StandardPointType.End);
            }
            else if (content.UpdateSecType == 5)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Condition, StandardPointType.End);
            }
            else if (content.UpdateSecType == 6)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Constraint, StandardPointType.End);
            }
            else if (content.UpdateSecType == 7)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Multiplicity, StandardPointType.End);
            }
            else if (content.UpdateSecType == 32)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.Characteristic, StandardPointType.End);
            }
            else if (content.UpdateSecType == 262150)
            {
                AddOrUpdateText(dgm, textMetas, content.Items[0], TextMetaType.TagValue, StandardPointType.End);
            }



        }
        /// <summary>
        /// Only the diagram path looks texts up and creates them; without a diagram the call goes
        /// to AddOrUpdateTextWhenNoDgm with the passed textMetas.
        /// </summary>
        private void AddOrUpdateText(IDiagram dgm, ITextMeta[] textMetas, PropertyItem item,
            TextMetaType type, StandardPointType pointType)
        {
            if (dgm == null)
            {
                AddOrUpdateTextWhenNoDgm(textMetas, item, type, pointType);
            }
            else
            {
                AddOrUpdateTextWhenHaveDgm(dgm, item, type, pointType);
            }
        }
        private void AddOrUpdateTextWhenNoDgm(ITextMeta[] textMetas, PropertyItem item,
           TextMetaType type, StandardPointType pointType)
        {

        }
        private void AddOrUpdateTextWhenHaveDgm(IDiagram dgm, PropertyItem item,
           TextMetaType type, StandardPointType pointType)
        {
            // At most one text per type and anchor is used: the first match is updated, and no new
            // text is created while a match exists.
            var meta = GetAllTextMeta().FirstOrDefault(s => s.TextType == type && s.StandardPointType == pointType);
            if (meta == null)
            {
                // A missing text is created only when the item carries a name or text, so an empty
                // update never creates an empty text.
                if (string.IsNullOrEmpty(item.Text) && string.IsNullOrEmpty(item.Name)) return;
                // Exception texts are created with no text and then get the item's name through
                // SetText, followed by an image update from the item.
                string text = type == TextMetaType.Exception ? null : item.Text;
                Dictionary<string, object> dic = new Dictionary<string, object>();
                meta = CreateTextElement(item.BusinessID, item.Name, text, type, pointType, item.IsFormatDescrible, true, dic);
                if (meta != null)
                {
                    if (type == TextMetaType.Exception)
                    {
                        meta.SetText(item.Name, null, true);
                        ((BaseElement)meta).UpdateImage(dgm, item);
                    }

                    if (!string.IsNullOrEmpty(text)) meta.ResetFormBorderPoints(true);
                }
            }
            else
            {
                // An existing text is updated in place and never removed here, even for an empty
                // item. Plain values are written only when the name or text differs, so an
                // unchanged item makes no diagram call.
                if (item.IsFormatDescrible) Diagram.SetElementFormatDescribe(meta, item.Name, item.Text);
                else
                {
                    if (meta.Name != item.Name || meta.Text != item.Text)
                        Diagram.SetElementText(meta, item.Name, item.Text);
                }
            }
        }
        /// <summary>
        /// Code 15 is the source-to-target flow and 16 the reverse, as the UpdateType checks below
        /// show.
        /// </summary>
        private void UpdataItemFlow(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (dgm != null)
            {
                UpdateItemFlowWhenHaveDgm(dgm, content);

            }
            else
            {
                UpdateItemFlowWhenNoHaveDgm(textMetas, content);
            }
        }
        private void UpdateItemFlowWhenHaveDgm(IDiagram dgm, BusinessUpdateContent content)
        {
            // No items means nothing to do. A Delete on the first item removes that direction's
            // text; anything else creates or updates it, with a null or empty caption normalized
            // to empty.
            if (content.Items.Count == 0) return;
            if (content.Items[0].OperType == OperType.Delete)
            {
                DeleteFlowItemWhenHaveCanvas(dgm, content.UpdateType == 15);
            }
            else
            {
                string itemName = content.Items == null ? string.Empty :
                     string.IsNullOrEmpty(content.Items[0].Text) ? string.Empty : content.Items[0].Text;
                itemName = string.IsNullOrEmpty(itemName) ? string.Empty : itemName;
                CreateOrUpdateItemFlowText(dgm, itemName, content.UpdateType == 15,
                    content.Items != null && content.Items[0].IsFormatDescrible);
            }
        }
        private void CreateOrUpdateItemFlowText(IDiagram dgm, string itemFlowName, bool isFromSrcToTrg, bool isFormatDesc)
        {
            // Flow texts are found by Index alone and cast to AttachText, so each direction has at
            // most one text.
            int index = isFromSrcToTrg ? m_index1 : m_index2;

            var meta = GetAllTextMeta().FirstOrDefault(s => ((AttachText)s).Index == index);
            if (meta == null)
            {
                // New flow texts are marked NoFixedText and carry their direction Index, which
                // GetArrowCenterPoint and DrawItemFlow later match on.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("NoFixedText", true);
                dic.Add("Index", index);
                meta = CreateTextElement(null, null, itemFlowName, TextMetaType.Sec, StandardPointType.Center, isFormatDesc, true, dic);
            }
            else
            {
                dgm.UpdateValue(meta, "Text", itemFlowName);
            }
            // ExpandDiagram runs after both the create path and the update path.
            dgm.ExpandDiagram();
        }
        private void DeleteFlowItemWhenHaveCanvas(IDiagram dgm, bool isFromSrcToTrg)
        {
            // Only the text for the given direction is removed; on the next draw, the other
            // direction's arrow moves to the middle of the path.
            int index = isFromSrcToTrg ? m_index1 : m_index2;
            var meta = GetAllTextMeta().FirstOrDefault(s => ((AttachText)s).Index == index);
            if (meta != null)
            {
                dgm.RemoveElement(new IElement[] { meta });
            }
        }
        private Point RotateAngle(Point standardPt, Point pt, double arg)
        {
            // Rotates pt about standardPt by minus arg in standard math orientation, then rounds
            // each offset with Convert.ToInt32, which rounds halves to even. With arg 3π/2, as for
            // a segment pointing down the screen, the offset (6,0) becomes (0,6).
            double destPtX = (pt.X - standardPt.X) * Math.Cos(arg) + (pt.Y - standardPt.Y) * Math.Sin(arg);
            double destPtY = (pt.X - standardPt.X) * (-Math.Sin(arg)) + (pt.Y - standardPt.Y) * Math.Cos(arg);
            return new Point(standardPt.X + Convert.ToInt32(destPtX), standardPt.Y + Convert.ToInt32(destPtY));
        }

        private void UpdateItemFlowWhenNoHaveDgm(ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Without a diagram, exactly one item is required; any other count is ignored.
            if (content.Items.Count != 1) return;
            int index = 0;
            if (content.UpdateType == 15)
            {
                index = m_index1;
            }
            else
            {
                index = m_index2;
            }
            var txt = textMetas.FirstOrDefault(s => s.Index == index);
            if (txt != null)//编辑插槽并且与显示的文字一样  文字为空时，如果点击确定，不会修改插槽里面的值
            {
                txt.SetText(null, content.Items[0].Text, true);
            }
            else//当插槽未创建时,将未编辑的流向插槽内容保存到临时变量中，然后线初始化时创建
            {
                // Stored captions wait for LoadCompleted, which creates the texts once the diagram
                // exists.
                if (index == m_index1) m_flowCaption1 = content.Items[0].Text;
                else m_flowCaption2 = content.Items[0].Text;
            }

        }
        private void UpdateGenSetName(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Without a diagram the update is dropped. An empty item list is passed on as null,
            // which removes the name text.
            PropertyItem item = content.Items.Count > 0 ? content.Items[0] : null;
            if (dgm != null)
            {
                UpdateGenSetNameWhenHaveDgm(dgm, item);
            }
        }
        private void UpdateGenSetNameWhenHaveDgm(IDiagram dgm, PropertyItem item)
        {
            var meta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.GenSetName);
            // A missing item, or one with an empty BusinessID, removes the generalization-set name
            // text if there is one.
            if (item == null || string.IsNullOrEmpty(item.BusinessID))
            {
                if (meta != null) dgm.RemoveElement(new IElement[] { meta });
            }
            else
            {
                if (meta == null)
                {
                    // A new text gets its BusinessID through UpdateValue after creation. An
                    // existing text is assigned it directly, then its name and text are updated
                    // together, each null normalized to empty.
                    meta = dgm.CreateAttachText(this, /*id*/null, item.Name, item.Text, TextMetaType.GenSetName,
                        StandardPointType.Center, item.IsFormatDescrible, true);
                    if (meta != null) dgm.UpdateValue(meta, "BusinessID", item.BusinessID);
                }
                else
                {
                    meta.BusinessID = item.BusinessID;
                    string name = string.IsNullOrEmpty(item.Name) ? string.Empty : item.Name;
                    string text = string.IsNullOrEmpty(item.Text) ? string.Empty : item.Text;
                    dgm.UpdateValue(meta, new string[] { "Name", "Text" }, new object[] { name, text });
                }
            }
        }
        private void UpdateGenSetNameWhenNoHaveDgm(ITextMeta[] textMetas, PropertyItem item)
        {
            var meta = textMetas.FirstOrDefault(s => s.TextType == TextMetaType.GenSetName);
            if (meta != null)
            {
                meta.BusinessID = item.BusinessID;
                if (item.IsFormatDescrible)
                {
                    meta.SetFormatDescribe(item.Name, item.Text);
                }
                else
                {
                    meta.Name = item.Name;
                    meta.Text = item.Text;
                }
            }
        }
        #endregion

        #region "方法-状态"
        //名称改变
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            // The base class handles the names first. Then, unless an undo command is running, the
            // stereotype text at the location given by Stereotype.LocType is refreshed.
            base.OnStereotypeNameChanged(oldNames, newNames);
            //
            if (!Diagram.IsOperatingUndoCommand) SetStereotypeMeta(Stereotype.LocType, true);
        }
        /// <summary>
        /// Start and End take the friend name of that endpoint's stereotype and anchor the text
        /// there; any other location uses the line's own stereotype at Center. The first matching
        /// stereotype text is updated through the diagram, or a new one is created.
        /// </summary>
        private void SetStereotypeMeta(StereotypeLocType locType, bool isCallCreated)
        {
            string text = null;
            StandardPointType standardType = StandardPointType.None;
            TextMetaType metaType = TextMetaType.Stereotype;
            if (locType == StereotypeLocType.Start)
            {
                text = Start.Stereotype.FriendName;
                standardType = StandardPointType.Start;
            }
            else if (locType == StereotypeLocType.End)
            {
                text = End.Stereotype.FriendName;
                standardType = StandardPointType.End;
            }
            else
            {
                text = Stereotype.FriendName;
                standardType = StandardPointType.Center;
            }
            ITextMeta met = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Stereotype && s.StandardPointType == standardType);
            if (met == null)
            {
                CreateTextElement(null, null, text, metaType, standardType, false, isCallCreated);
            }
            else
            {
                Diagram.UpdateValue(met, "Text", text);
            }
        }
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // A stereotype text is created only when the line already has stereotype names, using
            // the line's own stereotype at the center.
            if (!Stereotype.Names.IsEmpty())
            {
                SetStereotypeMeta(StereotypeLocType.Element, true);
            }
        }

        #endregion

        #region "方法-IReadWriteEntity 接口实现"
        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            //
            base.OnMouseDown(e);
            // The mouse position is converted from diagram to scene coordinates to compare with
            // the scene-space mark. After the base handler runs, a press on the mark while it is
            // selected and visible moves every attached text back to its original location.
            if (GetLocRecoveryMarkRect().Contains(Diagram.GetScenePtByDiagramPt(Diagram.GetMousePos(e))) && VisibleSelectedMark && Selected)
            {
                var metas = GetAllTextMeta();
                foreach (var meta in metas)
                {
                    var att = meta as LineAttachText;
                    att.RecoverOriLocation();
                }
            }
        }
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Template output nests TextMeta's own values under textMeta, which ReadValueFrom
            // reads back in template mode.
            if (isTemplate)
            {
                EntityDefinition ed = new EntityDefinition("textMeta", "textMeta");
                entities.Add(ed);
                TextMeta.WriteValueTo(ed.Entities, isTemplate);
            }
            //
            if (SToTPoints.Count > 0)
            {
                // Points are written as x,y pairs separated by single spaces with no trailing
                // space, so (1,2),(3,4) becomes 1,2 3,4; an empty list writes nothing.
                string s = null;
                for (int i = 0; i < SToTPoints.Count; i++)
                {
                    s = s + SToTPoints[i].X.ToString() + "," + SToTPoints[i].Y.ToString() + (i == SToTPoints.Count - 1 ? null : " ");
                }
                if (s != null) entities.Add(new EntityDefinition("st", s));
            }
            //
            if (TToSPoints.Count > 0)
            {
                string s = null;
                for (int i = 0; i < TToSPoints.Count; i++)
                {
                    s = s + TToSPoints[i].X.ToString() + "," + TToSPoints[i].Y.ToString() + (i == TToSPoints.Count - 1 ? null : " ");
                }
                if (s != null) entities.Add(new EntityDefinition("ts", s));
            }

        }
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            //
            if (isTemplate && Diagram != null)
            {
                // Only a template read with a diagram restores anything here. The textMeta values
                // go into TextMeta, and then the center stereotype text takes its font from the
                // stereotype entry.
                entities.ReadValueFrom("textMeta", (ed) =>
                {
                    TextMeta.ReadValueFrom(ed.Entities, isTemplate);
                }, !isTemplate);
                //绑定 visibleType  stereotype
                var meta = GetAllTextMeta().FirstOrDefault(s => s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.Stereotype);
                if (meta != null)
                {
                    entities.ReadValueFrom("stereotype", (ed) =>
                    {
                        meta.FontPattern.ReadValueFrom(ed.Entities, isTemplate);
                        entities.ReadValueFrom("visibleType", (sd) =>
                        {
                            // An unparsable visibleType reads as 0; the text is hidden only when
                            // the value equals DoNotDisplay.
                            int.TryParse(sd.Value, out int value);
                            StereotypeVisibleStyle style = (StereotypeVisibleStyle)value;
                            meta.Visible = style != StereotypeVisibleStyle.DoNotDisplay;
                        }, !isTemplate);
                    }, !isTemplate);
                }
            }
        }
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            // Captions stashed before the diagram existed become flow texts now, and a caption in
            // JSON form is treated as a format description. Each field is then cleared so a second
            // call does not create the text again.
            if (!string.IsNullOrEmpty(m_flowCaption1))
            {
                CreateOrUpdateItemFlowText(Diagram, m_flowCaption1, true, TextParser.IsJsonStr(m_flowCaption1));
                m_flowCaption1 = null;
            }
            if (!string.IsNullOrEmpty(m_flowCaption2))
            {
                CreateOrUpdateItemFlowText(Diagram, m_flowCaption2, false, TextParser.IsJsonStr(m_flowCaption2));
                m_flowCaption2 = null;
            }
        }
        #endregion
        #region ITextOper成员

        public void SetTextVisible(bool visible)
        {
            // Visibility goes through Diagram.UpdateValue, and only when it would change, so
            // repeated calls with the same value make no diagram update.
            if (TextMeta != null && TextMeta.Visible != visible)
            {
                Diagram.UpdateValue(TextMeta, "Visible", visible);
            }
        }
        #endregion
        /// <summary>
        /// 清除起始位置数据，只重新计算
        /// </summary>
        public override void ClearEndPointPosition()
        {
            base.ClearEndPointPosition();
            // After the base class clears the endpoint data, the attached texts are laid out
            // again, unless there is no diagram or an undo command is replaying changes.
            if (Diagram != null && !Diagram.IsOperatingUndoCommand) ResetAllTextMetasBorderPoints(Diagram);
        }
    }
}
