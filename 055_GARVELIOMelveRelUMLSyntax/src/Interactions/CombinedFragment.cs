/*
 * Holds a combined fragment's operator kind, its gates and its operands, with the gate and operand
 * lists starting empty. Each add method appends to the current list. Each set method swaps in the
 * caller's list itself without copying it, so later adds also change that caller's list.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class CombinedFragment : InteractionFragment
    {
        public List<Gate> cfragmentGate = new List<Gate>();
        public InteractionOperatorKind interactionOperator;
        public List<InteractionOperand> operand = new List<InteractionOperand>();

        public void addCfragmentGate(Gate gate)
        {
            this.cfragmentGate.Add(gate);
        }

        public void setCfragmentGate(List<Gate> gates)
        {
            this.cfragmentGate = gates;
        }

        public void setInteractionOperator(InteractionOperatorKind operatorKind)
        {
            this.interactionOperator = operatorKind;
        }

        public void addOperand(InteractionOperand ope)
        {
            this.operand.Add(ope);
        }

        public void setOperand(List<InteractionOperand> operands)
        {
            this.operand = operands;
        }
        

    }
}
