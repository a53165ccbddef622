/*
 * Passes a data item only if some item up its owner chain has a schema that generalizes from
 * Profile. GetSchemaIsProfile climbs that chain through the current work, one owner per recursive
 * call.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// A stereotype must be contained in a profile
    /// </summary>
    public class Astereotypemustbecontainedinaprofile : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            return GetSchemaIsProfile(dataItem);
        }

        private bool GetSchemaIsProfile(DataItem dataItem)
        {
            var schemaId = CustomizationExtend.ToSchemaId("Profile");
            // The item itself is never tested, only its owners; an owner id that cannot be
            // resolved ends the search with false.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out DataItem ownerDataItem))
            {
                if (CustomizationExtend.IsGeneralizationFrom(ownerDataItem.SchemaId, schemaId, false, false))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(ownerDataItem.OwnerId))
                {
                    // A non-profile owner that has its own owner repeats the test one level up.
                    return GetSchemaIsProfile(ownerDataItem);
                }
            }
            return false;
        }
    }
}
