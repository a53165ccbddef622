namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// An element holding executable content (onentry, onexit, transition, finalize): a list of
    /// actions run in document order.
    /// </summary>
    [Serializable]
    public abstract class Executable : IScActionsContainer
    {
        private readonly List<ScAction> scActions = new List<ScAction>();

        /// <summary>The state the content belongs to.</summary>
        public EnterableState Parent { get; set; }

        public ScAction[] ScActions => scActions.ToArray();

        public void Add(ScAction action)
        {
            if (action != null)
                scActions.Add(action);
        }
    }

    /// <summary>The &lt;onentry&gt; content of a state.</summary>
    [Serializable]
    public class OnEntry : Executable
    {
        /// <summary>Whether entering raises the event "entry.state.&lt;state id&gt;".</summary>
        public bool RaiseEvent { get; set; }

        public bool IsRaiseEvent => RaiseEvent;
    }

    /// <summary>The &lt;onexit&gt; content of a state.</summary>
    [Serializable]
    public class OnExit : Executable
    {
        /// <summary>Whether leaving raises the event "exit.state.&lt;state id&gt;".</summary>
        public bool RaiseEvent { get; set; }

        public bool IsRaiseEvent => RaiseEvent;
    }

    /// <summary>The &lt;finalize&gt; content of an invoke, run on events returned by it.</summary>
    [Serializable]
    public class Finalize : Executable
    {
    }

    /// <summary>
    /// One executable content element (assign, send, if, log ...).
    /// </summary>
    [Serializable]
    public abstract class ScAction
    {
        /// <summary>The executable (or, inside an if or foreach, the executable of that) holding the action.</summary>
        public Executable Parent { get; set; }

        /// <summary>The state whose context the action runs in.</summary>
        public EnterableState GetParentEnterableState()
        {
            if (Parent == null)
                throw new ModelException("Action " + GetType().Name + " instance missing required parent TransitionTarget");
            var parent = Parent.Parent;
            if (parent == null && Parent is Finalize)
                throw new ModelException("Action " + GetType().Name + " instance missing required parent TransitionTarget");
            return parent;
        }

        public abstract void Execute(ScActionExecutionContext exctx);
    }

    /// <summary>A registered custom action: its element namespace and name and the class that runs it.</summary>
    public class CustomScAction
    {
        public CustomScAction(string namespaceURI, string localName, Type scActionClass)
        {
            if (string.IsNullOrWhiteSpace(namespaceURI))
                throw new ArgumentException("Cannot define a custom action with a null or empty namespace");
            if (string.IsNullOrWhiteSpace(localName))
                throw new ArgumentException("Cannot define a custom action with a null or empty local name");
            if (scActionClass == null || !typeof(ScAction).IsAssignableFrom(scActionClass))
                throw new ArgumentException("Custom action class must derive from ScAction");
            NameSpaceURI = namespaceURI;
            LocalName = localName;
            SCActionClass = scActionClass;
        }

        public string NameSpaceURI { get; }

        public string LocalName { get; }

        public Type SCActionClass { get; }
    }

    /// <summary>
    /// Holds a custom action read from the document with the prefix, name, namespaces and
    /// attributes it was written with, and runs it.
    /// </summary>
    [Serializable]
    public class CustomScActionWrapper : ScAction
    {
        public ScAction ScAction { get; set; }

        public string Prefix { get; set; }

        public string LocalName { get; set; }

        public Dictionary<string, string> NameSpaces { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

        public override void Execute(ScActionExecutionContext exctx)
        {
            if (ScAction != null)
            {
                ScAction.Parent ??= Parent;
                ScAction.Execute(exctx);
            }
        }
    }
}
