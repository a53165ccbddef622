/*
 * Plain enum with six members, numbered 0 to 5 in declaration order.
 */
namespace GARVELIO.MelveRel.Property.PropertyGroups
{
    /// <summary>
    /// 槽值表格中值单元格的编辑方式
    /// </summary>
    public enum DataGridEditType
    {
        TextEdit,
        IntergerEdit,
        RealEdit,
        ComboxEdit,
        BoolEdit,
        ButtonEdit
    }
}
