/*
 * Draws an interactive slider on top of the progress-bar base: a track inset 10 units from the
 * bounds, evenly spaced ticks, a pentagon thumb placed by Value, and numeric labels. The layout is
 * horizontal or vertical, chosen by IsVertical. A left-button press on the thumb's rectangle arms
 * m_down, moves map the pointer back to a clamped value held in m_value, and the release commits
 * it to Value. The interval count is clamped by its setter, can be set through a business update,
 * and is saved and loaded with the element's values.
 */
#pragma warning disable SA1200 // Using directives should be placed correctlya

using MelveRel.DiagramMap.Core.Common;
using static MelveRel.DiagramMap.Core.Common.FillPattern;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using CommonFun = MelveRel.DiagramMap.Core.Common.CommonFun;
using System.Collections.ObjectModel;
using Cursors = MelveRel.DiagramMap.Core.Common.Cursors;
using GeoToolkit = MelveRel.DiagramMap.Core.Common.GeoToolkit;
using Pens = MelveRel.DiagramMap.Core.Common.Pens;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    /// <summary>
    /// Defines a simulation slider which allowed to get value in interact mode.
    /// </summary>
    public class SimSlider : SimProgressBar
    {
        /// <summary>
        /// Candidate value during a drag: copied from Value on a press over the thumb, updated by
        /// moves, and written to Value on release.
        /// </summary>
        private float m_value;
        /// <summary>
        /// True only when the last press landed inside the thumb's bounding rectangle; gates both
        /// move and release handling.
        /// </summary>
        private bool m_down;
        /// <summary>
        /// Top and bottom colors of the thumb's gradient fill.
        /// </summary>
        private Color _sliderFillColor1 = Color.FromRgb(255, 255, 255);
        private Color _sliderFillColor2 = Color.FromRgb(213, 213, 213);
        private Color _sliderBorderColor = Color.FromRgb(85, 85, 85);
        /// <summary>
        /// Used for the track line, the tick marks and the thumb border.
        /// </summary>
        private Color _gridColor = Color.FromRgb(170, 170, 170);

        /// <summary>
        /// Number of gaps between ticks; the track gets one more tick and label than this.
        /// </summary>
        private int _intervalCount = 5;
        /// <summary>
        /// Gap between the track and the tick marks; labels start after this gap plus the tick
        /// length.
        /// </summary>
        private int _lineToGridDis = 10;
        private int _gridLength = 5;
        /// <summary>
        /// Inset of both track ends from the element's bounds. Every drawing and pointer
        /// calculation recomputes the track from it.
        /// </summary>
        private int _toEdge = 10;

        /// <summary>
        /// 鼠标按下的状态
        /// </summary>
        private MouseButton m_mouseButton = MouseButton.None;

        public SimSlider()
        {
            DefaultWidth = 200;
            DefaultHeight = 50;
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            BorderPattern.IsDraw = false;
        }

        /// <summary>
        /// 获取总间隔的数量
        /// </summary>
        public int IntervalCount
        {
            get { return _intervalCount; }
            set
            {
                // Changes are ignored while ReadOnly or when the value equals the current count.
                // Values at or below zero and values above 10 both become 10, so a count set here
                // stays within 1 to 10.
                if (_intervalCount != value && !ReadOnly)
                {
                    if (value <= 0)
                    {
                        value = 10;
                    }
                    else if (value > 10)
                    {
                        value = 10;
                    }

                    _intervalCount = value;

                    if (_intervalCount == 0)
                    {
                        _intervalCount = 1;
                    }
                }
            }
        }

        public override int DefaultWidth => 200;

        public override int DefaultHeight => 50;

        protected override void DawHorBar(DrawingContext context, IDiagram dgm)
        {
            // The track runs from the top-left corner inset by 10 to the top-right corner inset by
            // 10, at one height; a 200-wide element gives a 180-unit track. The thumb is drawn
            // after the track so it lies over it.
            var scenePt = GetScenePos(false);
            var p1 = new Point(scenePt[0].X + _toEdge, scenePt[0].Y + _toEdge);
            var p2 = new Point(scenePt[1].X - _toEdge, p1.Y);
            DrawHorGridLine(context, dgm, p1, p2);
            DrawHorSlider(context, dgm);
            DrawHorText(context, dgm, p1, p2);
        }

        /// <summary>
        /// 绘制网格线和节点
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        private void DrawHorGridLine(DrawingContext graphics, IDiagram dgm, Point p1, Point p2)
        {
            var pen = new Pen(_gridColor.ToUInt32(), 1.0, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0);

            Point t1 = dgm.GetDiagramPtByScenePt(p1);
            Point t2 = dgm.GetDiagramPtByScenePt(p2);
            graphics.DrawLine(pen, t1, t2);
            // A white line one unit below the gray track gives it a second edge. Both are drawn in
            // diagram coordinates after conversion.
            graphics.DrawLine(Pens.White, new Point(t1.X, t1.Y + 1), new Point(t2.X, t2.Y + 1));
            // For example, a 180-unit track with 5 intervals gives a spacing of 36, so ticks sit
            // at offsets 0, 36, ..., 180, rounded to whole units. The loop's <= also draws the
            // tick at the far end.
            double dis = 1.0 * (p2.X - p1.X) / _intervalCount;
            double yAxis = p1.Y + _lineToGridDis;

            for (int i = 0; i <= _intervalCount; i++)
            {
                Point gpt1 = new Point(Convert.ToInt32(p1.X + (dis * i)), Convert.ToInt32(yAxis));
                Point gpt2 = new Point(gpt1.X, Convert.ToInt32(yAxis + _gridLength));
                graphics.DrawLine(pen, dgm.GetDiagramPtByScenePt(gpt1), dgm.GetDiagramPtByScenePt(gpt2));
            }
        }

        /// <summary>
        /// 绘制结点
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        private void DrawHorSlider(DrawingContext graphics, IDiagram canvas)
        {
            // The thumb polygon is computed in scene coordinates from Value, then converted as a
            // whole before being filled with the gradient and outlined in the grid color.
            var pt = GetHorSplitPoint();
            var sPt = canvas.GetDiagramPtsByScenePts(pt);
            var sliderBrush = CommonFun.GetFillBrush(_sliderFillColor1, _sliderFillColor2, RegionFillMode.Gradation);
            var borderPen = new Pen(_gridColor.ToUInt32(), 1.0, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0);
            graphics.DrawPolygon(sliderBrush, borderPen, sPt);
        }

        /// <summary>
        /// 绘制网格线的值
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="dgm">Diagram.</param>
        /// <param name="p1">开始点.</param>
        /// <param name="p2">结束点.</param>
        private void DrawHorText(DrawingContext graphics, IDiagram dgm, Point p1, Point p2)
        {
            // Labels sit below the ticks, 15 units under the track, and their values step by
            // (MaxValue - MinValue) / count; range 0..10 with 4 intervals gives 0, 2.5, 5, 7.5,
            // 10.
            double dis = 1.0 * (p2.X - p1.X) / _intervalCount;
            double val = 1.0f * (MaxValue - MinValue) / _intervalCount;
            double yAxis = p1.Y + _lineToGridDis + _gridLength;
            for (int i = 0; i <= _intervalCount; i++)
            {
                double x = p1.X + Convert.ToInt32(dis * i);
                double tempValue = MinValue + (val * i);
                // Inner labels whose fractional remainder prints with a '.' are skipped, while the
                // first and last are always drawn. In the 0..10 by 4 case this shows only 0, 5 and
                // 10.
                if ((tempValue % 1).ToString().Contains('.') && i != 0 && i != _intervalCount)
                {
                }
                else
                {
                    // The end label shows MaxValue itself rather than MinValue + val * count.
                    if (i == _intervalCount)
                    {
                        tempValue = MaxValue;
                    }

                    var str = tempValue.ToString();
                    if (str != null)
                    {
                        var size = dgm.MeasureString(str, TextMeta.FontPattern);
                        // The x is moved left by half the measured width, rounded to an integer,
                        // to center the label under its tick.
                        x -= Convert.ToInt32(size.Width / 2);
                        var formattedText = GetFormattedText(str);
                        if (formattedText != null)
                        {
                            graphics.DrawText(formattedText, dgm.GetDiagramPtByScenePt(new Point(x, yAxis)));
                        }
                    }
                }
            }
        }

        private FormattedText GetFormattedText(string text)
        {
            // Null or empty text yields null, which both label methods check before drawing.
            if (!string.IsNullOrEmpty(text))
            {
                var weight = TextMeta.FontPattern.IsBold ? FontWeight.Bold : FontWeight.Regular;
                var typeFace = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle, weight);
                // Text uses the invariant culture, left-to-right flow, the element's font name,
                // style, size and brush, and centered alignment. The weight is bold only when the
                // font pattern's IsBold is set.
                var formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeFace, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush) { TextAlignment = TextAlignment.Center };
                return formattedText;
            }

            return null;
        }

        protected override void DawVerBar(DrawingContext context, IDiagram dgm)
        {
            var scenePt = GetScenePos(false);
            // In the vertical layout the track runs down the right side, from the top-right corner
            // inset 10 left and 10 down to the bottom-right corner inset 10 up.
            var p1 = new Point(scenePt[1].X - _toEdge, scenePt[1].Y + _toEdge);
            var p2 = new Point(p1.X, scenePt[2].Y - _toEdge);
            DrawVerGridLine(context, dgm, p1, p2);
            DrawVerSlider(context, dgm);
            DrawVerText(context, dgm, p1, p2);
        }

        /// <summary>
        /// 绘制网格线和节点
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="dgm">Diagram.</param>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        private void DrawVerGridLine(DrawingContext graphics, IDiagram dgm, Point p1, Point p2)
        {
            var pen = new Pen(_gridColor.ToUInt32(), 1.0, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0);

            Point t1 = dgm.GetDiagramPtByScenePt(p1);
            Point t2 = dgm.GetDiagramPtByScenePt(p2);
            graphics.DrawLine(pen, t1, t2);
            // The white companion line is one unit left of the gray track.
            graphics.DrawLine(Pens.White, new Point(t1.X - 1, t1.Y), new Point(t2.X - 1, t2.Y));
            // Ticks lie left of the track, running from 15 units (gap plus tick length) away to 10
            // units away. Their Y positions are rounded to whole units.
            double dis = (p2.Y - p1.Y) / _intervalCount;
            double xAxis = p1.X - _lineToGridDis - _gridLength;

            for (int i = 0; i <= _intervalCount; i++)
            {
                Point gpt1 = new Point(xAxis, Convert.ToInt32(p1.Y + (dis * i)));
                Point gpt2 = new Point(xAxis + _gridLength, gpt1.Y);
                graphics.DrawLine(pen, dgm.GetDiagramPtByScenePt(gpt1), dgm.GetDiagramPtByScenePt(gpt2));
            }
        }

        /// <summary>
        /// 绘制结点
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        private void DrawVerSlider(DrawingContext graphics, IDiagram canvas)
        {
            var pt = GetVerSplitPoint();
            var sPt = canvas.GetDiagramPtsByScenePts(pt);
            var sliderBrush = CommonFun.GetFillBrush(_sliderFillColor1, _sliderFillColor2, RegionFillMode.Gradation);
            var borderPen = new Pen(_gridColor.ToUInt32(), 1.0, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0);
            graphics.DrawPolygon(sliderBrush, borderPen, sPt);
        }

        /// <summary>
        /// 绘制网格线的值
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="p1">开始点.</param>
        /// <param name="p2">结束点.</param>
        private void DrawVerText(DrawingContext graphics, IDiagram dgm, Point p1, Point p2)
        {
            // Labels count upward from the bottom: label i is placed at p2.Y - dis * i, raised by
            // half its height to center it on the tick, and right-aligned to end at the ticks'
            // left edge. Unlike the horizontal labels, every value is drawn, fractional ones
            // included.
            double dis = (p2.Y - p1.Y) / _intervalCount;
            var val = 1.0f * (MaxValue - MinValue) / _intervalCount;
            double xAxis = p1.X - _lineToGridDis - _gridLength;
            for (var i = 0; i <= _intervalCount; i++)
            {
                var tempValue = MinValue + (val * i);
                var str = tempValue.ToString();
                if (str != null)
                {
                    var size = dgm.MeasureString(str, TextMeta.FontPattern);
                    var x = Convert.ToInt32(xAxis - size.Width);
                    var y = Convert.ToInt32(p2.Y - (dis * i) - (size.Height / 2));
                    var formattedText = GetFormattedText(str);
                    if (formattedText != null)
                        graphics.DrawText(formattedText, dgm.GetDiagramPtByScenePt(new Point(x, y)));
                }
            }
        }

        /// <summary>
        /// 根据水平或是垂直的模式获取结点区域
        /// </summary>
        /// <returns>The split point.</returns>
        private Point[] GetSplitePoint()
        {
            // Gives the thumb shape for the current orientation, so hit testing and mouse-down
            // test the same area that is drawn.
            if (IsVertical)
            {
                return GetVerSplitPoint();
            }
            else
            {
                return GetHorSplitPoint();
            }
        }

        /// <summary>
        /// 获取水平模式下的区域
        /// </summary>
        /// <returns>The hor split point.</returns>
        private Point[] GetHorSplitPoint()
        {
            var scenePt = GetScenePos(false);
            var p1 = new Point(scenePt[0].X + _toEdge, scenePt[0].Y + _toEdge);
            var p2 = new Point(scenePt[1].X - _toEdge, p1.Y);
            int width = 8, height = 15;
            // The thumb's distance along the track is Value's share of the range; Value 50 in
            // 0..100 on a 180-unit track gives 90 units from the left end.
            double dis = (Value - MinValue) * (p2.X - p1.X) / (MaxValue - MinValue);
            var p = new Point(Convert.ToInt32(p1.X + dis), p1.Y);
            // The integer sizes 8 and 15 give a downward-pointing pentagon. With the anchor at (x,
            // y) the corners are (x-4, y-5), (x+4, y-5), (x+4, y+5), the tip (x, y+10) and (x-4,
            // y+5).
            var p3 = new Point(p.X - (width / 2), p.Y - (height / 3));
            var p5 = new Point(p3.X + width, p3.Y);
            var p6 = new Point(p5.X, p5.Y + ((height * 2) / 3));
            var p7 = new Point(p.X, p6.Y + (height / 3));
            var p10 = new Point(p3.X, p6.Y);
            return new[] { p3, p5, p6, p7, p10 };
        }

        /// <summary>
        /// 获取垂直模式下的区域
        /// </summary>
        /// <returns>The ver split point.</returns>
        private Point[] GetVerSplitPoint()
        {
            var scenePt = GetScenePos(false);
            var p1 = new Point(scenePt[1].X - _toEdge, scenePt[1].Y + _toEdge);
            var p2 = new Point(p1.X, scenePt[2].Y - _toEdge);
            int height = 15, width = 8;

            // Distance is measured up from the bottom end, so larger values sit higher on the
            // track.
            double dis = (Value - MinValue) * (p2.Y - p1.Y) / (MaxValue - MinValue);
            var p = new Point(p1.X, Convert.ToInt32(p2.Y - dis));
            // The vertical thumb points left. With anchor (x, y) the corners are the tip (x-10,
            // y), (x-5, y-4), (x+5, y-4), (x+5, y+4) and (x-5, y+4).
            var p3 = new Point(p.X - ((height * 2) / 3), p.Y);
            var p5 = new Point(p3.X + (height / 3), p3.Y - (width / 2));
            var p6 = new Point(p3.X + height, p5.Y);
            var p7 = new Point(p6.X, p6.Y + width);
            var p10 = new Point(p5.X, p7.Y);
            return new[] { p3, p5, p6, p7, p10 };
        }

        /// <summary>
        /// 根据坐标点区域获取值.
        /// </summary>
        /// <returns>The value by point.</returns>
        /// <param name="point">Point.</param>
        private double GetValueByPoint(Point point)
        {
            // Inverse of the thumb placement, used while dragging. Results outside the range are
            // clamped by the mouse-move handler.
            if (IsVertical)
            {
                return GetValueByPointWhenVer(point);
            }
            else
            {
                return GetValueByPointWhenHor(point);
            }
        }

        /// <summary>
        /// 水平模式下根据坐标点获取值
        /// </summary>
        /// <returns>The value by point when hor.</returns>
        /// <param name="point">Point.</param>
        private double GetValueByPointWhenHor(Point point)
        {
            var scenePt = GetScenePos(false);
            var p1 = new Point(scenePt[0].X + _toEdge, scenePt[0].Y + _toEdge);
            var p2 = new Point(scenePt[1].X - _toEdge, p1.Y);

            // Linear map from pointer X to value. With a track from x 10 to 190, range 0..100 and
            // the pointer at x 100, the result is 100 / 180 * 90 = 50.
            return MinValue + ((MaxValue - MinValue) / (p2.X - p1.X) * (point.X - p1.X));
        }

        /// <summary>
        /// 垂直模式下根据坐标点获取值
        /// </summary>
        /// <returns>The value by point when ver.</returns>
        /// <param name="point">Point.</param>
        private double GetValueByPointWhenVer(Point point)
        {
            var scenePt = GetScenePos(false);
            var p1 = new Point(scenePt[1].X - _toEdge, scenePt[1].Y + _toEdge);
            var p2 = new Point(p1.X, scenePt[2].Y - _toEdge);
            // Measured upward from the bottom end p2, matching the vertical thumb placement.
            return MinValue + ((MaxValue - MinValue) / (p2.Y - p1.Y) * (p2.Y - point.Y));
        }

        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            // Only adjusts a hit the base already reported. The thumb test uses the thumb's
            // bounding rectangle in scene coordinates.
            var hitTest = base.OnHitTest(dgm, scenePt, state);
            if (hitTest != null)
            {
                var p = GetSplitePoint();
                var sliderRect = GeoToolkit.GetRect(p);
                var pt = scenePt;
                if (sliderRect.Contains(pt))
                {
                    // Over the thumb both cursors become the default one, and a press there
                    // reports HitTestCode.None instead of the base result's code.
                    hitTest.DragCursor = Cursors.Default;
                    hitTest.HoverCursor = Cursors.Default;
                    if (state == MouseState.Down)
                    {
                        hitTest.Code = HitTestCode.None;
                    }
                }
            }

            return hitTest;
        }

        protected override void UpdatePropertyValue(
            IDiagram dgm,
            ITextMeta[] textMetas,
            BusinessUpdateContent content)
        {
            // This update type carries the interval count as the text of its first item. An empty
            // item list or null text changes nothing.
            if (content.UpdateType == 393233)
            {
                var val = content.Items.Count > 0 ? content.Items[0].Text : null;

                if (val == null)
                    return;

                // Convert.ToInt32 throws when the trimmed text is not an integer.
                var count = content.Items.Count > 0 ? Convert.ToInt32(val.Trim()) : 0;

                if (dgm != null)
                {
                    // With a diagram, the change goes through dgm.UpdateValue under the name
                    // "IntervalCount". Without one, the field is written directly, skipping the
                    // setter's ReadOnly check and its 1 to 10 clamp.
                    dgm.UpdateValue(this, "IntervalCount", count);
                }
                else
                {
                    _intervalCount = count;
                }
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // After base creation, the label font is set to normal style and a dark gray color.
            TextMeta.FontPattern.FontStyle = FontStyle.Normal;
            TextMeta.FontPattern.FontColor = Color.FromRgb(42, 42, 42);
        }

        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            // The pressed button is kept for the move and release handlers.
            m_mouseButton = e.GetMouseButton(Diagram);
            var sPt = GetSplitePoint();
            var sliderRect = GeoToolkit.GetRect(sPt);
            var pt = Diagram.GetScenePtByDiagramPt(Diagram.GetMousePos(e));
            // Only a press inside the thumb's bounding rectangle, compared in scene coordinates,
            // arms dragging. m_value then starts from Value, so a release without movement leaves
            // the value unchanged.
            if (sliderRect.Contains(pt))
            {
                m_down = true;
                m_value = Convert.ToSingle(Value);
            }
            else
            {
                m_down = false;
            }
        }

        public override void OnMouseMove(PointerEventArgs e)
        {
            var pos = Diagram.GetScenePtByDiagramPt(Diagram.GetMousePos(e));
            // Moves count only after a left-button press on the thumb. The computed value is
            // clamped to MinValue..MaxValue, stored in m_value, and the diagram is invalidated so
            // it repaints.
            if (m_mouseButton == MouseButton.Left && m_down)
            {
                var val = Convert.ToSingle(GetValueByPoint(pos));
                if (val < MinValue)
                    val = MinValue;
                else if (val > MaxValue)
                    val = MaxValue;
                m_value = val;
                Diagram.Invalidate();
            }
        }

        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            // Commits the dragged value only for a left-button drag that started on the thumb.
            if (m_down && m_mouseButton == MouseButton.Left)
            {
                Value = m_value;
            }
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Stores the interval count under "intervalCount" alongside the base values.
            entities.Add(new EntityDefinition("intervalCount", _intervalCount.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "intervalCount", ed =>
            {
                // Text that does not parse as an integer leaves the current count. A parsed value
                // is stored directly, without the setter's clamp.
                if (int.TryParse(ed.Value, out var count))
                    _intervalCount = count;
            }, !isTemplate);
        }
    }
}
