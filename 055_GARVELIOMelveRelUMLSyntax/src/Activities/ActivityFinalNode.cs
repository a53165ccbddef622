/*
 * Final node kind that adds no members to FinalNode.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public class ActivityFinalNode : FinalNode
    {

    }
}
