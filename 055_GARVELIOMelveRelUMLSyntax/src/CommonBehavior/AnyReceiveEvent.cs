/*
 * MessageEvent subclass with no members of its own, only a distinct type.
 */
namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class AnyReceiveEvent : MessageEvent
    {
    }
}
