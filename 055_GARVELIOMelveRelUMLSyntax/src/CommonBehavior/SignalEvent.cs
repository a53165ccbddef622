/*
 * Message event referring to one Signal, null until setSignal or a direct field write assigns it.
 */
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class SignalEvent : MessageEvent
    {
        public Signal signal = null;

        public void setSignal(Signal signal)
        {
            this.signal = signal;
        }
    }
}
