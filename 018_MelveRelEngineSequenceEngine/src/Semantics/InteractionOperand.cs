/*
 * Operand of a combined fragment, with its own ordered fragment list, an optional guard and its
 * owned rules. Being a fragment itself, it also inherits coverage, enclosing links and orderings.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class InteractionOperand : InteractionFragment
    {
        public List<InteractionFragment> fragment = new List<InteractionFragment>();//操作数的片段
        public InteractionConstraint guard = null;//操作数的约束
        public List<Constraint> ownedRule = new List<Constraint>();//拥有的规则

        public void addFragment(InteractionFragment frag)
        {
            fragment.Add(frag);
        }
        /// <summary>
        /// Replaces the list reference, so the caller's list and this operand share all later
        /// changes.
        /// </summary>
        public void setFragment(List<InteractionFragment> fragments)
        {
            fragment = fragments;
        }
        public void setGuard(InteractionConstraint constraint)
        {
            guard = constraint;
        }
        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }
        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }

    }
}
