/*
 * Requires an item's "type" property, when it resolves in the current work, to point to an item
 * that passes the InterfaceBlock generalization check.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 无效的类型。
    /// </summary>
    public class InvalidType:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当无效的类型时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"type",out DataProperty dataProperty))
            {
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value,out DataItem type))
                {
                    string interfaceBlockSchemaId= "InterfaceBlock".ToSchemaId();
                    // A type that resolves but fails this check is the only failing case; a
                    // missing property or an unresolved value falls through to true.
                    if(!type.SchemaId.IsGeneralizationFrom(interfaceBlockSchemaId))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
