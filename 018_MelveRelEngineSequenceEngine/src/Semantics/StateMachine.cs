/*
 * Behavior subclass adding no members of its own beyond Behavior.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class StateMachine:Behavior
{
    
}
