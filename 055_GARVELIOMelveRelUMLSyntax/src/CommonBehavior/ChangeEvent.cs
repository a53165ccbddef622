/*
 * Event holding a ValueSpecification as its change expression, null until setChangeExpression
 * assigns one.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class ChangeEvent : CommonBehavior.Event
    {
        public ValueSpecification changeExpression = null;

        public void setChangeExpression(ValueSpecification valueSpecification)
        {
            changeExpression = valueSpecification;
        }
    }
}
