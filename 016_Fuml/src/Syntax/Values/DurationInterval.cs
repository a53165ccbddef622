/*
 * Interval whose min and max are kept as unparsed strings, set through setMin and setMax.
 */
namespace Fuml.Syntax.Values
{
    public class DurationInterval : IntervalConstraint
    {
        public string max { get; set; }
        public string min { get; set; }

        public void setMax(string value)
        {
            this.max = value;
        }

        public void setMin(string value)
        {
            this.min = value;
        }
    }
}
