/*
 * A validation rule: Validate checks one data item, and CascadeValidate returns a list of data
 * items for that item.
 */
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    public interface IValidationRuleImplementation
    {
        bool Validate(DataItem dataItem);
        List<DataItem> CascadeValidate(DataItem dataItem);
    }
}
