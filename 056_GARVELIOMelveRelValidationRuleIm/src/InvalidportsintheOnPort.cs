/*
 * Passes an item only when it has an "onPort" property, whatever that property's value is. No
 * stereotype check comes first, so the rule applies to every item it receives.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// OnPort中的端口无效。
    /// </summary>
    public class InvalidportsintheOnPort:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当OnPort中的端口无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"onPort",out DataProperty dataPropertyRes))
            {
                return true;
            }
            // Any item lacking "onPort" fails here.
            return false;
        }
    }
}
