/*
 * Horizontal alignment for wrapped text; None is zero, the default value.
 */
namespace MelveRel.DiagramMap.Svg.Text
{
    /// <summary>
    /// 自动换行文本的水平对齐方式
    /// </summary>
    public enum TextAlignStyle
    {
        None = 0,
        Left = 1,
        Center = 2,
        Right = 3,
    }
}
