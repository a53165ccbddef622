/*
 * Reads the type property of the item's source and target, resolves each value as the id of a
 * classifier item, and fails only when the source classifier's schema does not generalize from the
 * target's.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    public class Objectnodetypescompatibility : AbstractValidationRuleImpl
    {
       public override bool Validate(DataItem dataItem)
        {
            // Empty defaults keep the final test from running when either type is unset.
            String typeString1 = string.Empty;
            String typeString2 = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem sourcedataItem) && ExtendMethodService.TryGetDataProperty(sourcedataItem, "type", out DataProperty typeProp1))
            {
                typeString1 = typeProp1.Value;
            }
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem targetdataItem) && ExtendMethodService.TryGetDataProperty(targetdataItem, "type", out DataProperty typeProp2))
            {
                typeString2 = typeProp2.Value;
            }
            // Every link must resolve for the check to run; an empty type, a missing end or an
            // unknown classifier id makes the item pass.
            if (!string.IsNullOrEmpty(typeString1) && !string.IsNullOrEmpty(typeString2) && SingleApp.Instance().CurrentWork.TryGetDataItem(typeString1, out DataItem classifier1) && SingleApp.Instance().CurrentWork.TryGetDataItem(typeString2, out DataItem classifier2) && !classifier1.SchemaId.IsGeneralizationFrom(classifier2.SchemaId))
            {
                return false;
            }
            return true;
        }
    }
}
