/*
 * Completes a model in three passes that share one id-to-target map from GetTargets. First,
 * InitDocumentOrder numbers states and their transitions depth first, starting at 1. Next,
 * UpdateState and UpdateParallel recurse through the tree, resolving every transition and checking
 * initial, history and invoke definitions. Finally, InitObservables numbers the observable
 * elements from 2, because id 1 belongs to the document's initial transition. Any invalid
 * definition stops the update with a ModelException, and an update interrupted this way leaves the
 * model partly resolved.
 */
using MelveRel.Engine.Scxml2.Model;
using Parallel = MelveRel.Engine.Scxml2.Model.Parallel;

namespace MelveRel.Engine.Scxml2.IO
{
    /// <summary>
    /// Completes a document after reading: numbers the states and transitions in document order,
    /// gives every observable element its id, resolves the target ids of every transition to
    /// targets, and checks initial, history and invoke definitions.
    /// </summary>
    public static class ModelUpdater
    {
        /// <summary>
        /// The order of steps matters. Observable ids are assigned last, after UpdateState may have
        /// created default initials through SetFirst, so those initials are numbered too. The
        /// document's InitialTransition must also be stored before it gets id 1.
        /// </summary>
        public static void UpdateSCXML(SCXML scxml)
        {
            InitDocumentOrder(scxml.GetChildren(), 1);
            var targets = scxml.GetTargets();
            var initialTransition = new SimpleTransition();
            // Unknown ids already throw inside UpdateTransition. Targets therefore stays empty
            // only when the initial attribute holds nothing but white space. A document with
            // neither an initial attribute nor children keeps an initial transition without
            // targets.
            if (!string.IsNullOrEmpty(scxml.Initial))
            {
                initialTransition.Next = scxml.Initial;
                UpdateTransition(initialTransition, targets);
                if (initialTransition.Targets.Count == 0)
                    throw new ModelException("No SCXML child state with ID \"" + scxml.Initial + "\" found; illegal initial state for SCXML document");
            }
            else if (scxml.GetFirstChild() != null)
            {
                // Without an initial attribute the first child state in document order is entered.
                initialTransition.Targets.Add(scxml.GetFirstChild());
            }
            scxml.InitialTransition = initialTransition;
            // Only top-level children are visited here. UpdateState and UpdateParallel descend
            // into their own children.
            foreach (var es in scxml.GetChildren())
            {
                if (es is State state)
                    UpdateState(state, targets);
                else if (es is Parallel parallel)
                    UpdateParallel(parallel, targets);
            }
            scxml.InitialTransition.ObservableId = 1;
            InitObservables(scxml.GetChildren(), 2);
        }

        /// <summary>
        /// Numbers depth first: a state, then its own transitions, then its children, and returns
        /// the next free number for the following sibling. For example, state a with transition t
        /// and child b gives a=1, t=2, b=3. Non-transitional states take a single number.
        /// </summary>
        private static int InitDocumentOrder(List<EnterableState> states, int nextOrder)
        {
            foreach (var state in states)
            {
                state.Order = nextOrder++;
                if (state is TransitionalState ts)
                {
                    foreach (var t in ts.Transitions)
                        t.Order = nextOrder++;
                    nextOrder = InitDocumentOrder(ts.GetChildren(), nextOrder);
                }
            }
            return nextOrder;
        }

        /// <summary>
        /// Walks the tree like InitDocumentOrder, but also numbers initial and history transitions.
        /// For example, a top-level state s with an initial transition and one other transition
        /// gives s=2, initial=3, transition=4, and its children start at 5.
        /// </summary>
        private static int InitObservables(List<EnterableState> states, int nextObservableId)
        {
            foreach (var es in states)
            {
                es.ObservableId = nextObservableId++;
                if (es is TransitionalState ts)
                {
                    if (ts is State s && s.GetInitial()?.Transition != null)
                        s.GetInitial().Transition.ObservableId = nextObservableId++;
                    foreach (var t in ts.Transitions)
                        t.ObservableId = nextObservableId++;
                    foreach (var h in ts.GetHistory())
                    {
                        h.ObservableId = nextObservableId++;
                        if (h.Transition != null)
                            h.Transition.ObservableId = nextObservableId++;
                    }
                    nextObservableId = InitObservables(ts.GetChildren(), nextObservableId);
                }
            }
            return nextObservableId;
        }

        /// <summary>
        /// Checks one state and then recurses into it. A composite state must have an initial that
        /// resolves only to its own descendants, and an atomic state may not declare one. History
        /// is checked and resolved against this state as parent.
        /// </summary>
        private static void UpdateState(State state, Dictionary<string, TransitionTarget> targets)
        {
            var children = state.GetChildren();
            if (state.IsComposite)
            {
                var initial = state.GetInitial();
                if (initial == null)
                {
                    // Without an initial element, SetFirst is given the id of the first child in
                    // document order. GetInitial is then read again to pick up the default it
                    // created.
                    state.SetFirst(children[0].Id);
                    initial = state.GetInitial();
                }
                var initialTransition = initial.Transition;
                // An initial transition without a parent is attached to this state before its
                // targets are resolved.
                if (initialTransition.Parent == null)
                    initialTransition.Parent = state;
                UpdateTransition(initialTransition, targets);
                if (initialTransition.Targets.Count == 0)
                    throw new ModelException("Initial state null or not a descendant of " + LogUtilsPath(state));
                // Every initial target must lie inside this state. An initial that names a sibling
                // or an ancestor is rejected.
                foreach (var initialState in initialTransition.Targets)
                {
                    if (!initialState.IsDescendantOf(state))
                        throw new ModelException("Initial state null or not a descendant of " + LogUtilsPath(state));
                }
            }
            else if (state.GetInitial() != null)
            {
                throw new ModelException("Initial state definition is not supported for the atomic state " + LogUtilsPath(state));
            }
            var histories = state.GetHistory();
            if (histories.Count > 0 && state.IsSimple)
                throw new ModelException("Simple state " + LogUtilsPath(state) + " contains history");
            foreach (var h in histories)
                UpdateHistory(h, targets, state);
            foreach (var t in state.Transitions)
                UpdateTransition(t, targets);
            // An invoke needs exactly one of src or srcexpr, or else inline content. Having both
            // src and srcexpr throws. Content next to one of them passes this check.
            foreach (var invoke in state.GetInvokes())
            {
                if (invoke.Src == null && invoke.SrcExpr == null)
                {
                    if (invoke.Content == null)
                        throw new ModelException("<invoke> for state " + LogUtilsPath(state) + " has no src, srcexpr or content");
                }
                else if (invoke.Src != null && invoke.SrcExpr != null)
                {
                    throw new ModelException("<invoke> for state " + LogUtilsPath(state) + " has both src and srcexpr");
                }
            }
            // Children are checked depth first, after this state's own history, transitions and
            // invokes.
            foreach (var es in children)
            {
                if (es is State child)
                    UpdateState(child, targets);
                else if (es is Parallel parallel)
                    UpdateParallel(parallel, targets);
            }
        }

