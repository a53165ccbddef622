/*
 * Six message sorts valued 0 to 5; synchCall is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public enum MessageSort
    {
        synchCall,
        asynchCall,
        asynchSignal,
        createMessage,
        deleteMessage,
        reply
    }
}
