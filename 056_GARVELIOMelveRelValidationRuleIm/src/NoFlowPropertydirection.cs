/*
 * Requires every item whose schema is generalized from FlowProperty to have a direction property;
 * items of any other schema pass without that check.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class NoFlowPropertydirection : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        var dataProperty = (DataProperty)dataItem;
        var isGeneralizationFrom = CustomizationExtend.IsGeneralizationFrom(dataProperty.SchemaId,"FlowProperty".ToSchemaId());

        return !isGeneralizationFrom || ExtendMethodService.TryGetDataProperty(dataItem, "direction", out _);
    }
}
