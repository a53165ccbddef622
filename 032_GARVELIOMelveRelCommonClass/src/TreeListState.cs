/*
 * Holds a tree list's view state: the IDs of expanded nodes, the focused and previous node IDs,
 * and the scroll index. The constructor starts these with an empty list and empty strings, so none
 * is null until a caller replaces it, and TopIndex starts at 0.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    public class TreeListState
    {
        /// <summary>
        /// 要展开的节点ID列表
        /// </summary>
        public List<string> ExpandNodeList
        { get; set; }

        /// <summary>
        /// 聚焦节点
        /// </summary>
        public string FocusedId
        { get; set; }

        /// <summary>
        /// 上一个展开节点
        /// </summary>
        public string PreNodeId
        { get; set; }

        /// <summary>
        /// 滚动索引
        /// </summary>
        public int TopIndex
        { get; set; }

        public TreeListState()
        {
            ExpandNodeList = new List<string>();
            FocusedId = string.Empty;
            PreNodeId = string.Empty;
        }
    }
}
