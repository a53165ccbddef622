/*
 * Looks up the item's Property children through the data access service and fails the item on the
 * first one whose visibility is not public.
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
    /// New interface features must be public.
    /// </summary>
    public class NotPublicInterfaceFeature : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                var schemaId = CustomizationExtend.ToSchemaId("Property");
                var dataItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, schemaId);
                foreach (var data in dataItems)
                {
                    // Case is ignored, so Public passes; a property with no visibility property is
                    // not counted as a violation.
                    if (ExtendMethodService.TryGetDataProperty(data, "visibility", out DataProperty visibility) && visibility.Value.ToLower() != "public")
                    {
                        return false;
                    }
                }
            }
            // Also reached when the service is unavailable, so the item then passes.
            return true;
        }
    }
}
