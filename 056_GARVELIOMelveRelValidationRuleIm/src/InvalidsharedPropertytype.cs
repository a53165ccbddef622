/*
 * Requires an item's "type" property, when its value resolves in the current work, to point to an
 * item that passes the Block generalization check. A missing property or an unresolved value
 * passes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 共享属性上的类型无效。
    /// </summary>
    public class InvalidsharedPropertytype:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当共享属性上的类型无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            if(ExtendMethodService.TryGetDataProperty(dataItem,"type",out DataProperty dataProperty))
            {
                // The property's Value serves directly as the id looked up in the current work.
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value,out DataItem type))
                {
                    string blockSchemaId= "Block".ToSchemaId();
                    if(type.SchemaId.IsGeneralizationFrom(blockSchemaId))

                    {
                        return true;
                    }
                    else
                    {
                        // A resolved type that fails the Block check is the only case that returns
                        // false.
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
