/*
 * Abstract Event base from which CallEvent, SignalEvent and AnyReceiveEvent derive.
 */
namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public abstract class MessageEvent : Event
    {
        protected MessageEvent()
        {
        }
    }
}
