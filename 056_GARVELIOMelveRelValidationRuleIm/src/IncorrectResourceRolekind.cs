/*
 * Validation rule that passes every item: whatever the roleKind and type properties hold, Validate
 * returns true.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectResourceRolekind : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        if (ExtendMethodService.TryGetDataProperty(dataItem, "roleKind", out var roleKindDp))
        {
            var roleKind = roleKindDp.Value;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typeDp))
            {
                var type = typeDp.Value;
            }
        }

        return true;
    }
}
