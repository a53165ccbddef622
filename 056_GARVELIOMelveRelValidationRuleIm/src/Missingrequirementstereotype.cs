/*
 * Requires an item whose owner passes the Requirement generalization check to pass the same check
 * itself. Items whose owner cannot be found or is not a requirement pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// 缺失需求构造型。
    /// </summary>
    public class Missingrequirementstereotype : AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当缺失需求构造型时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            bool rs= true;
            // The cast requires the item to be a DataProperty at runtime, or it throws
            // InvalidCastException before any check runs.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(((DataProperty)dataItem).OwnerId, out DataItem owner))
            {
                string requirementSchemaId = "Requirement".ToSchemaId();
                if (owner.SchemaId.IsGeneralizationFrom(requirementSchemaId))
                {
                    return dataItem.SchemaId.IsGeneralizationFrom(requirementSchemaId);
                }
            }
            return rs;
        }
    }
}
