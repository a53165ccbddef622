/*
 * Abstract packageable element serving as the base type for the event classes.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public abstract class Event : CommonStructure.PackageableElement
    {
        protected Event()
        {
        }
    }
}
