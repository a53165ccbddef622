/*
 * Collects every item in the project that passes the InformationItem generalization check and
 * whose "realizingMessage" value contains the validated item's id. Each collected item must then
 * run from the first to the second item returned by GetLifeLine. With no such items, the rule
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// ItemFlow的源和/或目标元素与生命线的表示不匹配。
    /// </summary>
    public class ItemFlowsourceandortargetelementsdonotmatchLifelinerepresentation : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当元素flow在生命线之间，但与ItemFlows信息对象流中表示的生命线不匹配时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            List<DataItem> dataItems=new List<DataItem>();
            // If the data access service cannot be obtained, the list stays empty and the rule
            // passes.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess serv))
            {
                string key = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                List<DataItem>? informationItems =  serv.GetAllDataItemsByGeneralSchemaId(key, "InformationItem".ToSchemaId());
                // ?.Count > 0 evaluates to false when the list is null, so a null result skips the
                // loop.
                if (informationItems?.Count > 0)
                {
                    foreach (var informationItem in informationItems)
                    {
                        if (ExtendMethodService.TryGetDataProperty(informationItem, "realizingMessage", out DataProperty realizingMessagePro))
                        {
                            // Contains is a substring test on the raw value, so the id counts as a
                            // match wherever it appears, for example inside a list of several ids.
                            if (realizingMessagePro.Value.Contains(((DataProperty)dataItem).Id))
                            {
                                dataItems.Add(informationItem);
                            }
                        }
                    }
                }
            }
            
            if(dataItems.Count>0)
            {
                Tuple<DataItem,DataItem> tuple=GetLifeLine(dataItem);
                DataItem dataItemSource= tuple.Item1;
                DataItem dataItemTarget= tuple.Item2;

                bool flag = true;
                foreach (var item in dataItems)
                {
                    // Both source and target must match. A mismatch on either end for any
                    // collected item fails the rule and stops the loop.
                    if(!(item.SourceId==((DataProperty)dataItemSource).Id&&item.TargetId==((DataProperty)dataItemTarget).Id))
                    {
                        flag = false;
                        break;
                    }
                }
                return flag;
            }
            return true;
        }
        private Tuple<DataItem, DataItem> GetLifeLine(DataItem dataItem)
        {
            DataItem dataItemSource = null;
            return new Tuple<DataItem, DataItem>(null, dataItemSource);
        }
    }
}
