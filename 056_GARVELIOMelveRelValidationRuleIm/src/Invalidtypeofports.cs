/*
 * Looks up the item's owned children. For each child that passes the Port generalization check and
 * whose "type" property resolves, the type must pass the InterfaceBlock check, and the first
 * failing port ends the rule with false. If the children lookup fails, the rule passes.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 端口的类型无效。
    /// </summary>
    public class Invalidtypeofports:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当端口的类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            // The cast requires the item to be a DataProperty at runtime, or it throws
            // InvalidCastException.
            if(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(((DataProperty)dataItem).Id,out List<DataItem> children))
            {
                bool isValid = true;

                foreach(var child in children)
                {
                    // The && chain short-circuits, so children that are not ports, lack "type" or
                    // point to nothing are skipped and never fail.
                    if (child.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()) && ExtendMethodService.TryGetDataProperty(child, "type", out DataProperty typeProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out DataItem portType))
                    {
                        bool isInterfaceBlock = portType.SchemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId());
                        if (!isInterfaceBlock)
                        {
                            isValid = isInterfaceBlock;
                            break;
                        }
                    }
                }
                return isValid;
            }
            return true;
        }
    }
}
