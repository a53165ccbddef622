using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// One micro step of the state machine: the event that drives it, the transitions taken, and
    /// the states left and entered on the way.
    /// </summary>
    public class Step
    {
        public Step(TriggerEvent @event)
        {
            Event = @event;
        }

        /// <summary>The event of the step; null for eventless transitions and the initial step.</summary>
        public TriggerEvent Event { get; }

        public List<SimpleTransition> TransitSimpleTransitions { get; } = new List<SimpleTransition>();

        public List<EnterableState> ExitStates { get; } = new List<EnterableState>();

        public List<EnterableState> EntryStates { get; } = new List<EnterableState>();

        /// <summary>Compound states entered through their default initial transition.</summary>
        public List<EnterableState> DefaultEntryStates { get; } = new List<EnterableState>();

        /// <summary>Default transitions of the history states entered, by parent state.</summary>
        public Dictionary<TransitionalState, SimpleTransition> DefaultHistoryTransitions { get; } = new Dictionary<TransitionalState, SimpleTransition>();

        /// <summary>Configurations to remember in the history states of the states left.</summary>
        public Dictionary<History, List<EnterableState>> NewHistoryTransitions { get; } = new Dictionary<History, List<EnterableState>>();

        /// <summary>Empties everything worked out for the step; the transitions stay.</summary>
        public void ClearIntermediateState()
        {
            ExitStates.Clear();
            EntryStates.Clear();
            DefaultEntryStates.Clear();
            DefaultHistoryTransitions.Clear();
            NewHistoryTransitions.Clear();
        }
    }
}
