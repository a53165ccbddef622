/*
 * Contract for a keyed unit of work run by Execute.
 */
namespace MelveRel.Engine.SequenceEngine;

public interface IActivation
{
    public string InstanceKey { get; set; }
     public string ContextKey { get; set; }
    
     public string Key { get; set; }
    
     void Execute();
}
