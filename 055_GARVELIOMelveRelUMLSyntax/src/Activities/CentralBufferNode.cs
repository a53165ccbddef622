/*
 * Object node kind that adds no members; all its state comes from ObjectNode.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public class CentralBufferNode : ObjectNode
    {

    }
}
