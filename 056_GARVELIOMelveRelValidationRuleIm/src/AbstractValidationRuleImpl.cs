/*
 * Base class for validation rules: each subclass must supply Validate for a single DataItem, and
 * CascadeValidate returns null unless a subclass overrides it.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    public abstract class AbstractValidationRuleImpl : IValidationRuleImplementation
    {
        #region Methods

        public abstract bool Validate(DataItem dataItem);
        public virtual List<DataItem> CascadeValidate(DataItem dataItem)
        {
            return null;
        }

        #endregion
    }
}
