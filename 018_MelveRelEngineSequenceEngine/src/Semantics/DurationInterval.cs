/*
 * Duration bounds kept as raw strings such as 2s or 1.5min, which DurationConstraintActivation
 * parses into milliseconds; these fields hide Interval's min and max.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class DurationInterval : Interval
    {
        public string max = null;
        public string min = null;

        public void setMax(string duration)
        {
            max = duration;
        }
        public void setMin(string duration)
        {
            min = duration;
        }
    }
}
