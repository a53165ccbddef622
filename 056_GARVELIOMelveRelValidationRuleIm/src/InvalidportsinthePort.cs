/*
 * For items with the TriggerOnNestedPort stereotype, reads the "port" property as a list of ids.
 * It fails if any id resolves to a FullPort or if more than one id resolves. A missing "port"
 * property fails, a value that IsGuids rejects passes, and items without the stereotype pass.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Port中的端口无效。
    /// </summary>
    public class InvalidportsinthePort:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当Port中的端口无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "TriggerOnNestedPort".ToStereotypeId()
            };
            if (SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds))
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "port", out DataProperty dataProperty))
                {
                    if (GeneralExtensionClass.IsGuids(dataProperty.Value, out List<string> guids))
                    {
                        // Counts only ids that resolve in the current work, so unresolved ids
                        // neither fail the rule nor add to the count.
                        int i = 0;
                        foreach (var guid in guids)
                        {
                            if(SingleApp.Instance().CurrentWork.TryGetDataItem(guid,out DataItem dataItemRes))
                            {
                                i++;
                                string fullPortSchemId = "FullPort".ToSchemaId();
                                // This check returns before counting finishes, so a FullPort among
                                // the ids fails even when it is the only one.
                                if (dataItemRes.SchemaId.IsGeneralizationFrom(fullPortSchemId))
                                {
                                    return false;
                                }
                            }

                        }
                        // For example, ids [a, b] that both resolve to non-FullPort items give i =
                        // 2 and fail, while [a, x] with x unresolved gives i = 1 and passes.
                        if(i>1)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            return true;
        }
    }
}
