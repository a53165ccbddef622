using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// ActivityParameterNodes in ActivityDiagram must correspond to a parameter of its owning Activity.
    /// </summary>
    public class ActivityParameterNodesinActivityDiagram : AbstractValidationRuleImpl
    {
        /// <summary>
        /// Always passes; no parameter correspondence is checked.
        /// </summary>
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
    }
}
