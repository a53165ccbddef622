/*
 * A State subtype that adds no members of its own.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class FinalState : State
    {
    }
}
