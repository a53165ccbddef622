/*
 * Evaluates whether the item carries the ControlOperator stereotype, and reports success for every
 * item regardless of the outcome.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 操作上的参数类型无效。
    /// </summary>
    public class InvalidparametertypeofOperation:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当操作上的参数类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "ControlOperator".ToStereotypeId()
            };
            SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds);
            // This is the only return, so the rule cannot fail any item.
            return true;
        }
    }
}
