/*
 * Checks the Satisfy relations that target an item: each one's source must have a schema
 * generalized from ValueProperty. Items with no incoming Satisfy relations pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class PerformanceRequirementsatisfiedbyaninvalidelement : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        // Incoming items are looked up with this item's id as their target.
        if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id,
                out var dataList))
        {
            var satisfySchemaId = "Satisfy".ToSchemaId();
            var satisfies = dataList.FindAll(o => CustomizationExtend.IsGeneralizationFrom(((DataProperty)o).SchemaId,satisfySchemaId));
                
            if (satisfies.Any())
            {
                var valuePropertySchemaId = "ValueProperty".ToSchemaId();
                var result = false;
                // The loop stops at the first resolvable source of another schema and fails;
                // sources that do not resolve are skipped, so if none resolve, result stays false
                // and the item fails.
                foreach (var satisfy in satisfies)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, satisfy.SourceId,
                            out var source))
                    {
                        result = CustomizationExtend.IsGeneralizationFrom(((DataProperty)source).SchemaId,valuePropertySchemaId);
                        if (!result) break;
                    }
                }

                return result;
            }
        }
        return true;
    }
}
