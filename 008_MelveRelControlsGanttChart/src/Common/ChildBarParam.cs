/*
 * Bar settings for child bars. They start from an orange gradient and add a progress color and a
 * milestone flag; the colors are set through the base setters, so the cached brush starts empty.
 */
using Avalonia;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    public class ChildBarParam:BarParam
    {
        #region Fields
        Color m_progressColor = Color.FromRgb(197, 197, 102);
        #endregion

        #region Properties
        /// <summary>
        /// 进度色彩1
        /// </summary>
        public Color ProgressColor
        {
            get { return m_progressColor; }
            set { m_progressColor = value; }
        }
        public bool ShowMilestones { get; set; }
        #endregion

        #region Ctor
        public ChildBarParam(GanttMap owner) : base(owner)
        {
            BarColor1 = Color.FromRgb(255, 179, 64);
            BarColor2= Color.FromRgb(255, 128, 0);
        }
        #endregion
    }
}
