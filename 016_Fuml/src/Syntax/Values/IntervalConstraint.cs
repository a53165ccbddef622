/*
 * Constraint base whose firstEvent flag starts true and is changed by setFirstEventZ.
 */
namespace Fuml.Syntax.Values
{
    public class IntervalConstraint : Constraint
    {
        public bool firstEvent = true;

        public void setFirstEventZ(bool value)
        {
            firstEvent = value;
        }
    }
}
