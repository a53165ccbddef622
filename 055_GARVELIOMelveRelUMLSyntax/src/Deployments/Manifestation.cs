/*
 * Abstraction that also names the packageable element it uses, null until setUtilizedElement
 * stores it.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class Manifestation : Abstraction
    {
        public PackageableElement utilizedElement = null;

        public void setUtilizedElement(PackageableElement element)
        {
            utilizedElement = element;
        }
    }
}
