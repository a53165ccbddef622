using System;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     TransitionalState是可能包含转换和历史状态的状态。
    /// </summary>
    [Serializable]
    public abstract class TransitionalState : EnterableState
    {
        public List<Transition> Transitions { get; set; }

        public DataModel DataModel { get; set; }

        /// <summary>
        ///     The history.
        /// </summary>
        private List<History> History { get; set; }

        /// <summary>
        ///     The invokes.
        /// </summary>
        private List<Invoke> Invokes { get; set; }

        /// <summary>
        ///     The children.
        /// </summary>
        private List<EnterableState> Children { get; set; }

        public TransitionalState()
        {
            Transitions = new List<Transition>();
            History = new List<History>();
            Invokes = new List<Invoke>();
            Children = new List<EnterableState>();
        }

        /// <summary>
        ///     Updates the descendants ancestors.
        /// </summary>
        protected internal override void UpdateDescendantsAncestors()
        {
            // The base update runs first, so this state's ancestors are refreshed before its
            // history and child states refresh theirs.
            base.UpdateDescendantsAncestors();
            foreach (History h in History)
            {
                h.UpdateDescendantsAncestors();
            }
            foreach (EnterableState es in Children)
            {
                es.UpdateDescendantsAncestors();
            }
        }

        /// <summary>
        ///     Gets the applicable transitions.
        /// </summary>
        /// <param name = "event">The event.</param>
        /// <returns>The transitions.</returns>
        public List<Transition> GetTransitions(string @event)
        {
            List<Transition> transitions = new List<Transition>();
            foreach (Transition t in Transitions)
            {
                // Matches the whole Event string exactly, with no prefix or wildcard matching.
                // Null and empty are treated as the same.
                if ((string.IsNullOrEmpty(@event) && string.IsNullOrEmpty(t.Event))
                    || (!string.IsNullOrEmpty(@event) && @event.Equals(t.Event)))
                {
                    transitions.Add(t);
                }
            }
            return transitions;
        }

        /// <summary>
        ///     Adds the transition.
        /// </summary>
        /// <param name = "transition">The transition.</param>
        public void AddTransition(Transition transition)
        {
            Transitions.Add(transition);
            // Setting Parent here is what SimpleTransition's domain and internal-type checks rely
            // on.
            transition.Parent = this;
        }

        /// <summary>
        ///     <p>
        ///         Gets the list of transitions where transitions
        ///         that have a cond value of "else" appear last. This is
        ///         not detailed in the scxml spec any where but is validated
        ///         by the scxml test number 557. Since transition order amount
        ///         the same document is otherwise fully deterministic
        ///         when this was not placed else transition checking may not work.
        ///     </p>
        /// </summary>
        /// <returns>
        ///     List of transitions where the end of the list will be the first
        ///     transition that was declared in the document order and that has
        ///     a cond value of "else".
        /// </returns>
        public List<Transition> GetTransitions()
        {
            // Sorts the live list in place on every call. Transitions with an "else" condition go
            // last, and the rest follow document Order. Anyone holding Transitions sees the new
            // order.
            Transitions.Sort((Transition t1, Transition t2) =>
            {
                if (t1.Cond == "else" && t2.Cond != "else")
                {
                    return 1;
                }
                else if (t1.Cond != "else" && t2.Cond == "else")
                {
                    return -1;
                }
                // Two "else" transitions are also ordered by Order between themselves.
                return t1.Order.CompareTo(t2.Order);
            });
            return Transitions;
        }

        /// <summary>
        ///     Adds the history state.
        /// </summary>
        /// <param name = "h">The history state.</param>
        public void AddHistory(History h)
        {
            History.Add(h);
            h.Parent = this;
        }

        /// <summary>
        ///     Checks if has history state.
        /// </summary>
        /// <returns>true if an history state exists.</returns>
        public bool HasHistory()
        {
            return History.Count > 0;
        }

        /// <summary>
        ///     Gets the history states.
        /// </summary>
        /// <returns>The history states.</returns>
        public List<History> GetHistory()
        {
            return History;
        }

        /// <summary>
        ///     Adds an invoke.
        /// </summary>
        /// <param name = "invoke">The invoke.</param>
        public void AddInvoke(Invoke invoke)
        {
            // The index passed is Invokes.Count before adding, which is the invoke's position in
            // the list.
            invoke.SetParentEnterableState(this, Invokes.Count);
            Invokes.Add(invoke);
        }

        /// <summary>
        ///     Gets the in fix list of invokes.
        /// </summary>
        /// <returns>The list of invokes.</returns>
        public List<Invoke> GetInvokes()
        {
            return Invokes;
        }

        /// <summary>
        ///     Adds an child enterable state.
        /// </summary>
        /// <param name = "es">The Enterable State.</param>
        public void AddChild(EnterableState es)
        {
            Children.Add(es);
            es.Parent = this;
        }

        /// <summary>
        ///     Gets the list of enterable states.
        /// </summary>
        /// <returns>The list of EnterableStates.</returns>
        public List<EnterableState> GetChildren()
        {
            // Returns the live list, which IsAtomicState reads to decide whether the state is
            // atomic.
            return Children;
        }

        /// <summary>
        ///     Gets the ancestor of this state specified by level.
        /// </summary>
        /// <param name = "level">
        ///     The index. 0 will return itself, 1 will return its parent.
        ///     2 will return its grandparent, etc.
        /// </param>
        /// <returns>The ancestor in the scxml tree.</returns>
        new public TransitionalState AncestorOf(int level)
        {
            // The cast throws InvalidCastException if the ancestor at that level is not a
            // TransitionalState. Because of new, calls through an EnterableState reference use the
            // base version.
            return (TransitionalState)base.AncestorOf(level);
        }
    }
}
