/*
 * Fails an item whose "structuralFeature" property resolves to an item with an "isStatic" property
 * that parses as true. Any missing or unresolved link along the way makes the item pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 结构特征无效。
    /// </summary>
    public class InvalidStructuralFeature : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当结构特征无效时，验证检查失败。检查一个端口关联的结构特征。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"structuralFeature",out DataProperty featureProperty))
            {
                // The property's Value is used as the id of the feature item to look up.
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(featureProperty.Value,out DataItem feature))
                {
                    if(ExtendMethodService.TryGetDataProperty(feature, "isStatic", out DataProperty isStaticProperty))
                    {
                        // bool.TryParse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace. A value it cannot parse, such as "yes", is
                        // treated as not static and passes.
                        if(bool.TryParse(isStaticProperty.Value, out bool isStatic))
                        {
                            if(isStatic)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
