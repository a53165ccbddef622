/*
 * Checks that an item's "type" property, when its value resolves to an item in the current work,
 * points to something that passes the Block generalization check. Items with no "type" property,
 * or whose value resolves to nothing, pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 组成部分属性上的类型无效。
    /// </summary>
    public class InvalidPartPropertytype:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当组成部分属性上的类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            // Without a "type" property there is nothing to check, so control drops to the final
            // true.
            if(ExtendMethodService.TryGetDataProperty(dataItem,"type",out DataProperty dataProperty))
            {
                // The property's Value is used directly as the id looked up in the current work.
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value,out DataItem referenceDataItem))
                {
                    string blockSchemaId= "Block".ToSchemaId();
                    if(referenceDataItem.SchemaId.IsGeneralizationFrom(blockSchemaId))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
