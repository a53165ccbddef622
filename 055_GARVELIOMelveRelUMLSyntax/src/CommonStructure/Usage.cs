/*
 * Dependency subclass with no members of its own.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Usage : Dependency
    {
    }
}
