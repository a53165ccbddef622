/*
 * Requires an item's resolvable "type" to pass the generalization check against either the
 * ValueType or the Enumeration schema id. Missing or unresolved types pass.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 值属性上的类型无效。
    /// </summary>
    public class InvalidValuePropertytype : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当值属性上的类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"type",out DataProperty dataProperty))
            {
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value,out DataItem referenceDataItem))
                {
                    string blockSchemaId= "ValueType".ToSchemaId();
                    string blockSchemaId1= "Enumeration".ToSchemaId();
                    // Either check is enough. Because || short-circuits, the Enumeration check
                    // only runs when the ValueType check fails.
                    if(referenceDataItem.SchemaId.IsGeneralizationFrom(blockSchemaId)||referenceDataItem.SchemaId.IsGeneralizationFrom(blockSchemaId1))
                    {
                        return true;
                    }
                    else
                    {
                        // A type that resolves but matches neither schema fails the rule.
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
