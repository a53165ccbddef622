/*
 * Three transition kinds; internal_ carries an underscore because internal is a C# keyword.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public enum TransitionKind
    {
        external,
        internal_,
        local
    }
}
