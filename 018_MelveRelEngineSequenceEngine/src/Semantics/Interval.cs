/*
 * Interval bounded by two value specifications, min and max, both null until set; DurationInterval
 * hides them with string fields of the same names.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Interval : ValueSpecification
    {
        public ValueSpecification max = null;
        public ValueSpecification min = null;

        public void setMax(ValueSpecification specification)
        {
            max = specification;
        }
        public void setMin(ValueSpecification specification)
        {
            min = specification;
        }
    }
}
