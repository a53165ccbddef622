/*
 * OpaqueBehavior subclass that adds nothing, giving a separate type only.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class FunctionBehavior : OpaqueBehavior
    {
    }
}
