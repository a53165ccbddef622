using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// No inheritance allowed from a final specialization (i.e. a classifier with isFinalSpecialization set 
    /// to true cannot be the specialization in a generalization relationship).
    /// </summary>
    public class InheritanceFromFinal : AbstractValidationRuleImpl
    {

        /// <summary>
        /// Only a classifier that has isFinalSpecialization parsed as true is checked; a missing or
        /// unparsable flag passes.
        /// </summary>
        public override bool Validate(DataItem dataItem)
        {
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isFinalSpecialization", out DataProperty propertyProp) && bool.TryParse(propertyProp.Value, out bool isFinalSpecialization) && isFinalSpecialization)
            {
                // Items that have this classifier as their target are scanned, so it fails as soon
                // as one of them is a Generalization or one of its subtypes.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out List<DataItem> dataItems))
                {
                    foreach (var data in dataItems)
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Generalization")))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
