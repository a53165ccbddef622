/*
 * Constraint carrying one Interval specification, null until setRSpecification is called.
 * DurationConstraint and TimeConstraint hide this field with their own.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class IntervalConstraint : CommonStructure.Constraint
{
    public Interval specification = null;

    public void setRSpecification(Interval interval)
    {
        specification = interval;
    }

}
