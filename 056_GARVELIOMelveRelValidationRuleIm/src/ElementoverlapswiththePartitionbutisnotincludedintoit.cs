/*
 * Declares a validation rule whose Validate accepts every data item without inspecting it.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    public class ElementoverlapswiththePartitionbutisnotincludedintoit : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
    }
}
