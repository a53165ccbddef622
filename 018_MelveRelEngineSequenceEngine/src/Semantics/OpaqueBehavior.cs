/*
 * Behavior carrying a Body text and its Language, both null initially.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class OpaqueBehavior:Behavior
{
    public string Body { get; set; }
    public string Language { get; set; }
}
