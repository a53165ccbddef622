/*
 * Event timed by a TimeExpression; isRelative defaults to false and has no setter, so it changes
 * only through the field.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class TimeEvent : Event
    {
        public TimeExpression when = null;
        public bool isRelative = false;

        public void setWhen(TimeExpression when)
        {
            this.when = when;
        }
    }
}
