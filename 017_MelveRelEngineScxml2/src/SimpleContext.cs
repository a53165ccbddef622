namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// A variable scope of the state machine: its own variables, and a parent scope that is
    /// searched for names it does not hold. Writing a name that an outer scope holds writes it
    /// there; a new name is created here.
    /// </summary>
    [Serializable]
    public class SimpleContext : IContext
    {
        private readonly Dictionary<string, object> vars;

        public SimpleContext() : this(null, null)
        {
        }

        public SimpleContext(IContext parent) : this(parent, null)
        {
        }

        public SimpleContext(IContext parent, Dictionary<string, object> initialVars)
        {
            Parent = parent;
            vars = initialVars != null ? new Dictionary<string, object>(initialVars) : new Dictionary<string, object>();
            SCInstance = parent?.SCInstance;
        }

        public IContext Parent { get; set; }

        public SCInstance SCInstance { get; set; }

        public Dictionary<string, object> Vars => vars;

        public object this[string name]
        {
            get
            {
                if (vars.TryGetValue(name, out var value))
                    return value;
                return Parent != null ? Parent[name] : null;
            }
            set
            {
                if (vars.ContainsKey(name))
                    vars[name] = value;
                else if (Parent != null && Parent.ContainKey(name))
                    Parent[name] = value;
                else
                    vars[name] = value;
            }
        }

        public void SetLocal(string name, object value)
        {
            vars[name] = value;
        }

        public bool ContainKey(string name)
        {
            return vars.ContainsKey(name) || (Parent != null && Parent.ContainKey(name));
        }

        public bool ContainLocalKey(string name)
        {
            return vars.ContainsKey(name);
        }

        public void Reset()
        {
            vars.Clear();
        }

        /// <summary>The system context among the outer scopes, or null.</summary>
        public SCXMLSystemContext GetSystemContext()
        {
            return Parent?.GetSystemContext();
        }
    }
}
