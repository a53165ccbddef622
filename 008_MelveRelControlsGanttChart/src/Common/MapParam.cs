/*
 * Drawing settings for the map side of the Gantt control: bar height, separate main and child bar
 * settings, the current-time line and two mark colors, on top of the shared GanttParam settings.
 * Both bar settings objects are created on first access. The current-time pen is built once, from
 * CurrTimeLineColor and CurrTimeLineWidth, when it is first read.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 参数对象
    /// </summary>
    public class MapParam : GanttParam
    {
        #region Field
        MainBarParam m_mainBarParam;
        ChildBarParam m_childBarParam;

        Color m_currTimeLineColor = Color.FromRgb(255, 255, 0);
        Pen m_currTimePen;

        Color m_markColor1 =Color.FromRgb(255, 255, 224);
        Color m_markColor2 = Color.FromRgb(255, 255, 104);
        LinearGradientBrush _linearBrush;
        #endregion

        #region Properties
        public int BarHeight { get; set; } = 15;//表格条高

        public MainBarParam MainBarParam
        {
            get
            {
                if (m_mainBarParam == null)
                    m_mainBarParam = new MainBarParam(null);
                return m_mainBarParam;
            }
        }//MainBar参数
        public ChildBarParam ChildBarParam
        {
            get
            {
                if (m_childBarParam == null)
                    m_childBarParam = new ChildBarParam(null);
                return m_childBarParam;
            }
        }//ChildBar参数

        public Color CurrTimeLineColor
        {
            get { return m_currTimeLineColor; }
            set { m_currTimeLineColor = value; }
        }//当前时间竖线颜色
        public Pen CurrTimePen
        {
            get
            {
                // Uses the color and width as they are at the first read; later changes to either
                // don't reach the cached pen.
                if (m_currTimePen == null)
                    m_currTimePen = new Pen(m_currTimeLineColor.ToUInt32(), CurrTimeLineWidth);
                return m_currTimePen;
            }
        }//当前时间竖线画笔
        public int CurrTimeLineWidth { get; set; } = 2;//当前时间竖线线宽

        public Color MarkColor1
        {
            get { return m_markColor1; }
            set { m_markColor1 = value; }
        }//标记1颜色
        public Color MarkColor2
        {
            get { return m_markColor2; }
            set { m_markColor2 = value; }
        }//标记2颜色

        #endregion

        #region ctor
        public MapParam(GanttMap owner) : base(owner)
        {
            m_owner = owner;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 获取标记画刷的方法
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public Brush GetMarkBrush(Rect rc)
        {            
            return null;
        }
        #endregion

    }
}
