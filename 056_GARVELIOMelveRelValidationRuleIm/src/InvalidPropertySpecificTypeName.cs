/*
 * Fails items that carry the PropertySpecificType stereotype but have a null or empty Value; every
 * other item passes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 属性类型名无效。
    /// </summary>
    public class InvalidPropertySpecificTypeName:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当属性类型名无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "PropertySpecificType".ToStereotypeId()
            };
            
            // The cast below requires any stereotyped item to be a DataProperty at runtime;
            // otherwise it throws InvalidCastException.
            if(SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem,stereotypeIds))
            {
                // string.IsNullOrEmpty treats a null Value and "" alike, so both fail, while a
                // value of only spaces passes.
                if(string.IsNullOrEmpty(((DataProperty)dataItem).Value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
