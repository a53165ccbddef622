using MelveRel.Engine.Scxml2.Model;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2
{
	///<summary>
	/// Interface for providing current state configuration.
	/// </summary>
    [Serializable]
	public class Status
    {
        public Status(StateConfiguration configuration)
        {
            this.Configuration = configuration;
        }

    /// <summary>
    /// Returns the configuration of atomic states.
    /// </summary>
    /// <returns>The current state configuration.</returns>
    private StateConfiguration Configuration { get; set; }
    /// <summary>
    /// Tests, if current state configuration has a final state.
    /// </summary>
    /// <returns>Currently a final state is set for the executed state machine.</returns>
    public bool IsFinal { get { return GetFinalState() != null; } }
    /// <summary>
    /// Returns the current final state, that was reached.
    /// </summary>
    /// <returns>The reached final state, otherwise NULL.</returns>
    public Final GetFinalState()
    {
            EnterableState currentState;
            if (Configuration.TryGetLastState(out currentState))                          
                if (currentState != null && currentState is Final && currentState.Parent == null)
                    return (Final)currentState;
            return null;
    }
    /// <summary>
    /// The live list is returned, not a copy, and reading it is not under the configuration lock.
    /// </summary>
    public List<EnterableState> GetStates()
    {
        return Configuration.States;
    }
    public List<EnterableState> GetActiveStates()
    {
        return Configuration.ActiveStates;
    }
    /// <summary>
    /// Tests, if the state with the given id is active.
    /// </summary>
    /// <returns>True, if the state is active.</returns>
    public bool IsInState(string stateId)
    {
		foreach (var state in this.Configuration.ActiveStates)
		{
			// A null stateId throws here rather than returning false.
			if(stateId.Equals(state.Id))
			{
				return true;
			}
		}
        return false;
    }
}
}
