/*
 * Four orderings with implicit values 0 to 3; unordered is the default.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public enum ObjectNodeOrderingKind
    {
        unordered,
        ordered,
        LIFO,
        FIFO
    }
}
