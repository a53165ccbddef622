/*
 * Collects everything an interaction owns: lifelines, messages, fragments, formal gates, actions,
 * observations and events. It also holds the lifelines it covers, its general orderings and the
 * interaction or operand that encloses it. Every list starts empty, so readers meet a null list
 * only if a set method is given null. Add methods append to the current list. Set methods keep the
 * caller's list itself, so edits made through either reference show up in the other.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class Interaction : Behavior
    {
        public List<Action_> action          = new List<Action_>();
        public List<Gate> formalGate         = new List<Gate>();
        public List<InteractionFragment> fragment = new List<InteractionFragment>();
        public List<Lifeline> lifeline       = new List<Lifeline>();
        public List<Message> message         = new List<Message>();
        public List<Observation> observation = new List<Observation>();

        /// <summary>
        /// Events, covered lifelines, enclosing links and general orderings sit apart from the
        /// owned lists above. Nothing here checks that a covered lifeline also appears in lifeline.
        /// </summary>
        public List<Event>                events = new List<Event>();
        public List<Lifeline> covered = new List<Lifeline>();        
        /// <summary>
        /// The enclosing interaction and the enclosing operand are separate nullable links; setting
        /// one does not clear the other.
        /// </summary>
        public Interaction? enclosingInteraction;
        public InteractionOperand? enclosingOperand;
        public List<GeneralOrdering> generalOrdering = new List<GeneralOrdering>();
        public void addEvent(Event addData) {
            this.events.Add(addData);
        }
        public void setEvent(List<Event> lstData) {
            this.events = lstData;
        }
        public void addObservation(Observation obs) {
            this.observation.Add(obs);
        }
        public void setObservation(List<Observation> observations) {
            this.observation = observations;
        }
        /// <summary>
        /// Adding the same lifeline twice leaves two entries, since List&lt;T&gt;.Add does no
        /// duplicate check; the same holds for every add method here.
        /// </summary>
        public void addCovered(Lifeline lifeline) { 
            this.covered.Add(lifeline);
        }
        public void setCovered(List<Lifeline> lifelines)
        {
            this.covered = lifelines;
        }
        public void setEnclosingInteraction(Interaction interaction) { 
            this.enclosingInteraction = interaction; 
        }
        public void setEnclosingOperand(InteractionOperand operand) { 
            this.enclosingOperand = operand; 
        }
        public void addGeneralOrdering(GeneralOrdering ordering)
        {
            this.generalOrdering.Add(ordering);
        }

        public void setGeneralOrdering(List<GeneralOrdering> orderings)
        {
            this.generalOrdering = orderings;
        }

        public void addAction(Action_ act) {            
            this.action.Add(act);
        }

        public void setAction(List<Action_> actions)
        {
            this.action = actions;
        }

        public void addFormalGate(Gate gate)
        {
            this.formalGate.Add(gate);
        }
        
        public void setFormalGate(List<Gate> gates)
        {
            this.formalGate = gates;
        }

        public void addFragment(InteractionFragment fragmentTemp)
        {
            this.fragment.Add(fragmentTemp);
        }

        public void setFragment(List<InteractionFragment> fragmentTemps)
        {
            this.fragment = fragmentTemps;
        }

        public void addLifeline(Lifeline line)
        {
            this.lifeline.Add(line);
        }
        public void setLifeline(List<Lifeline> lifelines)
        { 
            this.lifeline = lifelines;
        }

        public void addMessage(Message msg)
        {
            this.message.Add(msg);
        }
        public void setMessage(List<Message> messages)
        {
            this.message = messages;
        }
    }
}
