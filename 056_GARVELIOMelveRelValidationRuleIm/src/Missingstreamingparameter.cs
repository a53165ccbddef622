/*
 * For items with the streaming stereotype, reads the "ownedParameter" value through
 * TryGetPropertyDataByDataSpecification. It requires at least one resolvable parameter whose
 * "isStream" property parses as true. Items without the stereotype pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 缺失流参数。
    /// </summary>
    public class Missingstreamingparameter : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当缺失流参数时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "streaming".ToStereotypeId()
            };
            if (SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds))
            {
                // Starts as failure, so a missing "ownedParameter", a value that IsGuids rejects,
                // or parameters with no true "isStream" all fail.
                bool flag = false;
                if (ExtendMethodService.TryGetPropertyDataByDataSpecification(dataItem, "ownedParameter", out string propertyValueRes))
                {
                    if (GeneralExtensionClass.IsGuids(propertyValueRes, out List<string> guids))
                    {
                        foreach (var guid in guids)
                        {
                            // Ids that do not resolve in the current work are skipped rather than
                            // failing the rule.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(guid, out DataItem parameter))
                            {
                                if (ExtendMethodService.TryGetDataProperty(parameter, "isStream", out DataProperty isStreamPro))
                                {
                                    // Unparseable or false values are skipped, and the first true
                                    // value sets the flag and ends the loop. For example,
                                    // parameters with isStream values "false", "" and "True" pass
                                    // at the third, because bool.TryParse ignores case.
                                    if (bool.TryParse(isStreamPro.Value, out bool isStream))
                                    {
                                        if (isStream == true)
                                        {
                                            flag = isStream;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                return flag;
            }
            return true;
        }
    }
}
