using Avalonia.Media;
using System;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 里程碑：在所属行的时间位置上绘制一个图标
    /// </summary>
    public class Milestone
    {
        /// <summary>
        /// 里程碑时间
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 里程碑图标，没有图标的里程碑不绘制
        /// </summary>
        public IImage? Image { get; set; }

        /// <summary>
        /// 里程碑集合
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<Milestone>
        {
        }
    }
}
