/*
 * Abstraction subclass with only an empty public constructor and no members of its own.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Realization : Abstraction
    {
        public Realization()
        {
        }
    }
}
