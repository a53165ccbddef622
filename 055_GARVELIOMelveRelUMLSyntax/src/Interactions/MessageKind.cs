/*
 * Four message kinds; complete, value 0, is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public enum MessageKind
    {
        complete,
        lost,
        found,
        unknown
    }
}
