/*
 * Gate is a message end that declares no members of its own.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class Gate : MessageEnd
    { }
}
