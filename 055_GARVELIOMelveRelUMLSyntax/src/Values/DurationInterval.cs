/*
 * Interval whose max and min are Durations. These hide Interval's fields, so setRMax and setMax
 * write different storage.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class DurationInterval : Interval
{
    public Duration max = null;
    public Duration min = null;

    public void setRMax(Duration duration)
    {
        max = duration;
    }

    public void setRMin(Duration duration)
    {
        min = duration;
    }

}
