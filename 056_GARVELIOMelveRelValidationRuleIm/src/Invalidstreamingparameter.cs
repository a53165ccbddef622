/*
 * For items with the nonStreaming stereotype, uses the IDataItemAccess service to fetch the item's
 * children that pass the Parameter generalization check. It fails if any child has an "isStream"
 * property that parses as true. Items without the stereotype pass, and so does every item when the
 * service cannot be obtained.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 无效的流参数。
    /// </summary>
    public class Invalidstreamingparameter:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当无效的流参数时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "nonStreaming".ToStereotypeId()
            };
            if (SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem, stereotypeIds))
            {
                // GetService reports through its return value whether the proxy supplied the
                // service; when it does not, control falls to the final true.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess serv))
                {
                    // The cast requires the stereotyped item to be a DataProperty at runtime, or
                    // it throws InvalidCastException.
                    List <DataItem> list= serv.GetChildDataItemsByGeneralSchemaId(((DataProperty)dataItem).Id, "Parameter".ToSchemaId());
                    bool flag=true;
                        foreach (var item in list)
                        {
                            if (ExtendMethodService.TryGetDataProperty(item, "isStream", out DataProperty isStreamPro))
                            {
                                // Values that bool.TryParse rejects are skipped, so only an
                                // explicit true fails the rule; the first one found ends the loop.
                                if (bool.TryParse(isStreamPro.Value, out bool isStream))
                                {
                                    if (isStream == true)
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                            }
                        }
                    return flag;
                }
            }
            return true;
        }
    }
}
