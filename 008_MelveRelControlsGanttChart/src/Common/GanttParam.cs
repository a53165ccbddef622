/*
 * Shared drawing settings for the table and map controls: row and header heights, text and image
 * margins, the font, and brushes and a pen created on first use. Each drawing object is built on
 * its first read from its color field and then reused. Only DashStyle clears its cached object: it
 * resets the Pen, so the next Pen read rebuilds it with the new dash style. The owner control is
 * kept for subclasses that trigger redraws.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 参数对象
    /// </summary>
    public class GanttParam
    {
        #region Fields
        /// <summary>
        /// Set by the constructor; TableParam calls InvalidateVisual on it directly.
        /// </summary>
        protected Control m_owner;

        private Color m_selectedColor = Color.FromRgb(234, 247, 255);
        private Brush m_selectedBrush = null;

        private Color m_splitLineColor = Color.FromRgb(225, 225, 225);
        private Pen m_pen = null;

        private Color m_fontColor = Color.FromRgb(51, 51, 51);
        private int m_defaultFontSize = 11;
        private string m_fontName = "Tahoma";
        private Brush m_fontBrush = null;

        private IDashStyle _dashStyle = null;
        #endregion

        #region Properties
        public Brush SelectedBrush
        {
            get
            {
                if (m_selectedBrush == null)
                    m_selectedBrush = new SolidColorBrush(m_selectedColor);
                return m_selectedBrush;
            }
        }

        public IDashStyle DashStyle
        {
            get { return _dashStyle; }
            // Clearing m_pen makes Pen rebuild with the new dash style on its next read.
            set { _dashStyle = value;m_pen = null; }
        }

        public Pen Pen
        {
            get {
                if (m_pen == null)
                    m_pen = new Pen(m_splitLineColor.ToUInt32(), 1, _dashStyle);
                return m_pen; }
        }

        /// <summary>
        /// GanttTableModel.SetColRect uses this as the height of every column header rectangle.
        /// </summary>
        public int HeaderRowHeight { get; set; } = 20;//表头行高
        /// <summary>
        /// Used as each row's height in the row layout and in the hit-test rectangles.
        /// </summary>
        public int RowHeight { get; set; } = 30;//行高

        public int TextToEdge { get; set; } = 2;//文本与边框距离
        public int ImageToEdge { get; set; } = 2;//图片与边框距离

        public Color FontColor
        {
            get { return m_fontColor; }
            set {
                m_fontColor = value;
            }
        }//字体颜色
        public int FontSize
        {
            get { return m_defaultFontSize; }
            set 
            { 
                if (m_defaultFontSize != value)
                    m_defaultFontSize = value;
            }
        }//字体大小
        public string FontName
        {
            get
            {
                return m_fontName;
            }
            set
            {
                m_fontName =value;
            }
        }//字体类型
        public Brush FontBrush
        {
            get
            {
                if (m_fontBrush == null)
                    m_fontBrush =new SolidColorBrush(FontColor);
                return m_fontBrush;
            }
        }

        public bool AllowEdit { get; set; } = true;

        #endregion

        #region ctor
        public GanttParam(Control owenr)
        {
            m_owner = owenr;
        }
        #endregion

        #region Methods
        internal void SetZoomLevel(float zoomLevel)
        {

        }
        #endregion

    }
}
