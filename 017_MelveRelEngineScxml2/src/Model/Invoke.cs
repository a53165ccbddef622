/*
 * Invoke is an action that starts an external service for its state: Execute picks up an
 * SCXMLExecutionContext that must already be stored in the state's context under a per-invoke key.
 * It then resolves the invoker type, id and source, and builds a payload from the name list and
 * params. It starts the invoker from src or from content and registers it with the execution
 * context. SetParentEnterableState must run first, since the state is read from a field rather
 * than from Parent.
 */
using MelveRel.Engine.Scxml2.Invoke;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// An &lt;invoke&gt;: starts an external service (by default another state machine) while its
    /// state is active, and cancels it when the state is left.
    /// </summary>
    [Serializable]
    public class Invoke : ScAction, IContentContainer, IParamsContainer
    {
        /// <summary>Type used when the invoke names none.</summary>
        public const string DEFAULT_INVOKER_TYPE = "scxml";

        /// <summary>
        /// Suffixed with invokeIndex, e.g. index 2 gives "_CURRENT_EXECUTION_CONTEXT2", so each
        /// invoke of one state reads its own slot.
        /// </summary>
        private const string CURRENT_EXECUTION_CONTEXT_KEY = "_CURRENT_EXECUTION_CONTEXT";

        private readonly List<Param> paramList = new List<Param>();

        private EnterableState parentState;

        private int invokeIndex;

        public string Id { get; set; }

        public string IdLocation { get; set; }

        public string Type { get; set; }

        public string TypeExpr { get; set; }

        public string Src { get; set; }

        public string SrcExpr { get; set; }

        public bool IsAutoForward { get; set; }

        public string NameList { get; set; }

        public Finalize Finalize { get; set; }

        public Content Content { get; set; }

        public Param[] Params => paramList.ToArray();

        public void Add(Param param)
        {
            if (param != null)
                paramList.Add(param);
        }

        /// <summary>Places the invoke in its state; index is its position among the state's invokes.</summary>
        public void SetParentEnterableState(EnterableState parent, int index)
        {
            parentState = parent ?? throw new ArgumentNullException(nameof(parent));
            invokeIndex = index;
        }

        /// <summary>
        /// Hides the base method: this returns the field set by SetParentEnterableState and is null
        /// before that call, while calls through an ScAction reference still walk Parent.
        /// </summary>
        public new EnterableState GetParentEnterableState()
        {
            return parentState;
        }

        /// <summary>Key under which the execution context is put into the state's context while the invoke starts.</summary>
        public string GetCurrentSCXMLExecutionContextKey()
        {
            return CURRENT_EXECUTION_CONTEXT_KEY + invokeIndex;
        }

        public override void Execute(ScActionExecutionContext axctx)
        {
            EnterableState parent = GetParentEnterableState();
            IContext ctx = axctx.GetContext(parent);
            var key = GetCurrentSCXMLExecutionContextKey();
            // A missing entry or a value of another type throws ModelException here, outside the
            // try, so it is not turned into error.execution.
            var exctx = ctx.Vars.TryGetValue(key, out var value) ? value as SCXMLExecutionContext : null;
            if (exctx == null)
                throw new ModelException("Missing current SCXMLExecutionContext instance in context under key: " + key);
            try
            {
                // The slot is cleared before any work, so a later Execute finds it empty unless
                // the caller stores the context again.
                ctx.SetLocal(key, null);
                IEvaluator eval = axctx.GetEvaluator();
                string typeValue = Type;
                // Type wins over TypeExpr; with neither set, the default "scxml" type is used.
                if (typeValue == null && TypeExpr != null)
                    typeValue = Convert.ToString(eval.Eval(ctx, TypeExpr));
                if (typeValue == null)
                    typeValue = DEFAULT_INVOKER_TYPE;
                IInvoker invoker = exctx.NewInvoker(typeValue);
                string invokeId = Id;
                if (invokeId == null)
                {
                    // Example: state "s1" in session "abc" gives the id "s1.abc"; IdLocation is
                    // assigned only for such a generated id.
                    invokeId = parent.Id + "." + ctx[SCXMLSystemContext.SESSIONID_KEY];
                    if (IdLocation != null)
                        eval.EvalAssign(ctx, IdLocation, invokeId);
                }
                invoker.InvokerId = invokeId;
                string src = Src;
                if (src == null && SrcExpr != null)
                    src = Convert.ToString(eval.Eval(ctx, SrcExpr));
                if (src != null && exctx.StateMachine.PathResolver != null)
                    src = exctx.StateMachine.PathResolver.ResolverPath(src);
                var payload = new Dictionary<string, object>();
                PayloadBuilder.AddNameListDataToPayload(parent, ctx, eval, exctx.GetErrorReporter(), NameList, payload);
                PayloadBuilder.AddParamsToPayload(ctx, eval, paramList, payload);
                invoker.SetParentSCXMLExecutor(exctx.GetSCXMLExecutor());
                // src takes precedence over content; with neither, the error below is raised.
                if (src != null)
                {
                    invoker.Invoke(src, payload);
                }
                else if (Content != null)
                {
                    object contentValue = Content.Expr != null ? eval.Eval(ctx, Content.Expr) : Content.ParsedValue?.GetValue();
                    // Node content is passed to the invoker as its outer XML text.
                    if (contentValue is System.Xml.XmlNode node)
                        contentValue = node.OuterXml;
                    invoker.InvokeContent(Convert.ToString(contentValue), payload);
                }
                else
                {
                    throw new ScActionExecutionError(false, "<invoke> for state " + parent.Id + " has neither src nor content");
                }
                // Reached only when the invoke started without throwing, so a failed invoker is
                // never registered.
                exctx.RegisterInvoker(this, invoker);
            }
            catch (Exception e) when (e is InvokerException || e is ScActionExecutionError || e is SCXMLExpressionException)
            {
                // These three exception kinds are absorbed: an error.execution event is queued and
                // the message reported; any other exception propagates to the caller.
                axctx.GetInternalIOProcessor().AddEvent(new EventBuilder(TriggerEvent.ERROR_EXECUTION, TriggerEvent.ERROR_EVENT).Build());
                if (e.Message != null)
                    axctx.GetErrorReporter().OnError("EXECUTION_ERROR", e.Message, this);
            }
        }
    }
}
