using Avalonia.Media;

namespace MelveRel.Controls.DiagramComparer.ViewModels
{
    /// <summary>
    /// 图比较的显示参数：差异元素的边框颜色
    /// </summary>
    public class ComparerParam
    {
        /// <summary>
        /// 新增元素的颜色（右侧新图）
        /// </summary>
        public Color CreateColor { get; set; } = Colors.Green;

        /// <summary>
        /// 删除元素的颜色（左侧旧图）
        /// </summary>
        public Color DeleteColor { get; set; } = Colors.Red;

        /// <summary>
        /// 变化元素的颜色（右侧新图）
        /// </summary>
        public Color UpdateColor { get; set; } = Colors.Blue;
    }
}
