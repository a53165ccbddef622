/*
 * Describes how a Gantt bar is painted: two gradient colors, a border color, where its label goes
 * and whether an image is drawn. GetBrush builds one vertical LinearGradientBrush from BarColor1
 * to BarColor2 on first use and caches it. Either color setter drops the cache, so the next
 * GetBrush rebuilds the brush. PositionType and IsDrawImage ask the owning GanttMap to redraw only
 * when their value actually changes, and they accept a null owner.
 */
using Avalonia;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    public class BarParam
    {
        #region Fields
        /// <summary>
        /// May be null; the setters use ?. here, so changes made then simply don't trigger a
        /// redraw.
        /// </summary>
        GanttMap m_owner = null;
        LabelPositionType m_type = LabelPositionType.BarStart;//标签位置
        bool m_isDrawImage = true;//绘制图标

        Color m_barColor1 = Color.FromRgb(255, 255, 255);//渐变色彩1
        Color m_barColor2 = Color.FromRgb(255, 255, 255);//渐变色彩2
        /// <summary>
        /// Cached gradient; it stays null until GetBrush first runs, and is reset to null when
        /// either color changes.
        /// </summary>
        LinearGradientBrush _linearBrush;
        #endregion

        #region Properties
        /// <summary>
        /// 渐变色彩1
        /// </summary>
        public Color BarColor1
        {
            get { return m_barColor1; }
            set 
            { 
                m_barColor1 = value;
                _linearBrush = null;
            }
        }
        /// <summary>
        /// 渐变色彩2
        /// </summary>
        public Color BarColor2
        {
            get { return m_barColor2;}
            set 
            { 
                m_barColor2= value;
                _linearBrush =null;
            }
        }

        /// <summary>
        /// 边框颜色
        /// </summary>
        public Color BorderColor { get; set; }

        public LabelPositionType PositionType
        {
            get { return m_type; }
            set 
            { 
                if (m_type != value) 
                { 
                    m_type = value; 
                    m_owner?.InvalidateVisual(); 
                } 
            }
        }//标签位置
        public bool IsDrawImage
        {
            get { return m_isDrawImage; }
            set 
            { 
                if (m_isDrawImage != value)
                { 
                    m_isDrawImage = value; 
                    m_owner?.InvalidateVisual(); 
                } 
            }
        }//绘制图标
        #endregion

        #region Ctor
        public BarParam(GanttMap owner)
        {
            m_owner = owner;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 获取画笔
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public Brush GetBrush(Rect rc)
        {
            // A zero-width or zero-height rectangle gets no brush, and callers receive null.
            if (rc.Width == 0 || rc.Height == 0)
                return null;

            // The gradient points are relative, so one cached brush fits every rectangle; rc only
            // matters for the empty-size check above.
            if (_linearBrush == null)
            {
                _linearBrush = new LinearGradientBrush();
                Point[] points = GetLinearGradientPoint();
                _linearBrush.StartPoint = new RelativePoint(points[0], RelativeUnit.Relative);
                _linearBrush.EndPoint = new RelativePoint(points[1], RelativeUnit.Relative);
                _linearBrush.GradientStops.Add(new GradientStop(BarColor1,0.0));
                _linearBrush.GradientStops.Add(new GradientStop(BarColor2, 1.0));
            }
            
            return _linearBrush;
        }

        /// <summary>
        /// Returns the relative points (0,0) and (0,1), so the gradient runs from top to bottom:
        /// BarColor1 at the top edge, BarColor2 at the bottom.
        /// </summary>
        private Point[] GetLinearGradientPoint() 
        {
            int nTemp = 1;
            Point startPt = new Point(0, 0);
            Point endPt = new Point(0, nTemp);
            return new Point[] { startPt, endPt };
        }
        #endregion
    }
}
