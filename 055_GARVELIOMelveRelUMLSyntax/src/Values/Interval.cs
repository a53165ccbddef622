/*
 * Value specification bounded by max and min specifications. Both start null, and nothing here
 * checks that min is below max.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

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
