/*
 * Places and draws a text label attached to a relation line, whose position is kept as an offset
 * (LenX, LenY) from a standard point on the line: its centre, its start or its end. The Calc
 * methods derive a default offset from the angle of the relevant line segment and the text size,
 * store it in m_stdx/m_stdy, and copy it into LenX/LenY. ReGetBorderPoints recomputes that default
 * only while the current offset still equals it, so a label the user has dragged keeps its place;
 * MoveComplete then turns the drag result back into an offset. Drawing adds an optional 16×16 icon
 * and, for the main text, a direction arrow beside the label.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using System;

namespace MelveRel.DiagramMap.Core.Model.Text
{
    /// <summary>
    /// 关系线文本附着类
    /// </summary>
    public class LineAttachText : AttachText
    {
        #region 标准坐标

        /// <summary>
        /// Default offset last computed by the Calc methods. LenX/LenY equal to these values means
        /// the label sits at its computed spot rather than at a user-chosen one.
        /// </summary>
        private double m_stdx = 0;
        private double m_stdy = 0;

        #endregion

        #region 箭头尺寸

        /// <summary>
        /// Size of the text arrow triangle: the base is m_arrowHeight tall and the tip lies
        /// m_arrowWidth past it.
        /// </summary>
        private int m_arrowWidth = 12;
        private int m_arrowHeight = 8;

        #endregion

        #region 基础信息

        /// <summary>
        /// 图元类型
        /// </summary>
        public override MapType MapType
        {
            get
            {
                return MelveRel.DiagramMap.Core.Common.MapType.LineText;
            }
        }

        /// <summary>
        /// 标识符是否不固定在线上
        /// </summary>
        public bool NoFixedText { get; set; }

        /// <summary>
        /// 由控件自己定位
        /// </summary>
        public bool ControlLoactionBySelf { get; set; } = false;

        /// <summary>
        /// 是否位于原始位置
        /// </summary>
        /// <returns></returns>
        public bool TextIsOriLocation()
        {
            // Without text or icon there is nothing placed, so the label counts as being at its
            // original location.
            if (!string.IsNullOrEmpty(FullText) || Icon != null)
            {
                return m_stdx == m_lenX && m_stdy == m_lenY;
            }
            return true;
        }


        #endregion

        #region 绘制对象

        /// <summary>
        /// 绘制事件
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            ILine line;
            base.Draw(context, dgm);
            if (Visible)
            {
                IImage image = GetIcon();
                if (image != null)
                {
                    // x and y stay 0 when no position can be found, and the check further down
                    // then skips drawing the icon.
                    double x = 0;
                    double y = 0;
                    Rect sRect = GetSceneRectangle();
                    // An empty scene rectangle means the label has no text area, so the icon goes
                    // 8 above the parent line's centre point.
                    if (sRect == ExtendClass.EmptyRect)
                    {
                        if (Parent != null)
                        {
                            Point[] ppts = Parent.GetScenePos(false);
                            Point epi = ((Line.Line)Parent).GetCenterPoint();
                            x = epi.X + 0;
                            y = epi.Y - 8;
                        }
                    }
                    else
                    {
                        Rect drect = dgm.GetDiagramRectangle(sRect);
                        // Right-aligned inside the label with a 1-unit margin and centred
                        // vertically. For a rectangle with Right 200, Top 50 and Height 20, the
                        // icon lands at (183, 52).
                        x = drect.Right - 16 - 1;
                        y = drect.Top + (drect.Height - 16) / 2;
                    }

                    //绘制文本右侧图标，暂不支持矢量图标。
                    if (x != 0 && y != 0)
                    {
                        Rect dest = new Rect(x, y, 16, 16);
                        // Only Bitmap and SvgImage are drawn; a bitmap is scaled from its full
                        // source size into the 16×16 destination, and any other IImage type is
                        // skipped.
                        if (image is Avalonia.Media.Imaging.Bitmap)
                            image.Draw(context, new Rect(0, 0, image.Size.Width, image.Size.Height), dest);
                        else if (image is Avalonia.Svg.Skia.SvgImage)
                            context.DrawImage(image, dest);
                    }
                }
            }

            //判断是否需要绘制箭头
            if (IsMainText && (Parent as ILine)?.ShowArrowInText == true)
            {
                // Only the main text of a line whose ShowArrowInText is true gets the direction
                // arrow.
                line = Parent as ILine;
                DrawTextArrow(context, dgm, line);
            }
        }

        /// <summary>
        /// 绘制文本箭头
        /// </summary>
        private void DrawTextArrow(DrawingContext graphics, IDiagram dgm, ILine line)
        {
            Point cptS = GetCenterPoint();
            Point[] sPoints = ((IElement)line).GetScenePos();
            int bNo = 0;
            double distance;
            // Finds the line segment nearest to the label centre; bNo is that segment's start
            // index, so the segment runs from sPoints[bNo] to sPoints[bNo + 1].
            GeoToolkit.PointToLineDistance(cptS, sPoints, out bNo, out distance);
            Point pts = sPoints[bNo];
            Point pte = sPoints[bNo + 1];
            Point[] sps = null;
            double degrees = GeoToolkit.RadiansToDegrees(GeoToolkit.Angle(pts, pte));
            // Segments whose angle lies in [-90, 90] get the arrow on the right of the label and
            // the rest get it on the left. An angle outside [-180, 180] leaves sps null, and no
            // arrow is drawn.
            if (degrees >= 0 && degrees <= 90 || (degrees < 0 && degrees >= -90))
            {
                sps = (GetArrowPoints(false, degrees));
            }
            else if (degrees > 90 && degrees <= 180 || (degrees < -90 && degrees >= -180))
            {
                sps = (GetArrowPoints(true, degrees));
            }
            // The triangle is built in scene coordinates and converted to diagram coordinates
            // before it is filled and outlined in black.
            if (sps != null && sps.Length == 3)
                graphics.DrawPolygon(Brushes.Black, Pens.Black, dgm.GetDiagramPtsByScenePts(sps));
        }

        /// <summary>
        /// 绘制箭头线
        /// </summary>
        /// <param name="isLeft"></param>
        /// <param name="degrees"></param>
        private Point[] GetArrowPoints(bool isLeft, double degrees)
        {
            Rect sRect = GetSceneRectangle();
            // Builds an unrotated triangle pointing in +X and vertically centred on the label.
            // With sRect.Right = 100 and a centre Y of 50 on the right side, startx = 102, the
            // base runs from (102,46) to (102,54), the tip is at (114,50) and the pivot pc is
            // (108,50); integer division makes the half sizes 4 and 6.
            double cptY = sRect.Y + sRect.Height / 2;
            int width = m_arrowWidth;
            int height = m_arrowHeight;
            double startx;
            if (isLeft)
                startx = sRect.Left - width - 2;
            else
                startx = sRect.Right + 2;

            Point ps = new Point(startx, cptY - height / 2);
            Point pe = new Point(ps.X, cptY + height / 2);
            Point p_cross = new Point(startx + width, cptY);
            Point pc = new Point(startx + width / 2, cptY);


            // All three corners are turned by the segment angle about the triangle's own centre,
            // so the arrow follows the line direction without moving away from the label.
            Point psn = GeoToolkit.RotatePoint(pc, degrees, ps);
            Point pen = GeoToolkit.RotatePoint(pc, degrees, pe);
            Point p_crossn = GeoToolkit.RotatePoint(pc, degrees, p_cross);
            return new Point[] { psn, pen, p_crossn };
        }

        #endregion

        #region 线标识绘制操作

        /// <summary>
        /// 绘制标识线
        /// </summary>
        /// <param name="context"></param>
        /// <param name="coordRc"></param>
        protected override void DrawFocus(DrawingContext context, Rect coordRc)
        {
            // The focus frame appears only when the label itself or its parent line is selected,
            // so selecting a line also highlights its labels.
            if (AllowDrawFocusBorder && FocusPen != null && Parent != null)
            {
                var drrc = new Rect(coordRc.X, coordRc.Y, coordRc.Width, coordRc.Height);

                //调整范围
                if (Selected || Parent.Selected)
                {
                    context.DrawRectangle(FocusPen, drrc);
                }
            }
        }

        /// <summary>
        /// 绘制移动访问
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="mov"></param>
        /// <param name="screenPs"></param>
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
            if (MouseUpState == false)
            {
                // While the drag is still in progress, a guide line is drawn from the label's
                // standard point on the line to the edge of the dragged frame.
                Point cptS = dgm.GetDiagramPtByScenePt(GetStandardPoint(dgm));
                Point[] sps = (screenPs);
                // The frame centre is taken from the X midpoint of points 0 and 1 and the Y
                // midpoint of points 1 and 2. The crossing of centre→standard point with the frame
                // outline becomes the guide's far end, and no guide is drawn if GetCrossPoint
                // finds no crossing.
                double cx = (sps[0].X + sps[1].X) / 2;
                double cy = (sps[1].Y + sps[2].Y) / 2;
                Point pt = GeoToolkit.GetCrossPoint(sps, new Point(cx, cy), cptS);
                if (pt != ExtendClass.EmptyPoint)
                {
                    context.DrawLine(FocusPen, pt, cptS);
                }
            }
        }

        /// <summary>
        /// 获取标准点
        /// </summary>
        public Point GetStandardPoint(IDiagram dgm)
        {
            // The anchor from which LenX/LenY are measured. When the parent is not a line, or the
            // type matches no case, EmptyPoint is returned.
            if (Parent is ILine line)
            {
                switch (StandardPointType)
                {
                    case StandardPointType.Center:
                        return line.GetCenterPoint();
                    case StandardPointType.Start:
                        return line.Start.GetCrossPoint();
                    case StandardPointType.End:
                        return line.End.GetCrossPoint();
                }
            }
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 点击测试对象
        /// </summary>
        /// <param name="dgm">当前图</param>
        /// <param name="scenePt">当前坐标位置</param>
        /// <param name="state">鼠标操作状态</param>
        /// <returns>返回操作对象信息</returns>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            // The hit area is the label's full scene polygon, including the icon strip that
            // ReGetBorderPoints adds.
            Point[] sPs = GetScenePos();
            if (GeoToolkit.PtInPolygon(sPs, scenePt))
            {
                HitTest ht = new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
                return ht;
            }
            return null;
        }

        #endregion

        #region 操作方法

        /// <summary>
        /// 判断文本是否在标准坐标上
        /// </summary>
        /// <param name="operCmd"></param>
        private void CalcStandardLenXAndLenY(bool operCmd = true)
        {
            // Centre labels choose between user-control placement, free placement and fixed
            // main-text placement; start and end labels use the endpoint rules.
            if (StandardPointType == StandardPointType.Center)
            {
                if (ControlLoactionBySelf)
                {
                    CalcUserControlTextLenXAndLenY();
                }
                else
                {
                    if (NoFixedText)
                        CalcNoFixedTextStandardLenXAndLenY();
                    else
                        CalcMainTextStandardLenXAndLenY();
                }
            }
            else
            {
                CalcEndPointStandardLenXAndLenY();
            }
            // The sub-calculations may return early and leave m_stdx/m_stdy unchanged. Whatever
            // values are held are still copied into LenX/LenY, so after this call the label reads
            // as being at its standard place.
            if (LenX != m_stdx || LenY != m_stdy)
            {
                LenX = m_stdx;
                LenY = m_stdy;
            }
        }

        /// <summary>
        /// 计算由控件定位文本
        /// </summary>
        private void CalcUserControlTextLenXAndLenY()
        {

        }

        /// <summary>
        /// 实际标示位置相对标识点标准坐标
        /// </summary>
        /// <returns></returns>
        private void CalcMainTextStandardLenXAndLenY()
        {
            if (Parent is not ILine line) return;
            Point[] pss = line.GetScenePos();
            // Exits without changing the offset when the line has no points or the centre point
            // lies on no segment (bNo == -1).
            if (pss.Length == 0) return;
            Size S = line.GetCenterTextSize();
            Point pc = line.GetCenterPoint();
            int bNo = line.GetBorderNo(pc);
            if (bNo == -1) return;
            Point p1 = pss[bNo];
            Point p2 = pss[bNo + 1];
            // The segment angle is converted to degrees, and negative values are shifted by 180 so
            // that a direction and its reverse give the same value. For example, -135° becomes
            // 45°.
            double arc = GeoToolkit.Angle(p1, p2) / Math.PI * 180;
            if (arc < 0) arc += 180;
            // Near-horizontal segments, within the tolerance 5 passed to ValueIsEqual, lift the
            // text by half its height. Near-vertical ones shift it right by half its width plus 1.
            // With S = 40×20 at 45°, the offset is (21, -10); at 135° it is (-21, -10).
            if (GeoToolkit.ValueIsEqual(arc, 0, 5) || GeoToolkit.ValueIsEqual(arc, 180, 5))
            {
                m_stdx = 0;
                m_stdy = -S.Height / 2;
            }
            else if (GeoToolkit.ValueIsEqual(arc, 90, 5))
            {
                m_stdx = S.Width / 2 + 1;
                m_stdy = 0;
            }
            else if (arc > 0 && arc < 90)
            {
                m_stdx = S.Width / 2 + 1;
                m_stdy = -S.Height / 2;
            }
            else if (arc > 90 && arc < 180)
            {
                m_stdx = -S.Width / 2 - 1;
                m_stdy = -S.Height / 2;
            }
        }

        /// <summary>
        /// 标识位置相对标识点标准坐标
        /// </summary>
        /// <returns></returns>
        private void CalcNoFixedTextStandardLenXAndLenY()
        {
            if (Parent is not ILine line) return;
            Point[] pss = line.GetScenePos();
            if (pss.Length == 0) return;
            // Measures this label's own text rather than the line's centre text, and anchors on
            // the point the line reports for this particular free label.
            Size S = GetTextMetaSize(Diagram, double.PositiveInfinity);
            Point pc = line.GetStandardPointWhenNoFixedText(this);
            int bNo = line.GetBorderNo(pc);
            if (bNo == -1) return;
            Point p1 = pss[bNo];
            Point p2 = pss[bNo + 1];
            double arc = GeoToolkit.Angle(p1, p2) / Math.PI * 180;
            if (arc < 0) arc += 180;
            // Same angle classes as the main text, with different offsets: a horizontal segment
            // leaves the text centred on the point, and sloped segments shift it sideways by half
            // the text width.
            if (GeoToolkit.ValueIsEqual(arc, 0, 5) || GeoToolkit.ValueIsEqual(arc, 180, 5))
            {
                m_stdx = 0;
                m_stdy = 0;
            }
            else if (GeoToolkit.ValueIsEqual(arc, 90, 5))
            {
                m_stdx = S.Width / 2 + 1;
                m_stdy = -S.Height / 2;
            }
            else if (arc > 0 && arc < 90)
            {
                m_stdx = -S.Width / 2;
                m_stdy = 0;
            }
            else if (arc > 90 && arc < 180)
            {
                m_stdx = S.Width / 2;
                m_stdy = 0;
            }
        }

        /// <summary>
        /// 端点文本相对端点标准坐标
        /// </summary>
        private void CalcEndPointStandardLenXAndLenY()
        {
            // Both the null check and the type check leave the stored offset as it was.
            if (Parent == null) return;
            if (Parent is not ILine line) return;
            Size textSize = GetTextMetaSize(Diagram, double.PositiveInfinity);
            Point[] pss = line.GetScenePos();
            Point p1;
            Point p2;
            IEndPoint endPoint;
            // A start label uses the first segment and an end label uses the last, so the angle is
            // that of the segment touching the endpoint.
            if (StandardPointType == StandardPointType.Start)
            {
                p1 = pss[0];
                p2 = pss[1];
                endPoint = line.Start;
            }
            else
            {
                p1 = pss[pss.Length - 2];
                p2 = pss[pss.Length - 1];
                endPoint = line.End;
            }
            double arc = GeoToolkit.Angle(p1, p2) / Math.PI * 180;
            if (arc < 0) arc += 180;
            // The endpoint is checked only after the angle has been computed; a missing endpoint
            // keeps the previous offset.
            if (endPoint == null) return;
            Point p3 = endPoint.GetCrossPoint();
            int borderNo = endPoint.BorderNo;
            // Except on rectangular lines, the side of the attached element is recomputed from the
            // actual crossing point rather than taken from the endpoint's stored BorderNo.
            if (line.LineType != LineType.Rectangular)
            {
                if (endPoint.AttachElem != null)
                    borderNo = endPoint.AttachElem.GetBorderNo(p3);
            }

            //标志文本总尺寸
            Size totalSize = endPoint.GetAllTextSize();
            CalcuEndPointTextLocation(borderNo, arc, totalSize);
        }

        /// <summary>
        /// 计算坐标偏移量
        /// </summary>
        private void CalcuEndPointTextLocation(int borderNo, double arc, Size totalSize)
        {
            Size size = GetTextMetaSize(Diagram, double.PositiveInfinity);
            // Only border numbers 0 to 3 are handled. Any other value, or an angle class a case
            // does not list, leaves m_stdx/m_stdy as they were.
            switch (borderNo)
            {
                case 0:
                    if (GeoToolkit.ValueIsEqual(arc, 90, 5))
                    {
                        m_stdx = size.Width / 2 + 1;
                        m_stdy = -totalSize.Height / 2;
                    }
                    else if (arc > 0 && arc < 90)
                    {
                        m_stdx = size.Width / 2;
                        m_stdy = -totalSize.Height / 2;
                    }
                    else if (arc > 90 && arc < 180)
                    {
                        m_stdx = -size.Width / 2;
                        m_stdy = -totalSize.Height / 2;
                    }
                    break;
                // On side 1 a segment at 100° gives (size.Width/2, +totalSize.Height/2), which
                // moves the text below the point; the other angle classes move it above.
                case 1:
                    if (GeoToolkit.ValueIsEqual(arc, 0, 5) || GeoToolkit.ValueIsEqual(arc, 180, 5))
                    {
                        m_stdx = size.Width / 2;
                        m_stdy = -totalSize.Height / 2;
                    }
                    else if (arc > 0 && arc < 90)
                    {
                        m_stdx = size.Width / 2 + 1;
                        m_stdy = -totalSize.Height / 2;
                    }
                    else if (arc > 90 && arc < 180)
                    {
                        m_stdx = size.Width / 2;
                        m_stdy = totalSize.Height / 2;
                    }
                    break;
                case 2:
                    if (GeoToolkit.ValueIsEqual(arc, 90, 5))
                    {
                        m_stdx = size.Width / 2 + 1;
                        m_stdy = totalSize.Height / 2;
                    }
                    else if (arc > 0 && arc < 90)
                    {
                        m_stdx = -size.Width / 2;
                        m_stdy = totalSize.Height / 2;
                    }
                    else if (arc > 90 && arc < 180)
                    {
                        m_stdx = size.Width / 2;
                        m_stdy = totalSize.Height / 2;
                    }
                    break;
                case 3:
                    if (GeoToolkit.ValueIsEqual(arc, 0, 5) || GeoToolkit.ValueIsEqual(arc, 180, 5))
                    {
                        m_stdx = -size.Width / 2;
                        m_stdy = -totalSize.Height / 2;
                    }
                    else if (arc > 0 && arc < 90)
                    {
                        m_stdx = -size.Width / 2;
                        m_stdy = totalSize.Height / 2;
                    }
                    else if (arc > 90 && arc < 180)
                    {
                        m_stdx = -size.Width / 2;
                        m_stdy = -totalSize.Height / 2;
                    }
                    break;
            }
        }

        /// <summary>
        /// 重新调整文本图元大小
        /// </summary>
        public override void ResetFormBorderPoints(bool cmdOper)
        {
            //重新调整外部区域大小，便于标识位置调整
            if ((!Visible || string.IsNullOrEmpty(FullText)) && Icon == null) return;
            // With cmdOper true the new points go through the diagram's UpdateBorderPoints;
            // otherwise they are applied straight to this element with AddBorderPoint.
            if (Parent is not ITextOper tp) return;
            Point[] borderPoints = ReGetBorderPoints();

            //默认逻辑
            if (cmdOper)
                ((IDiagramFun)Diagram).UpdateBorderPoints(this, borderPoints);
            else
                AddBorderPoint(borderPoints);
        }

        /// <summary>
        /// 根据源数据按最新值重新获取矩形的所有边界点组合
        /// </summary>
        /// <returns>所有边界点</returns>
        public override Point[] ReGetBorderPoints()
        {
            // No text and no icon, or a parent that cannot measure text, yields an empty point
            // array instead of a rectangle.
            if (string.IsNullOrEmpty(FullText) && Icon == null) return Array.Empty<Point>();
            if (Parent is not ITextOper tp) return Array.Empty<Point>();
            Rect textRect = tp.GetTextMetaRectangle(Diagram, this);
            if (Icon != null)
            {
                //文本为空的情况
                if (string.IsNullOrEmpty(FullText))
                {
                    // An icon with no text has no text size to measure. A one-character text is
                    // set for the measurement and then cleared, so the icon strip gets a height.
                    SetText(null, "1");
                    textRect = tp.GetTextMetaRectangle(Diagram, this);
                    SetText(null, null);
                }
            }
            if (textRect != ExtendClass.EmptyRect)
            {
                // The default offset is recomputed only while the label is still at its standard
                // place; a user-moved offset is kept as it is.
                if (LenX == m_stdx && LenY == m_stdy)
                {
                    CalcStandardLenXAndLenY();
                }
                textRect = new Rect(textRect.X + LenX, textRect.Y + LenY, textRect.Width, textRect.Height);
                // The points are read as corners 0 to 3 (top-left, top-right, bottom-right,
                // bottom-left), as the adjustments below rely on.
                Point[] ps = GeoToolkit.GetPoints(textRect);
                if (Icon != null)
                {
                    int iconWidth = 17;

                    //文本为空的情况
                    if (string.IsNullOrEmpty(FullText))
                    {
                        //调整全部文本区域
                        double width = ps[1].X - ps[0].X;
                        // An icon-only label shrinks to a 17-wide strip centred in the measured
                        // rectangle. With X = 100 and width 40, the strip runs from 111.5 to
                        // 128.5.
                        ps[0] = new Point(ps[0].X + (width - iconWidth) / 2, ps[0].Y);
                        ps[3] = new Point(ps[0].X, ps[3].Y);
                        ps[1] = new Point(ps[0].X + iconWidth, ps[0].Y);
                        ps[2] = new Point(ps[1].X, ps[2].Y);
                    }
                    else
                    {
                        // With text, the right edge moves 17 further right to make room for the
                        // icon.
                        ps[1] = new Point(ps[1].X + iconWidth, ps[0].Y);
                        ps[2] = new Point(ps[1].X, ps[2].Y);
                    }
                }
                return ps;
            }
            return Array.Empty<Point>();
        }

        /// <summary>
        /// 恢复初始位置
        /// </summary>
        public void RecoverOriLocation()
        {
            // Forces the standard offset back into LenX/LenY before rebuilding the border, so the
            // later check in ReGetBorderPoints sees the label at its standard place again.
            CalcStandardLenXAndLenY(true);
            ResetFormBorderPoints(true);
        }

        /// <summary>
        /// 拖动完成时
        /// </summary>
        /// <param name="movElem"></param>
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            SetLenXY(Diagram);
        }

        /// <summary>
        /// 设置位置偏移量
        /// </summary>
        /// <param name="dgm"></param>
        private void SetLenXY(IDiagram dgm)
        {
            if (Parent is ITextOper item)
            {
                // The centre of the dragged border, which defines where the user dropped the
                // label.
                Point cet = GetCenterPoint();
                // With text and an icon, the border extends 17 to the right for the icon strip.
                if (Icon != null && !string.IsNullOrEmpty(FullText))
                    cet = new Point(cet.X - 17 / 2.0, cet.Y);
                Point stdp = GetStandardPoint(dgm);
                Rect mruler = item.GetTextMetaRectangle(dgm, this);
                // x1/y1 give where the unshifted text centre lies relative to the standard point.
                // Subtracting it leaves LenX = cet.X - textCentre.X. For a text centre of
                // (200,100) dropped at (230,90), LenX = 30 and LenY = -10.
                double x1 = (mruler.X + mruler.Width / 2 - stdp.X);
                double y1 = (mruler.Y + mruler.Height / 2 - stdp.Y);
                double x = cet.X - stdp.X - x1; // LenX
                double y = cet.Y - stdp.Y - y1;
                ((IDiagramFun)dgm).UpdateValue(this, new string[] { "LenX", "LenY" }, new object[] { x, y });
            }
        }

        /// <summary>
        /// 将图元值存储到实体表
        /// </summary>
        /// <param name="entities">实体信息列表</param>
        /// <param name="isTemplate">是否模板</param>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Both flags are written only when true and only for non-templates; the key strings
            // must match those that ReadValueFrom looks up.
            if (!isTemplate && NoFixedText) entities.Add(new EntityDefinition("noFixedText", NoFixedText.ToString()));
            if (!isTemplate && ControlLoactionBySelf) entities.Add(new EntityDefinition("ctrlLocSelef", ControlLoactionBySelf.ToString()));
        }

        /// <summary>
        /// 获取实体表值到图元
        /// </summary>
        /// <param name="entities">实体信息列表</param>
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "noFixedText", delegate (EntityDefinition ed)
            {
                // A value that fails to parse sets the flag to false. The !isTemplate argument
                // mirrors WriteValueTo, which writes these keys only for non-templates.
                Boolean.TryParse(ed.Value, out bool temp);
                NoFixedText = temp;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "ctrlLocSelef", delegate (EntityDefinition ed)
            {
                Boolean.TryParse(ed.Value, out bool temp);
                ControlLoactionBySelf = temp;
            }, !isTemplate);
        }

        #endregion
    }
}
