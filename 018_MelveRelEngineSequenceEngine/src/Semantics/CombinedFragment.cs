/*
 * Holds a combined fragment: the operator kind that says how its operands combine, the ordered
 * operand list and the gates on its border. Each list has an add method that appends to the
 * current list and a set method that swaps in the caller's list outright, so after a set the
 * caller and this fragment share one list and see each other's changes.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class CombinedFragment : InteractionFragment//组合的片段
    {
        public List<Gate> cfragmentGate = new List<Gate>();
        public void addCfragmentGate(Gate gate)//闸口集合
        {
            cfragmentGate.Add(gate);
        }
        public void setCfragmentGate(List<Gate> gates)
        {
            cfragmentGate = gates;
        }

        public InteractionOperatorKind interactionOperator;
        public void setInteractionOperator(InteractionOperatorKind operatorKind)
        {
            interactionOperator = operatorKind;
        }

        public List<InteractionOperand> operand = new List<InteractionOperand>();
        public void addOperand(InteractionOperand ope)
        {
            operand.Add(ope);
        }
        public void setOperand(List<InteractionOperand> operands)
        {
            operand = operands;
        }
    }
}
