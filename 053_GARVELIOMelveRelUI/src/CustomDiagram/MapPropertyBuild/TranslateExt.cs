/*
 * Holds Chinese display names as compile-time constants: style properties of matrix and relation
 * map diagrams, plus one for element label styles. Const values are copied into the assemblies
 * that use them at build time, so changing one also means rebuilding those assemblies.
 */
namespace GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild
{
    /// <summary>
    /// 矩阵、关系图样式属性名对应的中文名称；编辑器按属性名（nameof）选择下拉选项
    /// </summary>
    public static class TranslateExt
    {
        public const string LegendLocation = "图例位置";
        public const string Direction = "方向";
        public const string ColumnOwnerDisplayMode = "列所属者显示方式";
        public const string RowOwnerDisplayMode = "行所属者显示方式";
        public const string ColumnTextDirection = "列文字方向";
        public const string RowSortingMode = "行排序方式";
        public const string ColumnSortingMode = "列排序方式";
        public const string ShowElement = "显示元素";
        public const string Layout = "布局";
        public const string FontStyle = "字体样式";
        public const string DashStyle = "线型";
    }

    /// <summary>
    /// 图元文字类样式属性的中文名称
    /// </summary>
    public static class ColumnConstantLabel
    {
        public const string VisibleStyle = "显示方式";
    }
}
