/*
 * Marks an interaction fragment with a setting flag that starts false.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class Continuation : InteractionFragment
    {
        public bool setting = false;
    }
}