        /// <summary>
        /// A parallel has no initial to check. Its children are checked first, then its
        /// transitions, then its history.
        /// </summary>
        private static void UpdateParallel(Parallel parallel, Dictionary<string, TransitionTarget> targets)
        {
            foreach (var es in parallel.GetChildren())
            {
                if (es is State child)
                    UpdateState(child, targets);
                else if (es is Parallel p)
                    UpdateParallel(p, targets);
            }
            foreach (var t in parallel.Transitions)
                UpdateTransition(t, targets);
            foreach (var h in parallel.GetHistory())
                UpdateHistory(h, targets, parallel);
        }

        private static void UpdateHistory(History history, Dictionary<string, TransitionTarget> targets, TransitionalState parent)
        {
            var transition = history.Transition;
            // History needs a default transition whose Next is set. Only after resolution can the
            // code tell whether Next named any real target.
            if (transition == null || transition.Next == null)
                throw new ModelException("No default target specified for history with ID \"" + history.Id + "\" belonging to " + LogUtilsPath(parent));
            if (transition.Parent == null)
                transition.Parent = parent;
            UpdateTransition(transition, targets);
            if (transition.Targets.Count == 0)
                throw new ModelException("History state for shallow or deep history has no target in " + LogUtilsPath(parent));
            foreach (var historyState in transition.Targets)
            {
                // A shallow history may target only direct children of its parent. A deep history
                // may target any descendant of the parent.
                if (!history.IsDeep)
                {
                    // A target that is not an EnterableState fails the shallow check as well.
                    if (!(historyState is EnterableState es) || !parent.GetChildren().Contains(es))
                        throw new ModelException("History state for shallow history is not child for " + LogUtilsPath(parent));
                }
                else if (!historyState.IsDescendantOf(parent))
                {
                    throw new ModelException("History state for deep history is not descendant for " + LogUtilsPath(parent));
                }
            }
        }

        /// <summary>
        /// Resolves the space separated ids of Next to targets, once. A transition without Next
        /// stays where it is.
        /// </summary>
        private static void UpdateTransition(SimpleTransition transition, Dictionary<string, TransitionTarget> targets)
        {
            var next = transition.Next;
            // A transition whose Targets are already filled counts as resolved, so reaching it a
            // second time does nothing.
            if (next == null || transition.Targets.Count > 0)
                return;
            // Splitting with null separators splits on any white space and drops empty parts, so
            // "a  b" yields a and b. An id that is repeated is added once.
            foreach (var id in next.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!targets.TryGetValue(id, out var tt) || tt == null)
                    throw new ModelException("Transition target with ID \"" + id + "\" not found");
                if (!transition.Targets.Contains(tt))
                    transition.Targets.Add(tt);
            }
            // A single target needs no region check. Only two or more targets must lie in separate
            // regions of a parallel.
            if (transition.Targets.Count > 1 && !VerifyTransitionTargets(transition.Targets))
                throw new ModelException("Illegal state machine configuration for the transition targets \"" + next + "\"");
        }

        /// <summary>
        /// Several targets are legal when no target is an ancestor of another and, for every pair,
        /// the nearest common ancestor is a parallel (the targets lie in different regions).
        /// </summary>
        private static bool VerifyTransitionTargets(List<TransitionTarget> tts)
        {
            for (int i = 0; i < tts.Count; i++)
            {
                for (int j = i + 1; j < tts.Count; j++)
                {
                    var a = tts[i];
                    var b = tts[j];
                    if (a.IsDescendantOf(b) || b.IsDescendantOf(a))
                        return false;
                    // Ancestors are compared from index 0, the order GetTTPath prints as outermost
                    // first. Level ends as the count of leading ancestors that a and b share.
                    int level = 0;
                    while (level < a.NumberOfAncestors && level < b.NumberOfAncestors && a.AncestorOf(level) == b.AncestorOf(level))
                        level++;
                    // Level 0 means no shared ancestor. Otherwise AncestorOf(level - 1) is the
                    // nearest common ancestor. For example, /p/r1/a and /p/r2/b share only p, so
                    // level is 1 and the pair is legal only if p is a Parallel.
                    if (level == 0 || !(a.AncestorOf(level - 1) is Parallel))
                        return false;
                }
            }
            return true;
        }

        private static string LogUtilsPath(TransitionTarget tt)
        {
            return Env.LogUtils.GetTTPath(tt);
        }
    }
}
