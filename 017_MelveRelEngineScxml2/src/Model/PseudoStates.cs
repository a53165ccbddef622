namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// A &lt;history&gt; pseudo state: remembers the configuration of its parent when it is
    /// left, shallow (direct children) or deep (atomic descendants).
    /// </summary>
    [Serializable]
    public class History : TransitionTarget
    {
        /// <summary>Where to go when the parent has not been visited yet.</summary>
        public SimpleTransition Transition
        {
            get { return transition; }
            set
            {
                transition = value;
                if (value != null && Parent != null)
                    value.Parent = Parent;
            }
        }

        private SimpleTransition transition;

        public bool IsDeep { get; set; }

    }

    /// <summary>
    /// An &lt;initial&gt; pseudo state: the transition that selects the first child of a compound
    /// state.
    /// </summary>
    [Serializable]
    public class Initial : TransitionTarget
    {
        private SimpleTransition transition;

        /// <summary>Made from an initial attribute rather than read from an element.</summary>
        public bool Generated { get; set; }

        public SimpleTransition Transition
        {
            get { return transition; }
            set
            {
                transition = value;
                if (value != null && Parent != null)
                    value.Parent = Parent;
            }
        }
    }

    /// <summary>
    /// A &lt;final&gt; state. Entering a final child of a compound state completes the
    /// compound state; its done data is the payload of the done event.
    /// </summary>
    [Serializable]
    public class Final : EnterableState
    {
        public DoneData DoneData { get; set; }

        public override bool IsAtomicState()
        {
            return true;
        }

        /// <summary>
        /// The payload of the done event: the evaluated content, or the params as a name to value
        /// map; null without done data.
        /// </summary>
        public object ProcessDoneData(SCXMLExecutionContext executionContext)
        {
            object result = null;
            if (DoneData == null)
                return null;
            var exctx = executionContext.ScActionExecutionContext;
            try
            {
                var ctx = exctx.GetContext(Parent ?? this);
                var evaluator = exctx.GetEvaluator();
                if (DoneData.Content != null)
                {
                    if (DoneData.Content.Expr != null)
                        result = evaluator.CloneData(evaluator.Eval(ctx, DoneData.Content.Expr));
                    else if (DoneData.Content.ParsedValue != null)
                        result = evaluator.CloneData(DoneData.Content.ParsedValue.GetValue());
                }
                else if (DoneData.Params.Length > 0)
                {
                    var payload = new Dictionary<string, object>();
                    PayloadBuilder.AddParamsToPayload(ctx, evaluator, new List<Param>(DoneData.Params), payload);
                    result = payload;
                }
            }
            catch (SCXMLExpressionException e)
            {
                result = null;
                exctx.GetInternalIOProcessor().AddEvent(new EventBuilder(TriggerEvent.ERROR_EXECUTION, TriggerEvent.ERROR_EVENT).Build());
                exctx.GetErrorReporter().OnError("EXPRESSION_ERROR", "Failed to process final donedata for state " + Id + ": " + e.Message, this);
            }
            return result;
        }
    }

    /// <summary>
    /// A &lt;parallel&gt; state: all its child regions are active together.
    /// </summary>
    [Serializable]
    public class Parallel : TransitionalState
    {
        public override bool IsAtomicState()
        {
            return false;
        }

        public void Add(EnterableState es)
        {
            AddChild(es);
        }
    }
}
