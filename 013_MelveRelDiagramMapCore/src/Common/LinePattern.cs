/*
 * Holds an element's stroke settings (color, width and dash style, plus a separate legend set) and
 * builds Avalonia pens from them on demand. Pen, Brush and BackPen are cached in fields and
 * rebuilt lazily once a setter, Dispose or ReadValueFrom clears them, so each setter must clear
 * whichever cache depends on the value it changes. UsingLegend switches Pen to the legend color,
 * width and dash pattern. A width change also posts a redraw notification to the owner's diagram
 * on the UI thread. WriteValueTo and ReadValueFrom persist the settings as string entities, with
 * colors as packed unsigned integers.
 */
using System;

using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形线形模式
    /// </summary>
    public class LinePattern : IReadWriteEntity, IDisposable, IOwnerElement
    {
        public LinePattern(IElement owner)
        {
            // Defaults: a drawn, solid black line of width 1, with the legend set to the same
            // values and a white back color.
            m_lineColor = Colors.Black;
            m_lineDashStyle = LineDashStyle.Solid;
            m_lineWidth = 1;
            m_owner = owner;
            m_isDraw = true;
            m_dashLength = new double[2];
            m_legendLineColor = Colors.Black;
            m_legendDashStyle = LineDashStyle.Solid;
            m_legendLineWidth = 1;

            m_backColor = Colors.White;
            m_backPen = null;
        }

        /// <summary>
        /// 是否使用图例定义的线形
        /// </summary>
        public bool UsingLegend
        {
            get { return m_usingLegend; }
            set
            {
                if (m_usingLegend != value)
                {
                    m_usingLegend = value;
                    // Clears the pen, the line brush and the back pen so all three are rebuilt on
                    // their next read.
                    DisposePen();
                    DisposeBackPen();
                }
            }
        }

        /// <summary>
        /// 所有者
        /// </summary>
        public IElement Owner
        {
            get { return m_owner; }
            // This internal setter and SetOwner both only replace the reference; no cached pen
            // depends on the owner.
            internal set
            {
                m_owner = value;
            }
        }

        /// <summary>
        /// 是否绘制
        /// </summary>
        public bool IsDraw
        {
            get { return m_isDraw; }
            set
            {
                if (m_isDraw != value)
                {
                    m_isDraw = value;
                }
            }
        }

        /// <summary>
        /// 线形宽度
        /// </summary>
        public int LineWidth
        {
            get { return m_lineWidth; }
            set
            {
                if (m_lineWidth != value)
                {
                    m_dashLength = null;
                    m_lineWidth = value;
                    // The pen is rebuilt with the new thickness on its next read.
                    DisposePen();
                    // The notification is posted, not called: NotifyDrawImageSummary runs later on
                    // the UI thread at Background priority, and only when the owner is attached to
                    // a Diagram.
                    if (m_owner != null && m_owner.Diagram != null)
                    {
                        Avalonia.Threading.Dispatcher.UIThread.Post(m_owner.Diagram.NotifyDrawImageSummary,
                            Avalonia.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// 线形颜色
        /// </summary>
        public Color LineColor
        {
            get { return m_lineColor; }
            set
            {
                if (m_lineColor != value)
                {
                    m_lineColor = value;
                    // Drops both the pen and the brush, since the brush holds the line color.
                    DisposePen();
                }
            }
        }

        /// <summary>
        /// 线形样式
        /// </summary>
        public LineDashStyle DashStyle
        {
            get { return m_lineDashStyle; }
            set
            {
                if (m_lineDashStyle != value)
                {
                    m_lineDashStyle = value;
                    // Only the pen is cleared; the brush depends only on the line color and stays
                    // cached.
                    m_pen = null;
                }
            }
        }

        /// <summary>
        /// 图例线形颜色
        /// </summary>
        public Color LegendLineColor
        {
            get { return m_legendLineColor; }
            set
            {
                if (m_legendLineColor != value)
                {
                    m_legendLineColor = value;
                    // Clears the pen so legend mode picks up the color; the line brush goes with
                    // it and is rebuilt unchanged.
                    DisposePen();
                }
            }
        }

        /// <summary>
        /// 图例线形样式
        /// </summary>
        public LineDashStyle LegendDashStyle
        {
            get { return m_legendDashStyle; }
            set
            {
                if (m_legendDashStyle != value)
                {
                    m_dashLength = null;
                    m_legendDashStyle = value;
                    DisposePen();
                }
            }
        }

        /// <summary>
        /// 图例线形DashStyle值
        /// </summary>
        public IDashStyle LegendDashStyleObj
        {
            get
            {
                // Dot gives dashes of 0 and gaps of 2 with offset 0, and Custom gives 10/5 with
                // offset 1. Solid and any unlisted value return null, which gives the legend pen
                // no dash style.
                switch (m_legendDashStyle)
                {
                    case LineDashStyle.Dot:
                        return new Avalonia.Media.Immutable.ImmutableDashStyle(new double[] { 0, 2 }, 0);
                    case LineDashStyle.DashDot:
                        return Avalonia.Media.DashStyle.DashDot;
                    case LineDashStyle.DashDotDot:
                        return Avalonia.Media.DashStyle.DashDotDot;
                    case LineDashStyle.Dash:
                        return Avalonia.Media.DashStyle.Dash;
                    case LineDashStyle.Custom:
                        return new Avalonia.Media.Immutable.ImmutableDashStyle(new double[] { 10, 5 }, 1);
                }
                return null;
            }
        }

        /// <summary>
        /// 图例线形宽度
        /// </summary>
        public int LegendLineWidth
        {
            get { return m_legendLineWidth; }
            set
            {
                if (m_legendLineWidth != value)
                {
                    m_dashLength = null;
                    m_legendLineWidth = value;
                    DisposePen();
                }
            }
        }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color BackColor
        {
            get { return m_backColor; }
            set
            {
                if (m_backColor != value)
                {
                    m_backColor = value;
                    DisposeBackPen();
                }
            }
        }

        /// <summary>
        /// 获取线形
        /// </summary>
        public Pen Pen
        {
            get
            {
                if (m_pen == null)
                {
                    if (UsingLegend && m_legendLineColor.ToUInt32() != 0)
                    {
                        // Uses the packed ARGB value directly. A legend color whose packed value
                        // is 0 falls through to the normal line pen below, even while UsingLegend
                        // is on.
                        m_pen = new Pen((uint)m_legendLineColor.ToUInt32(), m_legendLineWidth, (LegendDashStyleObj));
                    }
                    else
                    {
                        // Shares the cached Brush, which is why DisposePen clears both together.
                        m_pen = new Pen(Brush, m_lineWidth, CommonFun.GetDashStyle(DashStyle));
                    }
                }
                return m_pen;
            }
        }
        /// <summary>
        /// 获取背景线形
        /// </summary>
        public Pen BackPen
        {
            get
            {
                // Fixed thickness 5 and opacity 1, independent of LineWidth; only the BackColor
                // and UsingLegend setters reset it.
                if (m_backPen == null)
                    m_backPen = new Pen(new SolidColorBrush(BackColor, 1), 5);
                return m_backPen;
            }
        }

        /// <summary>
        /// 线形画刷
        /// </summary>
        public Brush Brush
        {
            get
            {
                // Solid brush of the line color; it is also the stroke of the non-legend pen.
                if (m_brush == null)
                    m_brush = new SolidColorBrush(m_lineColor);
                return m_brush;
            }
        }

        /// <summary>
        /// Only drops references; Pen and Brush rebuild their objects on next access.
        /// </summary>
        private void DisposePen()
        {
            if (m_pen != null)
            {
                m_pen = null;
            }
            if (m_brush != null)
            {
                m_brush = null;
            }
        }

        private void DisposeBackPen()
        {
            if (m_backPen != null)
            {
                m_backPen = null;
            }
        }

        /// <summary>
        /// The owner and all settings carry over; the cached pens and brush are rebuilt on use.
        /// </summary>
        public LinePattern Clone()
        {
            // MemberwiseClone is a shallow copy, so reference fields such as m_owner and
            // m_dashLength point to the same objects as in the original.
            LinePattern clone = (LinePattern)MemberwiseClone();
            clone.m_pen = null;
            clone.m_brush = null;
            clone.m_backPen = null;
            return clone;
        }

        #region IReadWriteEntity 成员

        /// <summary>
        /// Legend values are written only while the legend is on, so a missing UsingLegend key on
        /// reading means false; backColor is always stored.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("isDraw", IsDraw.ToString()));
            // Width is stored as a plain int; colors are stored as the decimal packed ARGB value
            // from ToUInt32.
            entities.Add(new EntityDefinition("lineWidth", LineWidth.ToString()));
            entities.Add(new EntityDefinition("lineColor", LineColor.ToUInt32().ToString()));
            // Stored by the enum's integer value, so LineDashStyle numbers must stay stable.
            entities.Add(new EntityDefinition("dashStyle", ((int)DashStyle).ToString()));
            if (UsingLegend)
            {
                entities.Add(new EntityDefinition("UsingLegend", m_usingLegend.ToString()));
                // The legd-prefixed keys must match the keys read back in ReadValueFrom.
                entities.Add(new EntityDefinition("legdLineColor", m_legendLineColor.ToUInt32().ToString()));
                entities.Add(new EntityDefinition("legdDashStyle", ((int)m_legendDashStyle).ToString()));
                entities.Add(new EntityDefinition("legdLineWidth", m_legendLineWidth.ToString()));
            }
            entities.Add(new EntityDefinition("backColor", m_backColor.ToUInt32().ToString()));
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Clears the cached pen and brush first, so the next Pen read reflects the loaded
            // values.
            this.Dispose();
            CommonFun.ReadValueFrom(entities, "isDraw", (ed) =>
            {
                bool isDraw = false;
                // On a failed parse, TryParse sets isDraw to false, so an unreadable value stops
                // the line from being drawn.
                bool.TryParse(ed.Value, out isDraw);
                m_isDraw = isDraw;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "lineWidth", (ed) =>
            {
                int lineWidth = 1;
                // TryParse overwrites the initial 1, so an unparsable width becomes 0.
                int.TryParse(ed.Value, out lineWidth);
                m_lineWidth = lineWidth;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "lineColor", (ed) =>
            {
                int lineColor;
                // A negative signed value such as -16777216 becomes 0xFF000000 through its low 32
                // bits, and a value above int.MaxValue is parsed as uint; if both parses fail, the
                // color is kept.
                if (int.TryParse(ed.Value, out lineColor))    //兼容之前的颜色值
                {
                    if (lineColor < 0)
                    {
                        m_lineColor = Color.FromUInt32((uint)(lineColor & 0xffffffff));
                    }
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_lineColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_lineColor = Color.FromUInt32(color);
                }
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "dashStyle", (ed) =>
            {
                int dashStyle = 0;
                // A failed parse gives 0; the number is cast without a range check.
                int.TryParse(ed.Value, out dashStyle);
                m_lineDashStyle = (LineDashStyle)dashStyle;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "UsingLegend", (ed) =>
            {
                bool usingLegend;
                // Assigned only when parsed, so a missing key keeps the current value.
                if (bool.TryParse(ed.Value, out usingLegend))
                    m_usingLegend = usingLegend;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "legdLineColor", (ed) =>
            {
                int LegendLineColor;
                if (int.TryParse(ed.Value, out LegendLineColor))
                {
                    if (LegendLineColor < 0)
                        m_legendLineColor = Color.FromUInt32((uint)(LegendLineColor & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                            m_legendLineColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                        m_legendLineColor = Color.FromUInt32(color);
                }
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "legdDashStyle", (ed) =>
            {
                int LegendDashStyle;
                // Unlike dashStyle, an invalid value here keeps the current legend style.
                if (int.TryParse(ed.Value, out LegendDashStyle))
                    m_legendDashStyle = (LineDashStyle)LegendDashStyle;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "legdLineWidth", (ed) =>
            {
                int legendLineWidth = 1;
                // Kept unchanged on a failed parse, unlike lineWidth above.
                if (int.TryParse(ed.Value, out legendLineWidth))
                    m_legendLineWidth = legendLineWidth;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "backColor", (ed) =>
            {
                int backColor;
                // Same signed and unsigned handling as for lineColor.
                if (int.TryParse(ed.Value, out backColor))
                {
                    if (backColor < 0)
                        m_backColor = Color.FromUInt32((uint)(backColor & 0xffffffff));
                    else
                    {
                        uint color;
                        if (uint.TryParse(ed.Value, out color))
                        {
                            m_backColor = Color.FromUInt32(color);
                        }
                    }
                }
                else
                {
                    uint color;
                    if (uint.TryParse(ed.Value, out color))
                    {
                        m_backColor = Color.FromUInt32(color);
                    }
                }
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
            m_owner = owner;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Drops the cached pen and brush; the back pen stays cached.
            DisposePen();
        }

        #endregion

        private Color m_lineColor;

        private LineDashStyle m_lineDashStyle;

        private int m_lineWidth;

        /// <summary>
        /// Cached result of Pen; null means it is rebuilt from the active set, legend or normal.
        /// </summary>
        private Pen m_pen = null;

        private IElement m_owner;

        private bool m_isDraw;

        private double[] m_dashLength;

        /// <summary>
        /// Cached SolidColorBrush of m_lineColor, used by the normal pen.
        /// </summary>
        private Brush m_brush = null;

        /// <summary>
        /// Selects the legend color, width and dash style in Pen, and decides whether WriteValueTo
        /// emits the legend keys.
        /// </summary>
        private bool m_usingLegend = false;

        private Color m_legendLineColor;

        private LineDashStyle m_legendDashStyle;

        private int m_legendLineWidth;

        private Color m_backColor;

        /// <summary>
        /// Cached result of BackPen; null until it is first read or after a reset.
        /// </summary>
        private Pen m_backPen = null;
    }
}
