namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// A node of the state tree a transition can lead to (a state, a history or an initial
    /// pseudo state). It knows its ancestors: AncestorOf(0) is the top-most state above it,
    /// AncestorOf(NumberOfAncestors - 1) its parent.
    /// </summary>
    [Serializable]
    public abstract class TransitionTarget : IObservable
    {
        private static readonly EnterableState[] ZERO_ANCESTORS = new EnterableState[0];

        private EnterableState parent;

        private EnterableState[] ancestors = ZERO_ANCESTORS;

        public string Id { get; set; }

        public int ObservableId { get; set; }

        /// <summary>The state this target belongs to; setting it renews the ancestors of the subtree.</summary>
        public EnterableState Parent
        {
            get { return parent; }
            set
            {
                if (value == this)
                    throw new ArgumentException("Cannot set parent of a TransitionTarget to itself");
                if (parent == value)
                    return;
                parent = value;
                UpdateDescendantsAncestors();
            }
        }

        public int NumberOfAncestors => ancestors.Length;

        /// <summary>The ancestor at level, 0 being the top-most one.</summary>
        public EnterableState AncestorOf(int level)
        {
            return ancestors[level];
        }

        /// <summary>Whether context is one of the ancestors of this target.</summary>
        public bool IsDescendantOf(TransitionTarget context)
        {
            return context is EnterableState es && context.NumberOfAncestors < NumberOfAncestors
                   && ancestors[context.NumberOfAncestors] == es;
        }

        /// <summary>Recomputes the ancestors of this target from its parent.</summary>
        protected internal virtual void UpdateDescendantsAncestors()
        {
            if (parent == null)
            {
                ancestors = ZERO_ANCESTORS;
            }
            else
            {
                int count = parent.NumberOfAncestors;
                ancestors = new EnterableState[count + 1];
                for (int i = 0; i < count; i++)
                    ancestors[i] = parent.AncestorOf(i);
                ancestors[count] = parent;
            }
        }
    }

    /// <summary>
    /// A state that can be entered and exited: it runs its onentry and onexit actions and keeps its
    /// position in document order.
    /// </summary>
    [Serializable]
    public abstract class EnterableState : TransitionTarget, IDocumentOrder
    {
        private readonly List<OnEntry> onEntries = new List<OnEntry>();

        private readonly List<OnExit> onExits = new List<OnExit>();

        /// <summary>Position of the element in the document.</summary>
        public int Order { get; set; }

        public List<OnEntry> OnEntries => onEntries;

        public List<OnExit> OnExits => onExits;

        /// <summary>
        /// Set while the state waits for work it started elsewhere (a called behaviour, a duration);
        /// its exit is held back until Resume.
        /// </summary>
        public bool IsPending { get; private set; }

        public void Pending()
        {
            IsPending = true;
        }

        public void Resume()
        {
            IsPending = false;
        }

        public void Add(OnEntry onEntry)
        {
            onEntry.Parent = this;
            onEntries.Add(onEntry);
        }

        public void Add(OnExit onExit)
        {
            onExit.Parent = this;
            onExits.Add(onExit);
        }

        /// <summary>Whether the state has no child states.</summary>
        public abstract bool IsAtomicState();
    }
}
