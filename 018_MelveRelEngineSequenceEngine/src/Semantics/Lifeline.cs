/*
 * Typed element linked to its interaction, the fragments that cover it, the property it represents
 * and an optional selector.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Lifeline : TypedElement
    {
        public Interaction interaction { get; set; } = null;	//父交互
        public List<InteractionFragment> coveredBy = new List<InteractionFragment>();
        public Property represents { get; set; } = null;
        public ValueSpecification selector { get; set; } = null;

    }
}
