/*
 * Combined fragment that also keeps a list of named elements as its messages; setMessage adopts
 * the caller's list rather than copying it.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class ConsiderIgnoreFragment : CombinedFragment
    {
        public List<NamedElement> message = new List<NamedElement>();
        public void addMessage(NamedElement element)
        {
            message.Add(element);
        }
        public void setMessage(List<NamedElement> elements)
        {
            message = elements;
        }
    }
}
