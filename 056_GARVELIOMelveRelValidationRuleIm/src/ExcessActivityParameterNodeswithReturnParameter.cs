/*
 * Counts the Parameter children of the item's owner whose direction is return, and passes the item
 * while there is at most one.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// The owner must have at most one parameter of the kind return.
    /// </summary>
    public class ExcessActivityParameterNodeswithReturnParameter : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                var schemaId = CustomizationExtend.ToSchemaId("Parameter");
                var dataItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.OwnerId, schemaId);
                int count = 0;
                foreach (var data in dataItems)
                {
                    // Direction is compared lower-cased, so Return and RETURN both count;
                    // parameters without a direction property are skipped.
                    if (ExtendMethodService.TryGetDataProperty(data, "direction", out DataProperty dir) && dir.Value.ToLower() == "return")
                    {
                        count++;
                    }
                }
                // Two return parameters give count 2 and fail the rule.
                return count <= 1;
            }
            // Without the data access service nothing is checked and the item passes.
            return true;
        }
    }
}
