using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Ensures that the parameters of the action associated with a CallMessage are synchronous.
    /// </summary>
    public class ParametersSynchronizationofCallMessage : AbstractValidationRuleImpl
    {
        /// <summary>
        /// Always passes; no parameter synchronisation is checked.
        /// </summary>
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
    }
}
