/*
 * Models a vertex that ties a state to lists of entry and exit pseudostates and keeps a reference
 * to that state. Each member is a public field with plain add or set methods that do no checks.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class ConnectionPointReference : Vertex
    {
        public List<Pseudostate> entry = new List<Pseudostate>();
        public List<Pseudostate> exit = new List<Pseudostate>();
        public State state = null;

        public void addEntry(Pseudostate pseudostate)
        {
            entry.Add(pseudostate);
        }
        /// <summary>
        /// setEntry keeps the caller's list itself, so a later addEntry also changes that list.
        /// Passing null makes the next addEntry throw NullReferenceException.
        /// </summary>
        public void setEntry(List<Pseudostate> pseudostates)
        {
            entry = pseudostates;
        }

        public void addExit(Pseudostate pseudostate)
        {
            exit.Add(pseudostate);
        }
        public void setExit(List<Pseudostate> pseudostates)
        {
            exit = pseudostates;
        }
        public void setState(State state)
        {
            this.state = state;
        }
    }
}
