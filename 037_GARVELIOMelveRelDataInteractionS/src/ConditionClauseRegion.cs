using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// ACTIVITY_CLAUSE表只支持图形化显示，不需要额外处理该表的位置信息（activity_clause不在词法上下文中）
    /// </summary>
    internal class ConditionClauseRegion
    {
        /// <summary>
        /// 条件节点ID
        /// </summary>
        public string ClauseId { get; set; }

        /// <summary>
        /// 条件节点包含的记录的ID
        /// </summary>
        public string BusinessId { get; set; }

        /// <summary>
        /// 记录当前节点元素的Begin和End
        /// </summary>
        public List<string> Regions { get; set; }

        /// <summary>
        /// Opaque per-instance slot; nothing in this class reads or writes it, so its content is
        /// whatever the caller attaches.
        /// </summary>
        public object Tag { get; set; }
    }
}
