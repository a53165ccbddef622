/*
 * Interval constraint with a firstEvent flag that defaults to true.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class TimeConstraint : IntervalConstraint
{
    public bool firstEvent = true;
    /// <summary>
    /// Hides the base Interval field; only setRRSpecification writes it.
    /// </summary>
    public TimeInterval specification = null;
    
    public void setFirstEvent(bool isFirst)
    {
        firstEvent = isFirst;
    }

    public void setRRSpecification(TimeInterval constraint)
    {
        specification = constraint;
    }

}
