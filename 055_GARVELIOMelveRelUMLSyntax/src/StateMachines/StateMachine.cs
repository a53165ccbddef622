/*
 * A behavior subtype that holds a state machine's regions, connection-point pseudostates, extended
 * machines, the states that use it as a submachine, and its events. Each list pairs an append
 * method with a setter that adopts the caller's list by reference.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class StateMachine : CommonBehavior.Behavior
    {
        public List<Region> region = new List<Region>();
        public List<Pseudostate> connectionPoint = new List<Pseudostate>();
        public List<StateMachine> extendedStateMachine = new List<StateMachine>();
        public List<State> submachineState = new List<State>();
        public List<CommonBehavior.Event> events = new List<CommonBehavior.Event>();

        /// <summary>
        /// addRegion does not call setStateMachine on the region, so the back-reference must be set
        /// separately.
        /// </summary>
        public void addRegion(Region reg)
        {
            region.Add(reg);
        }
        public void setRegion(List<Region> regions)
        {
            region = regions;
        }

        public void addConnectionPoint(Pseudostate pseudostate)
        {
            connectionPoint.Add(pseudostate);
        }
        public void setConnectionPoint(List<Pseudostate> pseudostates)
        {
            connectionPoint = pseudostates;
        }
        public void addExtendedStateMachine(StateMachine machine)
        {
            extendedStateMachine.Add(machine);
        }
        public void setExtendedStateMachine(List<StateMachine> stateMachines)
        {
            extendedStateMachine = stateMachines;
        }
        /// <summary>
        /// Records the state only on this side; state.setSubmachine must be called separately for
        /// both ends to agree.
        /// </summary>
        public void addSubmachineState(State state)
        {
            submachineState.Add(state);
        }
        public void setSubmachineState(List<State> states)
        {
            submachineState = states;
        }
        /// <summary>
        /// Events keep insertion order, and adding the same event twice lists it twice.
        /// </summary>
        public void addEvent(CommonBehavior.Event addData)
        {
            events.Add(addData);
        }
        public void setEvent(List<CommonBehavior.Event> lstData)
        {
            events = lstData;
        }
    }
}
