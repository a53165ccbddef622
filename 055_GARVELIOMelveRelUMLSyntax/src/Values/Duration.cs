/*
 * A value specification pairing an expression with an observation. Both start null and are set by
 * separate setters.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class Duration : ValueSpecification
{
    public ValueSpecification expr = null;
    public Observation observation = null;

    public void setExpr(ValueSpecification specification)
    {
        expr = specification;
    }

    public void setObservation(Observation obs)
    {
        observation = obs;
    }

}
