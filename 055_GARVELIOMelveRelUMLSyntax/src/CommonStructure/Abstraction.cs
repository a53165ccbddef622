/*
 * Dependency that adds an optional OpaqueExpression mapping, null until setMapping stores one.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Abstraction : Dependency
    {
        public OpaqueExpression mapping = null;

        public void setMapping(OpaqueExpression expression)
        {
            mapping = expression;
        }
    }
}
