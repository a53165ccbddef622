/*
 * Holds the layout and drawing settings that the matrix views read through MatrixControl.Param:
 * row height, header sizes, font, colors, border switch and legend corner. Each brush and pen is
 * built on first read from its color field and then cached. No shown member clears a cache, so a
 * brush or pen keeps the color it was built with even if FontColor or CrossColor changes later.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 布局参数对象
    /// </summary>
    public class MatrixParam
    {
        string m_fontName = "Microsoft YaHei UI";

        int m_fontSize = 12;

        /// <summary>
        /// Opaque color given as alpha, red, green and blue bytes; it feeds both FontBrush and
        /// LinePen.
        /// </summary>
        Color m_fontColor = Color.FromArgb(0xFF, 0x33, 0x33, 0x33);

        Brush m_fontBrush = null;

        /// <summary>行高</summary>
        public int RowHeight { get; set; } = 26;

        /// <summary>行头宽带</summary>
        public int VerTreeWidth { get; set; } = 200;

        /// <summary>列头高度</summary>
        public int HorTreeHeight { get; set; } = 200;

        /// <summary>字体名称</summary>

        public string FontName
        {
            get => m_fontName;
            set => m_fontName = value;
        }

        /// <summary>字体大小</summary>
        public int FontSize
        {
            get => m_fontSize;
            // The comparison only skips an identical assignment; it raises no change notification.
            set  { if (m_fontSize != value) m_fontSize = value; }
        }

        /// <summary>字体颜色</summary>
        public Color FontColor
        {
            get => m_fontColor;
            set => m_fontColor = value;
        }

        /// <summary>
        /// Built once, from FontColor at full opacity, on the first read; the result is then
        /// returned on every later read.
        /// </summary>
        public Brush FontBrush
        {
            get
            {
                if (m_fontBrush == null)
                    m_fontBrush = new SolidColorBrush(FontColor, 1);
                return m_fontBrush;
            }
        }

        Pen m_LinePen;

        public Pen LinePen
        {
            get 
            {
                if (m_LinePen == null)
                {
                    // One unit wide, flat caps, miter joins with a miter limit of 10, in the font
                    // color packed as a 32-bit ARGB value. The tree views draw their connector
                    // lines with this pen.
                    m_LinePen = new Pen(m_fontColor.ToUInt32(), 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
                    // Dashing is applied to the cached pen, so every caller shares the same dashed
                    // stroke.
                    m_LinePen.DashStyle = DashStyle.Dash;
                }
                return m_LinePen;
            }
        }

        Color m_crossColor = Color.FromArgb(0xFF, 0xA9, 0xB7, 0xC4);

        Brush m_crossBrush = null;

        /// <summary>竖线颜色</summary>
        public Color CrossColor
        {
            get { return m_crossColor; }
            // Changing the color after CrossBrush has been read leaves the cached brush at the old
            // color.
            set { if (m_crossColor != value) m_crossColor = value; }
        }

        public Brush CrossBrush
        {
            get
            {
                if (m_crossBrush == null)
                    m_crossBrush = new SolidColorBrush(m_crossColor, 1);
                return m_crossBrush;
            }
        }

        /// <summary>连接关系字体颜色</summary>
        Color m_relationTextFontColor = Color.FromArgb(0xFF, 0x33, 0x33, 0x33);

        Brush m_relationBrush = null;

        public Brush RelationBrush
        {
            get
            {
                // Built from m_relationTextFontColor, which has no setter, so this brush always
                // uses its initial color.
                if (m_relationBrush == null)
                    m_relationBrush = new SolidColorBrush(m_relationTextFontColor, 1);
                return m_relationBrush;
            }
        }

        /// <summary>滚动条颜色</summary>
        Color m_scrollColor = Colors.Gray;

        Brush m_scrollBrush = null;

        public Brush ScrollBrush
        {
            get
            {
                if (m_scrollBrush == null)
                    m_scrollBrush = new SolidColorBrush(m_scrollColor, 1);
                return m_scrollBrush;
            }
        }

        /// <summary>是否绘制单元格边线</summary>
        public bool IsDrawBorder
        {
            get => m_isDrawBorder;
            set
            {
                // Only the flag changes; nothing is redrawn from here.
                if (m_isDrawBorder != value)
                {
                    m_isDrawBorder = value;
                }
            }
        }

        /// <summary>单元格的边线颜色</summary>
        Color m_cellLineColor = Color.FromArgb(0xFF, 0xE8, 0xE8, 0xE8);

        Pen m_cellPen = null;

        public Pen CellPen
        {
            get
            {
                // Cell border pen: one unit wide in m_cellLineColor, with no dashing, unlike
                // LinePen.
                if (m_cellPen == null)
                    m_cellPen = new Pen(m_cellLineColor.ToUInt32(), 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
                return m_cellPen;
            }
        }

        /// <summary>
        /// Borders start switched on.
        /// </summary>
        bool m_isDrawBorder = true;

        /// <summary>连线颜色</summary>
        Color m_lineColor = Color.FromArgb(0xFF, 0x85, 0x9E, 0xBF);

        /// <summary>虚拟单元格颜色</summary>
        Color m_virtualCellColor = Color.FromArgb(0xFF, 0xD8, 0xD8, 0xD8);

        Brush m_virtualCellBrush = null;

        public Brush VirtualCellBrush
        {
            get
            {
                if (m_virtualCellBrush == null)
                    m_virtualCellBrush = new SolidColorBrush(m_virtualCellColor, 1);
                return m_virtualCellBrush;
            }
        }

        /// <summary>选中单元格颜色</summary>
        Color m_selectedCellColor = Color.FromArgb(0xFF, 0xDB, 0xE0, 0xE4);

        Brush m_selectedCellBrush = null;

        public Brush SelectedCellBrush
        {
            get
            {
                // Cached like the other brushes; m_selectedCellColor has no setter, so the color
                // is fixed at its initial value.
                if (m_selectedCellBrush == null)
                    m_selectedCellBrush = new SolidColorBrush(m_selectedCellColor, 1);
                return m_selectedCellBrush;
            }
        }

        Color m_splitLineColor = Color.FromArgb(0xFF, 0x97, 0x97, 0x97);

        public void ZoomChanged()
        { 
        }

        public LegendLocType LegendLocType
        {
            get => m_legendLocType;
            set
            {
                if (m_legendLocType != value)
                {
                    m_legendLocType = value;
                }
            }
        }

        /// <summary>
        /// The legend corner starts at Top_Left_Corner; the setter only replaces the field.
        /// </summary>
        LegendLocType m_legendLocType = LegendLocType.Top_Left_Corner;
    }
}
