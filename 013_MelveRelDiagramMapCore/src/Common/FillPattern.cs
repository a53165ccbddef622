/*
 * Holds a diagram element's fill settings and turns them into Avalonia brushes on demand. The fill
 * brush is a two-color linear gradient, or a solid legend color while UsingLegend is on. FillMode
 * picks one of four gradient directions, and other values leave the default points. A separate
 * solid back brush comes from BackColor. Both brushes are cached and built lazily: the color and
 * mode setters patch the cached gradient in place, while the legend and back-color setters drop
 * both caches. WriteValueTo and ReadValueFrom store the settings as string key/value entities,
 * with colors as packed unsigned integers.
 */
using System;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形填充模式
    /// </summary>
    public class FillPattern : IReadWriteEntity, IDisposable, IOwnerElement
    {
        #region 字段
        /// <summary>
        /// Gradient color at offset 0.0, that is, at the start point from GetLinearGradientPoint;
        /// FillColor2 sits at offset 1.0.
        /// </summary>
        private Color m_fillColor1 = Color.FromRgb(221, 205, 159);

        private Color m_fillColor2 = Color.FromRgb(254, 254, 224);
        /// <summary>
        /// Cached fill brush: a LinearGradientBrush normally, a SolidColorBrush while the legend is
        /// on; null means FillBrush rebuilds it on the next read.
        /// </summary>
        private Brush m_brush = null;

        private IElement m_owner;

        private Rect m_rc = ExtendClass.EmptyRect;

        /// <summary>
        /// Only stored, cloned and persisted here; the brush-building code ignores it.
        /// </summary>
        private bool m_isFill = true;

        private RegionFillMode m_fillMode = RegionFillMode.Horizontal;

        private Color m_legendFillColor = Colors.White;

        private Color m_backColor = Colors.White;

        /// <summary>
        /// Cached solid brush for m_backColor; null until BackBrush is read or after a reset.
        /// </summary>
        private Brush m_backBrush = null;

        private bool m_usingLegend = false;

        #endregion


        #region 构造/析构函数

        /// <summary>
        /// Only records the owner; no brush is built until FillBrush or BackBrush is read.
        /// </summary>
        public FillPattern(IElement owner)
        {
            m_owner = owner;

        }
        #endregion

        /// <summary>
        /// 是否使用图例定义的填充
        /// </summary>
        public bool UsingLegend
        {
            get { return m_usingLegend; }
            set
            {
                if (m_usingLegend != value)
                {
                    // Changing the flag drops both cached brushes, so FillBrush switches between
                    // the solid legend color and the gradient on its next read.
                    m_usingLegend = value;
                    DisposeBackBrush();
                }
            }
        }

        #region 属性

        public IElement Owner
        {
            get
            {
                return m_owner;
            }
        }
        /// <summary>
        /// 是否填充
        /// </summary>
        public bool IsFill
        {
            get { return m_isFill; }
            set
            {
                if (m_isFill != value)
                {
                    m_isFill = value;
                }
            }
        }

        /// <summary>
        ///填充颜色1
        /// </summary>
        public Color FillColor1
        {
            get { return m_fillColor1; }
            set
            {
                if (m_fillColor1 != value)
                {
                    m_fillColor1 = value;
                    // Recolors the existing gradient in place instead of discarding it; if no
                    // brush exists yet, reading FillBrush inside SetFillColor builds one first.
                    SetFillColor();
                }
            }
        }

        public Color FillColor2
        {
            get { return m_fillColor2; }
            set
            {
                if (m_fillColor2 != value)
                {
                    m_fillColor2 = value;
                    SetFillColor();
                }
            }
        }

        /// <summary>
        /// 图例填充颜色
        /// </summary>
        public Color LegendFillColor
        {
            get { return m_legendFillColor; }
            set
            {
                if (m_legendFillColor != value)
                {
                    m_legendFillColor = value;
                    // DisposeBackBrush also nulls the fill brush, so a legend-mode solid brush is
                    // rebuilt with the new color.
                    DisposeBackBrush();
                }
            }
        }

        /// <summary>
        /// 背景色，用于预览显示
        /// </summary>
        public Color BackColor
        {
            get { return m_backColor; }
            set
            {
                if (m_backColor != value)
                {
                    m_backColor = value;
                    // Also drops the fill brush, which is then rebuilt from unchanged fields on
                    // the next read.
                    DisposeBackBrush();
                }
            }
        }

        /// <summary>
        /// 获取背景填充符号
        /// </summary>
        public Brush BackBrush
        {
            get
            {
                // Lazy: BackColor, LegendFillColor, UsingLegend and the backColor entry in
                // ReadValueFrom reset it to null, and the next read rebuilds it.
                if (m_backBrush == null)
                    m_backBrush = new SolidColorBrush(m_backColor);
                return m_backBrush;
            }
        }

        /// <summary>
        ///填充模式
        /// </summary>
        public RegionFillMode FillMode
        {
            get { return m_fillMode; }
            set
            {
                if (m_fillMode != value)
                {
                    m_fillMode = value;
                    // Moves the endpoints of the cached gradient object in place, so code already
                    // holding the FillBrush instance sees the new direction.
                    SetFillMode();
                }
            }
        }
        #endregion

        /// <summary>
        /// 废弃背景画刷
        /// </summary>
        private void DisposeBackBrush()
        {
            // Only drops references; nothing is released explicitly, and both getters rebuild
            // their brush when next read.
            m_backBrush = null;
            m_brush = null;
        }


        /// <summary>
        /// 获取填充画刷
        /// </summary>
        public Brush FillBrush
        {
            get
            {
                // GetFillBrush runs only while the cache is null, so repeated reads return the
                // same instance until something resets m_brush.
                if (m_brush == null)
                    m_brush = GetFillBrush();
                return m_brush;
            }
        }

        private Brush GetFillBrush()
        {
            if (UsingLegend)    //使用图例时，直接使用图例填充色
                return new SolidColorBrush(m_legendFillColor);

            // Example: FillMode Horizontal gives EndPoint (1,0) in relative units, so FillColor1
            // appears at the left edge and FillColor2 at the right edge of the filled bounds.
            LinearGradientBrush brush = new LinearGradientBrush();
            Point[] positions = GetLinearGradientPoint();

            brush.StartPoint = new RelativePoint(positions[0], RelativeUnit.Relative);
            brush.EndPoint = new RelativePoint(positions[1], RelativeUnit.Relative);
            // Stop order matters: SetFillColor recolors GradientStops[0] and [1] by index.
            brush.GradientStops.Add(new GradientStop(FillColor1, 0.0));
            brush.GradientStops.Add(new GradientStop(FillColor2, 1.0));
            return brush;
        }

        /// <summary>
        /// Returns {start, end} in relative units. Start keeps ExtendClass.EmptyPoint except in
        /// BackwardDiagonal, which runs from the top-right (1,0) to the bottom-left (0,1). Enum
        /// values after BackwardDiagonal match no case and keep both points at
        /// ExtendClass.EmptyPoint.
        /// </summary>
        private Point[] GetLinearGradientPoint()
        {
            int diagonal = 1;
            Point start = ExtendClass.EmptyPoint;
            Point end = ExtendClass.EmptyPoint;
            switch (FillMode)
            {
                case RegionFillMode.Horizontal:
                    end = new Point(diagonal, 0);
                    break;
                case RegionFillMode.Vertical:
                    end = new Point(0, diagonal);
                    break;
                case RegionFillMode.ForwardDiagonal:
                    end = new Point(diagonal, diagonal);
                    break;
                case RegionFillMode.BackwardDiagonal:
                    start = new Point(diagonal, 0);
                    end = new Point(0, diagonal);
                    break;
            }
            return new Point[] { start, end };
        }

        /// <summary>
        /// 设置填充模式
        /// </summary>
        private void SetFillMode()
        {
            // Same mapping as GetLinearGradientPoint but with explicit zeros; for example,
            // ForwardDiagonal sets start (0,0) and end (1,1), and unhandled FillMode values leave
            // both points at (0,0).
            int startX = 0;
            int endX = 0;
            int startY = 0;
            int endY = 0;
            switch (FillMode)
            {
                case RegionFillMode.Horizontal:
                    endX = 1;
                    break;
                case RegionFillMode.Vertical:
                    endY = 1;
                    break;
                case RegionFillMode.ForwardDiagonal:
                    endX = 1;
                    endY = 1;
                    break;
                case RegionFillMode.BackwardDiagonal:
                    startX = 1;
                    endY = 1;
                    break;
            }
            // Reading FillBrush builds the brush if needed; in legend mode it is a
            // SolidColorBrush, so the cast yields null and nothing changes.
            LinearGradientBrush brush = FillBrush as LinearGradientBrush;
            if (brush != null)
            {
                brush.StartPoint = new RelativePoint(startX, startY, RelativeUnit.Relative);
                brush.EndPoint = new RelativePoint(endX, endY, RelativeUnit.Relative);
            }
        }

        private void SetFillColor()
        {
            // Same legend-mode no-op as SetFillMode; otherwise the two stops created by
            // GetFillBrush are recolored by index.
            LinearGradientBrush brush = FillBrush as LinearGradientBrush;
            if (brush != null)
            {
                brush.GradientStops[0].Color = FillColor1;
                brush.GradientStops[1].Color = FillColor2;
            }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>FillPattern</returns>
        /// 
        public FillPattern Clone()
        {
            // Setters run on the new object first, which build its brush as a side effect; legend
            // fields are copied directly afterwards, then the cached brushes are cleared so they
            // are rebuilt from the copied fields.
            FillPattern fp = new FillPattern(m_owner);
            // The owner reference is shared with the original, not copied.
            fp.IsFill = IsFill;
            fp.FillColor1 = FillColor1;
            fp.FillColor2 = FillColor2;
            fp.FillMode = FillMode;
            fp.m_usingLegend = m_usingLegend;
            fp.m_legendFillColor = m_legendFillColor;
            fp.m_backColor = m_backColor;
            fp.DisposeBackBrush();
            return fp;
        }

        #region IReadWriteEntity 成员

        /// <summary>
        /// Legend values are written only while the legend is on; backColor is always written.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("isFill", IsFill.ToString()));
            // Colors are stored as the decimal form of the packed ARGB value from ToUInt32; for
            // example, opaque black 0xFF000000 becomes 4278190080.
            entities.Add(new EntityDefinition("fillColor1", FillColor1.ToUInt32().ToString()));
            entities.Add(new EntityDefinition("fillColor2", FillColor2.ToUInt32().ToString()));
            // FillMode is stored by its integer value, so the enum numbers must stay stable for
            // saved data to read back.
            entities.Add(new EntityDefinition("fillMode", ((int)FillMode).ToString()));
            if (UsingLegend)
            {
                entities.Add(new EntityDefinition("UsingLegend", m_usingLegend.ToString()));
                // The key is spelled legdFillColor and must match the key ReadValueFrom looks for.
                entities.Add(new EntityDefinition("legdFillColor", m_legendFillColor.ToUInt32().ToString()));
            }
            entities.Add(new EntityDefinition("backColor", m_backColor.ToUInt32().ToString()));
        }

        /// <summary>
        /// Each key is handled by its own callback passed to CommonFun.ReadValueFrom; fields are
        /// assigned directly, bypassing the setters, so the cached brushes are reset explicitly
        /// where a callback needs it.
        /// </summary>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            CommonFun.ReadValueFrom(entities, "isFill", (ed) =>
            {
                bool isFill = true;
                // bool.TryParse sets isFill to false on failure, so an unparsable value turns the
                // fill off rather than keeping the initial true.
                bool.TryParse(ed.Value, out isFill);
                m_isFill = isFill;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "fillColor1", (ed) =>
            {
                int fillColor1;
                // Accepts both encodings: a negative signed value such as -16777216 is
                // reinterpreted through its low 32 bits as 0xFF000000 (4278190080), and a value
                // above int.MaxValue fails int parsing and is read as uint. If both parses fail,
                // the color is left unchanged.
                if (int.TryParse(ed.Value, out fillColor1))
                {
                    if (fillColor1 < 0)
                        m_fillColor1 = Color.FromUInt32((uint)(fillColor1 & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_fillColor1 = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_fillColor1 = Color.FromUInt32(color);
                }

                // Forces FillBrush to rebuild the gradient from the loaded color.
                m_brush = null;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "fillColor2", (ed) =>
            {
                int fillColor2;
                if (int.TryParse(ed.Value, out fillColor2))
                {
                    if (fillColor2 < 0)
                        m_fillColor2 = Color.FromUInt32((uint)(fillColor2 & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_fillColor2 = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_fillColor2 = Color.FromUInt32(color);
                }

                m_brush = null;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "fillMode", (ed) =>
            {
                int fillMode = 0;
                // A failed parse leaves 0, that is, Horizontal; other numbers are cast as they
                // are.
                int.TryParse(ed.Value, out fillMode);
                m_fillMode = (RegionFillMode)fillMode;

            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "UsingLegend", (ed) =>
            {
                bool usingLegend;
                // Assigned only on a successful parse, so a missing or invalid entry keeps the
                // current value.
                if (bool.TryParse(ed.Value, out usingLegend))
                    m_usingLegend = usingLegend;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "legdFillColor", (ed) =>
            {
                int LegendFillColor;
                // Same signed and unsigned color handling as for fillColor1.
                if (int.TryParse(ed.Value, out LegendFillColor))
                {
                    if (LegendFillColor < 0)
                        m_legendFillColor = Color.FromUInt32((uint)(LegendFillColor & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_legendFillColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_legendFillColor = Color.FromUInt32(color);
                }
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "backColor", (ed) =>
            {
                int backColor;
                if (int.TryParse(ed.Value, out backColor))
                {
                    if (backColor < 0)
                        m_backColor = Color.FromUInt32((uint)(backColor & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_backColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_backColor = Color.FromUInt32(color);
                }

                // Lets BackBrush pick up the loaded color on its next read.
                m_backBrush = null;
            }, !isTemplate);

        }

        #endregion

        #region IOwnerElement 成员

        /// <summary>
        /// 设置所有者
        /// </summary>
        /// <param name="owner">IElement对象</param>
        public void SetOwner(IElement owner)
        {
            // Replaces the owner only; neither cached brush depends on it.
            m_owner = owner;
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Has nothing of its own to release; the cached brushes are dropped by nulling them in
        /// DisposeBackBrush.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion

        /// <summary>
        /// 设置线性渐变刷子各项参数
        /// </summary>
        /// <param name="brush">LinearGradientBrush</param>
        /// <param name="rect">矩形范围</param>
        private void SetLinearGradientBrush(LinearGradientBrush brush, Rect rect)
        {
            // Maps FillMode to two corners of rect; for example, ForwardDiagonal runs from (Left,
            // Top) to (Right, Bottom), and other modes keep ExtendClass.EmptyPoint for both. The
            // two stops are appended to any the brush already has.
            if (brush == null)
                return;
            Point start = ExtendClass.EmptyPoint;
            Point end = ExtendClass.EmptyPoint;
            switch (FillMode)
            {
                case RegionFillMode.Horizontal:
                    start = new Point(rect.Left, rect.Top);
                    end = new Point(rect.Right, rect.Top);
                    break;
                case RegionFillMode.Vertical:
                    start = new Point(rect.Left, rect.Top);
                    end = new Point(rect.Left, rect.Bottom);
                    break;
                case RegionFillMode.ForwardDiagonal:
                    start = new Point(rect.Left, rect.Top);
                    end = new Point(rect.Right, rect.Bottom);
                    break;
                case RegionFillMode.BackwardDiagonal:
                    start = new Point(rect.Right, rect.Top);
                    end = new Point(rect.Left, rect.Bottom);
                    break;
            }
            brush.StartPoint = new RelativePoint(start, RelativeUnit.Relative);
            brush.EndPoint = new RelativePoint(end, RelativeUnit.Relative);
            brush.GradientStops.Add(new GradientStop(FillColor1, 0.0));
            brush.GradientStops.Add(new GradientStop(FillColor2, 0.0));
        }

        #region emun
        /// <summary>
        /// Persisted as an int under the fillMode key, so existing numbers must not change; only
        /// the first four values have a gradient direction in GetLinearGradientPoint and
        /// SetFillMode.
        /// </summary>
        public enum RegionFillMode
        {
            Horizontal,
            Vertical,
            ForwardDiagonal,
            BackwardDiagonal,
            /// <summary>
            /// Used by the diagram elements of MelveRel.DiagramMap.GarleRen; appended so the values
            /// above keep their numbers.
            /// </summary>
            Gradation = 4,
            LinearGradient = 5,
            None = 6,
            OutSide = 7,
            Gradient0_90 = 8,
            TwoColor = 9,
        }
        #endregion
    }
}
