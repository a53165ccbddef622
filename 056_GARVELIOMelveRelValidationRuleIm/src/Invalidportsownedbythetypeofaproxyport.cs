/*
 * Follows an item's "type" property to the referenced item and reads that item's "ownedPort" value
 * through TryGetPropertyDataByDataSpecification. Every resolvable id in that value must pass the
 * ProxyPort generalization check. A missing "type", an unresolved type or a missing "ownedPort"
 * passes.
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
    /// 代理端口的类型中拥有的端口无效。
    /// </summary>
    public class Invalidportsownedbythetypeofaproxyport:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当代理端口的类型中拥有的端口无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"type",out DataProperty dataProperty))
            {
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value,out DataItem referenceDataItem))
                {
                    if(ExtendMethodService.TryGetPropertyDataByDataSpecification(referenceDataItem, "ownedPort", out string propertyValueRes))
                    {
                        // Starts as success, so an "ownedPort" value that IsGuids rejects, or ids
                        // that all fail to resolve, leave the rule passing.
                        bool flag=true;
                        if(GeneralExtensionClass.IsGuids(propertyValueRes,out List<string> guids))
                        {
                            foreach (var guid in guids)
                            {
                                // Ids that do not resolve in the current work are skipped rather
                                // than counted as failures.
                                if(SingleApp.Instance().CurrentWork.TryGetDataItem(guid,out DataItem port))
                                {
                                    bool isProxyPort=port.SchemaId.IsGeneralizationFrom("ProxyPort".ToSchemaId());
                                    // The first resolved port that fails the ProxyPort check sets
                                    // the flag to false and stops the loop. For example, [proxy,
                                    // other, proxy] stops at the second id and fails.
                                    if(!isProxyPort)
                                    {
                                        flag=isProxyPort;
                                        break;
                                    }
                                }
                            }
                        }
                        return flag;
                    }
                }
            }
            return true;
        }
    }
}
