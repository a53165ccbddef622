/*
 * Compares the "text" property of a relationship's two ends when both ends resolve and both pass
 * the Requirement generalization check, and fails when the texts differ. Relationships whose ends
 * cannot both be found, or are not both requirements, pass.
 */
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
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem source)&&SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem target))
            {  
                // Both ends must pass the check; if only one is a requirement, the texts are not
                // compared and the rule passes.
                if(source.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId())&&target.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId()))
                {
                    // A missing "text" property counts as an empty string. For example, source
                    // text "A" with no target text gives "A" == "" and fails, while two missing
                    // texts compare equal and pass.
                    string sourceTextValue = string.Empty;
                    string targetTextValue = string.Empty;
                    if (ExtendMethodService.TryGetDataProperty(source, "text", out DataProperty sourceText))
                    {
                        sourceTextValue= sourceText.Value;
                    }
                    if (ExtendMethodService.TryGetDataProperty(target, "text", out DataProperty targetText))
                    {
                        targetTextValue = targetText.Value;
                    }
                    return sourceTextValue == targetTextValue;
                }
            }
            return true;
        }
    }
}
