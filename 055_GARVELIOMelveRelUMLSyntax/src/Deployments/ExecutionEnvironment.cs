/*
 * Node subclass with nothing of its own, only a distinct type.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class ExecutionEnvironment : Node
    {
    }
}
