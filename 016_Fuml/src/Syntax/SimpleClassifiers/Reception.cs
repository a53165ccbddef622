/*
 * Behavioral feature naming the Signal it receives; setSignal only stores the reference.
 */
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;

namespace Fuml.Syntax.SimpleClassifiers
{
    public class Reception : BehavioralFeature
    {
        public Signal signal = null;

        public void setSignal(Signal signal)
        {
            this.signal = signal;
        }
    }
}
