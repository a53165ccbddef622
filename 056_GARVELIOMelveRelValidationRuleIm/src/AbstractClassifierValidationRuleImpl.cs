/*
 * Validate accepts every item. CascadeValidate asks the data access proxy for an IDataItemAccess
 * service and returns the item's children whose schema generalizes from BehavioralFeature, or null
 * when the service cannot be obtained.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// The overriding attribute should be static if the overridden (inherited) attribute is static.
    /// </summary>
    public class AbstractClassifierValidationRuleImpl : AbstractValidationRuleImpl
    {

        public override bool Validate(DataItem dataItem)
        {
            return true;
        }

        public override List<DataItem> CascadeValidate(DataItem dataItem)
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                var schemaId = CustomizationExtend.ToSchemaId("BehavioralFeature");
                // Children are looked up by this item's own Id, not its owner's, so the features
                // returned are the ones held under this item.
                return dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, schemaId);
            }
            return null;
        }
    }
}
