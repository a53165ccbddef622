/*
 * Interval constraint subtype that adds no members beyond an empty constructor.
 */
namespace Fuml.Syntax.Values
{
    public class TimeConstraint : IntervalConstraint
    {
        public TimeConstraint()
        {
        }
    }
}
