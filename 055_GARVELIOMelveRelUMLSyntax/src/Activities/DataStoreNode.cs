/*
 * Specializes CentralBufferNode without adding members, so it carries only that base's state.
 */
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public class DataStoreNode : CentralBufferNode
    {

    }
}
