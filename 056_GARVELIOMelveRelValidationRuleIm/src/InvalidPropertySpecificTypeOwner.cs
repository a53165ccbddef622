/*
 * Requires an item with the PropertySpecificType stereotype to be owned by an item that passes the
 * Block generalization check and also carries the same stereotype. Items without the stereotype
 * pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 属性类型所有者无效。
    /// </summary>
    public class InvalidPropertySpecificTypeOwner:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当属性类型所有者无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            string[] stereotypeIds = {
                "PropertySpecificType".ToStereotypeId()
                };
            if(SingleApp.Instance().CurrentWork.IsApplyStereotypes(dataItem,stereotypeIds))
            {
                // Starts as failure, so an owner that cannot be found or that fails either check
                // leaves the result false.
                bool flag = false;
                // The cast requires the stereotyped item to be a DataProperty at runtime, or it
                // throws InvalidCastException.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(((DataProperty)dataItem).OwnerId,out DataItem owner))
                {
                    string blocId = "Block".ToSchemaId();
                    if (owner.SchemaId.IsGeneralizationFrom(blocId))
                    {
                        // The same stereotypeIds array is reused, so the owner must carry
                        // PropertySpecificType as well.
                        if (SingleApp.Instance().CurrentWork.IsApplyStereotypes(owner, stereotypeIds))
                        {
                            flag = true;
                        }
                    }
                }
                return flag;
            }
            return true;
        }
    }
}
