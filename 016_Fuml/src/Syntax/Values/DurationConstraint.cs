/*
 * Duration constraint that records constrained actions by XMI id and holds its interval.
 * addConstrainedElement also adds this constraint to the action's Constraints, linking the two
 * both ways.
 */
using Fuml.Syntax.Activities;

namespace Fuml.Syntax.Values
{
    public class DurationConstraint : IntervalConstraint
    {
        public DurationInterval specification { get; set; }
        public List<string> constrainedElement = new List<string>();

        public void addConstrainedElement(ActivityNode action)
        {
            constrainedElement.Add(action.getXmiId());
            action.Constraints.Add(this);
        }

        public void setSpecification(DurationInterval obj)
        {
            specification = obj;
        }
    }
}
