/*
 * Checks the parameters of items that carry the TestCase stereotype; items without it pass. A
 * TestCase item lacking an ownedParameter value fails, and each resolvable parameter that has a
 * type property must have a type equal to one fixed id.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class TestcaseVerdict : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        var result = true;
        var id = new[] { "TestCase".ToStereotypeId() };
        if (DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem,id))
        {
            if (ExtendMethodService.TryGetPropertyDataByDataSpecification(dataItem,"ownedParameter",out var ownedParameter))
            {
                // If ownedParameter does not parse as GUIDs, no parameter is checked and the item
                // passes.
                if (GeneralExtensionClass.IsGuids(ownedParameter,out var parameterIds))
                {
                    foreach (var parameterId in parameterIds)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parameterId, out var parameterDataItem)&&
                            ExtendMethodService.TryGetDataProperty(parameterDataItem,"type",out var typeDp))
                        { 
                            result = typeDp.Value == "65107d95-ed63-8cb0-b0ac-6b28bbfd8efb";
                            // The first mismatched type stops the loop and returns false;
                            // parameters that do not resolve or have no type are skipped.
                            if(!result)break;
                        }
                    }
                }
               
            }
            else
            {
                return false;
            }
        }

        return result;
    }
}
