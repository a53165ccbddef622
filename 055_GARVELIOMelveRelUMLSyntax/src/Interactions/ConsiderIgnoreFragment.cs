/*
 * Adds to a combined fragment a list of named elements called message. addMessage extends that
 * list, and setMessage replaces it with the caller's own list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class ConsiderIgnoreFragment : CombinedFragment
    {
        public List<NamedElement> message = new List<NamedElement>();

        public void addMessage(NamedElement element)
        {
            this.message.Add(element);
        }

        public void setMessage(List<NamedElement> elements)
        {
            this.message = elements;
        }
    }
}
