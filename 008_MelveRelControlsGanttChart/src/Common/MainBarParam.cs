/*
 * Bar settings for main bars, starting from a grey-to-black vertical gradient.
 */
using Avalonia;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    public class MainBarParam:BarParam
    {
        #region Ctor
        public MainBarParam(GanttMap owner):base(owner)
        {
            BarColor1 = Color.FromRgb(164, 164, 164);
            BarColor2 = Color.FromRgb(0, 0, 0);
        }
        #endregion
    }
}
