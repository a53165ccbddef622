/*
 * Draws a rectangular progress bar element on a diagram: a gradient fill sized to a float value's
 * share of a min–max range, with the value centered on top as text. The Value, MinValue and
 * MaxValue setters keep the value inside the range, and ValueChanged fires after each accepted
 * change. UpdatePropertyValue handles business updates, routing range and orientation changes
 * through the diagram when one is passed and setting the properties directly otherwise. Toggling
 * IsVertical, directly or through Rotate, turns the border points a quarter turn about the center,
 * and DrawShape picks the horizontal or vertical drawing path from that flag. State is saved and
 * restored as named string entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Input;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    /// <summary>
    /// Progress bar element that starts horizontal, 200 by 20 units, with value 30 in a range of 0
    /// to 100.
    /// </summary>
    public class SimProgressBar : BaseUI, IBar, IRotate
    {
        #region Properties
        
        /// <summary>
        /// Starts at 0. The MinValue setter keeps it below _maxValue, but ReadValueFrom writes it
        /// directly.
        /// </summary>
        private float _minValue;

        /// <summary>
        /// 获取或设置最小值
        /// </summary>
        public float MinValue
        {
            get { return _minValue; }
            set
            {
                // Ignored while ReadOnly or when unchanged. A minimum at or above _maxValue is
                // dropped silently, so with a maximum of 100, MinValue = 100 has no effect.
                if (_minValue != value && !ReadOnly)
                {
                    if (value < _maxValue)
                    {
                        _minValue = value;
                        // Raising the minimum pulls Value up with it: Value 30 with a new MinValue
                        // of 50 becomes 50 and raises ValueChanged.
                        if (this.Value < _minValue)
                            Value = _minValue;
                    }
                }
            }
        }

        /// <summary>
        /// 获取或设置最大值
        /// </summary>
        public float MaxValue
        {
            get { return _maxValue; }
            set
            {
                // Ignored while ReadOnly or when unchanged. A maximum at or below _minValue is
                // dropped silently.
                if (_maxValue != value && !ReadOnly)
                {
                    if (value > _minValue)
                    {
                        _maxValue = value;
                        // Lowering the maximum below the current value clamps Value down and
                        // raises ValueChanged.
                        if (this.Value > _maxValue)
                            Value = _maxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Raised by the Value setter with the sender and the clamped value, only when the stored
        /// value changes.
        /// </summary>
        public event Action<IBar, float> ValueChanged;

        float m_value = 30;
        /// <summary>
        /// 当前值
        /// </summary>
        public float Value
        {
            get{
                return m_value;
            }
            set {
                // Unchanged values and infinities are ignored. ReadOnly is not checked here,
                // unlike the range and orientation setters.
                if (m_value != value && !float.IsInfinity(value))
                {
                    // Clamps instead of rejecting: with range 0–100, setting 150 stores 100.
                    if (value < this.MinValue)
                        value = this.MinValue;
                    else if (value > this.MaxValue)
                        value = this.MaxValue;

                    this.m_value = value;
                    if (ValueChanged != null)
                        ValueChanged(this, value);
                }
            }
        }

        bool m_isVertical;
        /// <summary>
        /// 仪表是否垂直(IsVertical = false,horizontality bar)
        /// </summary>
        public bool IsVertical
        {
            get { return m_isVertical; }
            set
            {
                // Only a real change rotates the shape, so setting the same orientation twice does
                // not turn it back.
                if (m_isVertical != value && !ReadOnly)
                {
                    m_isVertical = value;
                    VisibleTypeChanged(m_isVertical);
                }
            }
        }

        /// <summary>
        /// Pairs with _minValue to give the default range of 0 to 100.
        /// </summary>
        float _maxValue = 100;

        private Color _barFillColor1 = Color.FromRgb(144, 207, 249);
        private Color _barFillColor2 = Color.FromRgb(87, 161, 240);

        private Brush m_brush;

        private Brush FillBrush
        {
            get
            {
                // The brush is built once from the two fixed bar colors on first use and reused
                // for every later draw.
                if (m_brush == null)
                {
                    m_brush = CommonFun.GetFillBrush(_barFillColor1, _barFillColor2, FillPattern.RegionFillMode.LinearGradient);
                }
                return m_brush;
            }
        }

        #endregion Properties

        public SimProgressBar()
        {
            // Besides the size defaults, this sets the background gradient from white to light
            // gray that the base draws behind the bar fill.
            DefaultWidth = 200;
            DefaultHeight = 20;
            MinSize = new Size(20, 20);
            VisibleOptimalSize = false;

            BorderPattern.LineColor = Color.FromRgb(170, 170, 170);
            FillPattern.FillColor1 = Color.FromRgb(255, 255, 255);
            FillPattern.FillColor2 = Color.FromRgb(213, 218, 222);

            FillPattern.FillMode = FillPattern.RegionFillMode.LinearGradient;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Any text meta gets an empty rectangle, because the value text is drawn by DawHorBar
            // and DawVerBar themselves.
            return ExtendClass.EmptyRect;
        }

        public override void CreatedElement(IDiagram dgm)
        {
            // Runs the base first, so the value text color set next is applied on top of what the
            // base sets up.
            base.CreatedElement(dgm);
            this.TextMeta.FontPattern.FontColor = Color.FromRgb(57, 135, 218);
        }

        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // The base draws first, and the bar and its text are painted over it.
            base.DrawShape(context, dgm, screenPs);
            if (IsVertical)
            {
                DawVerBar(context, dgm);
            }
            else
            {
                DawHorBar(context, dgm);
            }
        }

        /// <summary>
        /// Measures in scene coordinates from GetScenePos, taking width as ps[1].X - ps[0].X and
        /// height as ps[2].Y - ps[1].Y. It converts to diagram space only for filling and drawing
        /// text.
        /// </summary>
        protected virtual void DawHorBar(DrawingContext context, IDiagram dgm)
        {
            Point[] ps = GetScenePos();
            Rect clipRect = GetScreenRectangle();
            // Shrinks the screen rectangle by one unit on each side before outlining it in white.
            clipRect = clipRect.Inflate(-1);
            context.DrawRectangle(Pens.White, clipRect);
            Point p0 = new Point(ps[0].X + 1, ps[0].Y + 1);
            Point p1 = new Point(ps[1].X - 1, p0.Y);
            // Clamps again locally, in case the stored value lies outside the current range.
            float vals = Value > _maxValue ? _maxValue : Value;
            vals = vals < _minValue ? _minValue : vals;
            // The fill width is the value's share of the inner width. For range 0–100, value 30
            // and element width 200, the inner width is 198, giving 59.4, which Convert.ToInt32
            // rounds to 59.
            double w = (vals - _minValue) * (p1.X - p0.X) / (this._maxValue - this._minValue);
            // The height is the element height less 2, for the one-unit inset at top and bottom.
            clipRect = dgm.GetDiagramRectangle(new Rect(p0.X, p0.Y, Convert.ToInt32(w), ps[2].Y - ps[1].Y - 2));
            // At the minimum value the fill width is 0, and the method returns before any text is
            // drawn.
            if (clipRect.Width == 0 || clipRect.Height == 0)
                return;
            context.FillRectangle(FillBrush, clipRect);

            // The clamped value is shown using the current culture's default float formatting.
            string txt = vals.ToString();

            Size sz = dgm.MeasureString(txt, TextMeta.FontPattern);
            // Centers the measured text: for element width 200 and text width 20, x is ps[0].X +
            // 90.
            double x = ps[0].X + Convert.ToInt32((ps[1].X - ps[0].X - sz.Width) / 2);
            double y = ps[0].Y + Convert.ToInt32((ps[2].Y - ps[1].Y - sz.Height) / 2);
            FormattedText ft = GetFormattedText(txt);
            if (ft != null)
            {
                context.DrawText(ft, dgm.GetDiagramPtByScenePt(new Point(x, y)));
            }
        }

        /// <summary>
        /// Builds center-aligned text from the text meta's font name, style, bold flag, size and
        /// brush, using the invariant culture. Returns null for null or empty text, and callers
        /// then skip drawing.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                FontWeight weight = this.TextMeta.FontPattern.IsBold ? FontWeight.Bold : FontWeight.Normal;
                Typeface tf = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle, weight);
                FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
                                                                 FlowDirection.LeftToRight, tf,
                                                                 TextMeta.FontPattern.FontSize,
                                                                 TextMeta.FontPattern.FontBrush)
                {
                    TextAlignment = TextAlignment.Center
                };
                return ft;
            }
            return null;
        }

        /// <summary>
        /// Fills from the bottom up. The fill height is the value's share of the inner height, and
        /// the rectangle's top is moved down by the unfilled part.
        /// </summary>
        protected virtual void DawVerBar(DrawingContext context, IDiagram dgm)
        {
            Point[] ps = GetScenePos();
            Rect clipRect = GetScreenRectangle();
            clipRect = clipRect.Inflate(-1);
            context.DrawRectangle(Pens.White, clipRect);
            Point p0 = new Point(ps[0].X + 1, ps[0].Y + 1);
            Point p2 = new Point(p0.X, ps[3].Y - 1);
            double h = p2.Y - p0.Y;
            // Despite its name, w is a height here. For inner height 198, range 0–100 and value
            // 30, it is 59.4 rounded to 59, so the fill starts 139 units below p0.
            int w = Convert.ToInt32(((Value - _minValue) * h) / (_maxValue - _minValue));
            // The width is the element width less 2, for the one-unit inset on both sides.
            clipRect = dgm.GetDiagramRectangle(new Rect(p0.X, (p0.Y + (h - w)), ps[1].X - ps[0].X - 2, w));
            context.FillRectangle(FillBrush, clipRect);

            // This path uses Value itself and draws the text even when the fill height is 0.
            string txt = Value.ToString();

            Size sz = dgm.MeasureString(txt, TextMeta.FontPattern);
            double x = ps[0].X + Convert.ToInt32((ps[1].X - ps[0].X - sz.Width) / 2);
            double y = ps[0].Y + Convert.ToInt32((ps[2].Y - ps[1].Y - sz.Height) / 2);
            FormattedText ft = GetFormattedText(txt);
            if (ft != null)
            {
                context.DrawText(ft, dgm.GetDiagramPtByScenePt(new Point(x, y)));
            }
        }

        /// <summary>
        /// Handles only updates carrying exactly one text item: 0x60002 sets the maximum, 0x60001
        /// the minimum, 0x60003 the value, and 0x60010 the orientation. Any other type goes to the
        /// base.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == 0x60002 || content.UpdateType == 0x60001 || content.UpdateType == 0x60003)
            {
                if (content.Items.Count == 1)
                {
                    // Empty text counts as 0. Non-numeric text makes Convert.ToSingle throw.
                    float val = string.IsNullOrEmpty(content.Items[0].Text) ? 0: Convert.ToSingle(content.Items[0].Text);
                    // With a diagram, range changes go through dgm.UpdateValue by property name.
                    // Without one, the properties are set directly.
                    if (dgm != null)
                    {
                        if (content.UpdateType == 0x60002)
                        {
                            // A maximum not above the current minimum is skipped before it reaches
                            // the diagram.
                            if (val > MinValue)
                            {
                                dgm.UpdateValue(this, "MaxValue", val);
                                // Re-clamps the current value against the updated range. If the
                                // value is already inside, the setter sees no change and nothing
                                // fires.
                                SetValueRange(this.Value);
                            }
                        }
                        else if (content.UpdateType == 0x60001)
                        {
                            dgm.UpdateValue(this, "MinValue", val);
                            SetValueRange(this.Value);
                        }
                        else
                            SetValueRange(val);
                    }
                    else
                    {
                        if (content.UpdateType == 0x60002)
                        {
                            this.MaxValue = val;
                            SetValueRange(this.Value);
                        }
                        else if (content.UpdateType == 0x60001)
                        {
                            this.MinValue = val;
                            SetValueRange(this.Value);
                        }
                        else
                        {
                            SetValueRange(val);
                        }
                    }
                }
            }
            else if (content.UpdateType == 0x60010)
            {
                // Vertical only when there is exactly one item whose text is not "0". Zero items,
                // several items, or the text "0" all mean horizontal.
                var isVertical = content.Items.Count == 1 && content.Items[0].Text != "0" ? true : false;
                if (dgm != null)
                {
                    dgm.UpdateValue(this, "IsVertical", isVertical);
                }
                else
                {
                    this.IsVertical = isVertical;
                }
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        /// <summary>
        /// Rotates the element's scene points a quarter turn about its center: +π/2 when turning
        /// vertical, -π/2 when turning horizontal. The points are rounded to whole units and the
        /// border is replaced by the bounding rectangle of the result. A 200 by 20 bar centered at
        /// (100,10) becomes 20 wide and 200 tall around the same center.
        /// </summary>
        public void VisibleTypeChanged(bool isVertical)
        {
            var p = GetScenePos();
            Point centerP = GetCenterPoint();
            List<Point> list = new List<Point>();
            var rr = isVertical ? Math.PI / 2 : -Math.PI / 2;
            foreach (var item in p)
            {
                // With rr = π/2, the corner (200,0) around center (100,10) has offsets dx 100 and
                // dy -10, and maps to (90,-90).
                double newx = (item.X - centerP.X) * Math.Cos(rr) + (item.Y - centerP.Y) * Math.Sin(rr) + centerP.X;
                double newy = -(item.X - centerP.X) * Math.Sin(rr) + (item.Y - centerP.Y) * Math.Cos(rr) + centerP.Y;
                list.Add(new Point(Convert.ToInt32(newx), Convert.ToInt32(newy)));
            }
            var rect = GeoToolkit.GetRect(list.ToArray());
            // The old points are cleared before the new border is passed to the diagram.
            this.ClearPoints();
            var points = GeoToolkit.GetPoints(rect);
            Diagram.UpdateBorderPoints(this, points);
        }

        // 数据相关
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Writes value, range and orientation after the base entries. Floats use
            // current-culture formatting, and the flag is written as True or False.
            base.WriteValueTo(entities, isTemplate);

            entities.Add(new EntityDefinition("value", m_value.ToString()));
            entities.Add(new EntityDefinition("minValue", _minValue.ToString()));
            entities.Add(new EntityDefinition("maxValue", _maxValue.ToString()));
            entities.Add(new EntityDefinition("isVertical", m_isVertical.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // Each entry is parsed on its own and written straight into its field, bypassing the
            // setters' range checks, ReadOnly and ValueChanged. An entry that fails to parse
            // leaves its field unchanged.
            CommonFun.ReadValueFrom(entities, ("value"), (ed) =>
            {
                var f = 0f;
                if (float.TryParse(ed.Value, out f))
                    m_value = f;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, ("minValue"), (ed) =>
            {
                var f = 0f;
                if (float.TryParse(ed.Value, out f))
                    _minValue = f;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, ("maxValue"), (ed) =>
            {
                var f = 0f;
                if (float.TryParse(ed.Value, out f))
                    _maxValue = f;
            }, !isTemplate);

            // Restoring the flag does not call VisibleTypeChanged, so the border points stay
            // exactly as loaded.
            CommonFun.ReadValueFrom(entities, ("isVertical"), (ed) =>
            {
                bool b = false;
                if (bool.TryParse(ed.Value, out b))
                    m_isVertical = b;
            }, !isTemplate);
        }

        public void Rotate()
        {
            // Goes through IsVertical, so ReadOnly blocks it, and each call turns the shape a
            // quarter turn back the other way.
            IsVertical = !IsVertical;
        }

        private void SetValueRange(float value)
        {
            // Clamps against the public bounds before assigning. The Value setter clamps the same
            // way, so the result matches a direct assignment.
            if (value > MaxValue)
                Value = MaxValue;
            else if (value < MinValue)
                Value = MinValue;
            else
                Value = value;
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Property, double cwidth = 0)
        {
            // Returns MinSize whatever type and width are passed.
            return MinSize;
        }
    }
}
