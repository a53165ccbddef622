/*
 * Top-level behaviour that owns the lifelines, messages, fragments, gates and rules of one
 * sequence. SequenceExecuteEngine sorts message in place and searches ownedRule for duration
 * constraints.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Interaction : Behavior//交互
    {

        public List<Gate> formalGate = new List<Gate>();
        public List<InteractionFragment> fragment = new List<InteractionFragment>();//互动的片段
        public List<Lifeline> lifeline = new List<Lifeline>();//互动的生命周期
        public List<Message> message = new List<Message>();//互动的消息
        public List<Constraint> ownedRule = new List<Constraint>();//拥有的规则，约束
    }
}
