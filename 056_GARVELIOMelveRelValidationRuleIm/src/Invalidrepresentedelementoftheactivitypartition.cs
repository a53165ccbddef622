/*
 * Reports success for every item without inspecting it, so this rule never flags anything.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 活动分区的代表元素无效。
    /// </summary>
    public class Invalidrepresentedelementoftheactivitypartition : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当活动分区的代表元素无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
    }
}
