/*
 * Enumerates four parameter directions; Parameter.direction starts at in_.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public enum ParameterDirectionKind
    { 
        in_,
        inout,
        out_,
        return_
            
    }
}
