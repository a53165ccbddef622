/*
 * Interval constraint that adds a firstEvent flag, false by default.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class DurationConstraint: IntervalConstraint
{
    public bool firstEvent = false;
    /// <summary>
    /// Hides the base Interval field. setRRSpecification writes only this one, and
    /// setRSpecification writes only the base field.
    /// </summary>
    public DurationInterval specification = null;

    public void setFirstEvent(bool isEvent)
    {
        firstEvent = isEvent;
    }

    public void setRRSpecification(DurationInterval duration)
    {
        specification = duration;
    }

}
