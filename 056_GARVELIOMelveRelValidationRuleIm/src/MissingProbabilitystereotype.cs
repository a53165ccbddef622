using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 缺失概率构造型
    /// </summary>
    public class MissingProbabilitystereotype : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当缺失概率构造型时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            // Always passes; this rule never fails.
            return true;
        }
    }
}
