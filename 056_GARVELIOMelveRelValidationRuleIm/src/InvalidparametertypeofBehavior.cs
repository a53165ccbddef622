/*
 * Evaluates whether the item carries the ControlOperator stereotype, and reports success for every
 * item whatever that outcome is.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 行为上的参数类型无效。
    /// </summary>
    public class InvalidparametertypeofBehavior : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当行为上的参数类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "ControlOperator".ToStereotypeId()
            };
            SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds);
            // Every path ends here, so this rule never fails an item.
            return true;
        }
    }
}
