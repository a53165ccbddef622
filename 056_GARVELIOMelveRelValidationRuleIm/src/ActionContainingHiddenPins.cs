using MelveRel.AppFrame.Interface;
using System;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Action actions must not have hidden pins.
    /// </summary>
    class ActionContainingHiddenPins : AbstractValidationRuleImpl
    {
        /// <summary>
        /// Always passes; no pin check is made.
        /// </summary>
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
    }
}
