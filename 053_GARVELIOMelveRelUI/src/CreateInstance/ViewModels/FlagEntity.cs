/*
 * Plain flags carried by a selection tree node; there is no logic, and every field defaults to
 * false or zero.
 */
namespace GARVELIO.MelveRel.UI.CreateInstance.ViewModels
{
    /// <summary>
    /// 选择部件树节点的标记（放在节点的 Tag2 中）：是否多值、是否只读、多重性子节点个数，
    /// 以及该节点是否为多重性子节点 "[n]"
    /// </summary>
    public class FlagEntity
    {
        public bool IsMult { get; set; }
        public bool IsReadOnly { get; set; }
        public int ChildDataNum { get; set; }
        public bool IsChildNode { get; set; }
    }
}
