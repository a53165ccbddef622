/*
 * Fails an item with the TriggerOnNestedPort stereotype whose "onNestedPort" property resolves to
 * an item that passes the FullPort generalization check. Items without the stereotype, without the
 * property, or whose value resolves to nothing all pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// OnNestedPort中的端口无效。
    /// </summary>
    public class InvalidportsintheOnNestedPort : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当OnNestedPort中的端口无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "TriggerOnNestedPort".ToStereotypeId()
            };
            if(SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds))
            {
                if(ExtendMethodService.TryGetDataProperty(dataItem, "onNestedPort", out DataProperty dataProperty))
                {
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem dataItemRes))
                    {
                        string fullPortSchemId = "FullPort".ToSchemaId();
                        // This is the only false path; every other resolved item returns true
                        // here.
                        if(dataItemRes.SchemaId.IsGeneralizationFrom(fullPortSchemId))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                // Reached when the property is missing or its value does not resolve, and both
                // count as valid.
                return true;
            }
            else
            {
                return true;
            }
        }
    }
}
