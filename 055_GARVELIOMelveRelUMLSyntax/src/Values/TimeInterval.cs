/*
 * Interval bounded by TimeExpressions. These max and min fields hide Interval's, so setRMax and
 * setMax fill separate fields.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class TimeInterval : Interval
{
    public TimeExpression max = null;
    public TimeExpression min = null;

    public void setRMax(TimeExpression expression)
    {
        max = expression;
    }

    public void setRMin(TimeExpression expression)
    {
        min = expression;
    }
}
