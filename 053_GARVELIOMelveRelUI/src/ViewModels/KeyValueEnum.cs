/*
 * Assigns the four filter conditions fixed integer positions, counting from 0 to 3.
 */
namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 关系图筛选区域中各条件的序号
    /// </summary>
    public enum KeyValueEnum
    {
        ElementType = 0,
        Scop = 1,
        Context = 2,
        RelationParameters = 3
    }
}
