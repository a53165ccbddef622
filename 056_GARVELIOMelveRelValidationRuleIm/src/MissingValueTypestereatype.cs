/*
 * Examines relationships whose source is the validated item and keeps those that pass the
 * Generalization check. When a generalization's target passes the check against the ValueType id,
 * the validated item must pass the same check. Items with no such relationships pass.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 缺失值类型构造型。
    /// </summary>
    public class MissingValueTypestereatype : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当缺失值类型构造型时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            bool flag = true;
            // The cast requires the item to be a DataProperty at runtime, or it throws
            // InvalidCastException.
            if(SingleApp.Instance().CurrentWork.TryGetDataItemBySource(((DataProperty)dataItem).Id, out  List<DataItem> dataItems))
            {
                string valueTypeSchemaId = "ValueType".ToStereotypeId();
                List<DataItem> generalizations = dataItems.FindAll(o => o.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId()));
                if (generalizations.Any())
                {
                    foreach (var generalization in generalizations)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(generalization.TargetId, out DataItem general))
                        {
                            if (general.SchemaId.IsGeneralizationFrom(valueTypeSchemaId))
                            {
                                // The item's own check gives the same answer on every iteration,
                                // so the flag ends false if any matching target is found and the
                                // item fails. For example, targets [other, valueType] with a
                                // non-value-type item give false at the second target.
                                flag = ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom(valueTypeSchemaId);
                                if (!flag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return flag;
        }
    }
}
