/*
 * Tracks which states of a running machine are entered, keeping every entered state in
 * ActiveStates and only atomic ones in States, both changed under one lock. Entering adds without
 * duplicates, exiting removes from both lists, and TryGetLastState reports a state only when
 * exactly one atomic state is held.
 */
using System.Collections.Concurrent;
using MelveRel.Engine.Scxml2.Model;
using MelveRel.Engine.Scxml2.Semantics;
using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.SchedulingEngine;

namespace MelveRel.Engine.Scxml2
{
	/// <summary>Class for storing the current state configuration.</summary>
    [Serializable]
	public class StateConfiguration
    {
        public List<EnterableState> ActiveStates { get; private set; }
        public List<EnterableState> States { get; private set; }

        private readonly object syncObj = new object();
        public StateConfiguration()
        {
            ActiveStates =  new List<EnterableState>();
            States = new List<EnterableState>();
        }

    /// <param name="state">to be added</param>
    public void EnterActiveState(EnterableState state) {
        // A null state is ignored rather than stored.
        if(state == null) {
            return;
        }
        lock (syncObj)
        { 
            if(!ActiveStates.Contains(state))
            {
                ActiveStates.Add(state);
            }
            // Non-atomic ancestors go only into ActiveStates, so States lists just the leaf
            // states.
            if(state.IsAtomicState())
            {
                if (!States.Contains(state))
                {
                    States.Add(state);
                }
            }
        }
      
    }

    /// <param name="state">to be removed</param>
    public void ExitActiveState(EnterableState state) {
      lock(this.syncObj) {
            if (ActiveStates.Contains(state))
            {
                ActiveStates.Remove(state);
            }
            States.Remove(state);
      }     
    }

    /// <param name="state">the only atomic state, if exactly one is set</param>
    public bool TryGetLastState(out EnterableState state)
    {
      state = null;
      lock(this.syncObj) {
        // With zero or several atomic states held, the out value stays null and false is returned.
        if (States.Count == 1) {
                state = States[0];
                return true;
            }
        return false;
      }
    }

    public void Clear() {
      lock(this.syncObj) {
            ActiveStates.Clear();
            States.Clear();
      }
    }        
    }
}
