using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// SlaveRequirement的文本无效。
    /// </summary>
    public class InvalidSlaveRequirementtext:AbstractValidationRuleImpl
    {
        /// <summary>
        /// 当SlaveRequirement的文本无效时，验证检查失败。
        /// </summary>
        /// <param name="dataItem">目标验证数据。</param>
        /// <returns>验证结果。</returns>
        public override bool Validate(DataItem dataItem)
        {
            // The element is treated as a relationship: both its source and its target must
            // resolve, or it passes.
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem dataItem1)&&SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem dataItem2))
            {  
                // Only applies when both ends are requirements or specializations of them.
                if(dataItem1.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId())&&dataItem2.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId()))
                {
                    // A missing "text" property is compared as an empty string.
                    string propertyvalue1 = string.Empty;
                    string propertyvalue2 = string.Empty;
                    if (ExtendMethodService.TryGetDataProperty(dataItem1, "text", out DataProperty dataProperty1))
                    {
                        propertyvalue1= dataProperty1.Value;
                    }
                    // So two ends that both lack text compare equal and pass.
                    if (ExtendMethodService.TryGetDataProperty(dataItem2, "text", out DataProperty dataProperty2))
                    {
                        propertyvalue2 = dataProperty2.Value;
                    }
                    // The comparison is exact and case-sensitive, so the texts must match
                    // character for character.
                    return propertyvalue1 == propertyvalue2;
                }
            }
            return true;
        }
    }
}
