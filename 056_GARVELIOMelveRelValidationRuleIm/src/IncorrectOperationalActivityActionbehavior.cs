/*
 * Requires an item to have a behavior property: a missing property fails, and a behavior naming an
 * existing item whose schema is not generalized from OperationalActivity also fails.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectOperationalActivityActionbehavior : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out var behaviorDp))
        {
            var behavior = behaviorDp.Value;
            var schemaId = "OperationalActivity".ToSchemaId();
            // A behavior id that resolves to no item is accepted.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, behavior, out var behaviorDt) &&
                !CustomizationExtend.IsGeneralizationFrom(((DataProperty)behaviorDt).SchemaId, schemaId))
                return false;
        }
        else
        {
            return false;
        }

        return true;
    }
}
