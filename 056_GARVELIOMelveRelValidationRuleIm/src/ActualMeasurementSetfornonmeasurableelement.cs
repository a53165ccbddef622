/*
 * Validation rule that accepts every data item: Validate returns true without inspecting it.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class ActualMeasurementSetfornonmeasurableelement : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        return true;
    }
}
