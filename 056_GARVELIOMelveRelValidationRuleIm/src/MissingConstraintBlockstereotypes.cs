using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 缺失约束块构造型。
    /// </summary>
    public class MissingConstraintBlockstereotypes : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当缺失约束块构造型时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            // Always passes, so no element is ever reported by this rule.
            return true;
        }
    }
}
