/*
 * Value specification combining an expression, null by default, with a list of observations that
 * starts empty.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class TimeExpression : ValueSpecification
{
    public ValueSpecification expr = null;

    public List<Observation> observation = new List<Observation>();

    public void setExpr(ValueSpecification specification)
    {
        expr = specification;    
    }

    public void addObservation(Observation obs)
    {
        observation.Add(obs);
    }

    /// <summary>
    /// Stores the caller's list by reference, so addObservation then appends to it.
    /// </summary>
    public void setObservation(List<Observation> observations)
    {
        observation = observations;
    }
    
}
