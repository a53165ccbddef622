using MelveRel.Engine.Scxml2.Env;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// An &lt;if&gt; with its &lt;elseif&gt; and &lt;else&gt; branches. The actions of the if
    /// come first; each elseif or else marks where the next branch starts. The first branch whose
    /// condition holds runs, up to the next marker.
    /// </summary>
    [Serializable]
    public class If : ScAction, IScActionsContainer
    {
        private readonly List<ScAction> scActions = new List<ScAction>();

        public string Cond { get; set; }

        public ScAction[] ScActions => scActions.ToArray();

        public void Add(ScAction action)
        {
            if (action != null)
                scActions.Add(action);
        }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = exctx.GetContext(GetParentEnterableState());
            var evaluator = exctx.GetEvaluator();
            bool run = evaluator.EvalCond(ctx, Cond);
            bool done = run;
            foreach (var action in scActions)
            {
                if (action is ElseIf elseIf)
                {
                    if (done)
                    {
                        run = false;
                    }
                    else
                    {
                        run = evaluator.EvalCond(ctx, elseIf.Cond);
                        done = run;
                    }
                }
                else if (action is Else)
                {
                    run = !done;
                    done = true;
                }
                else if (run)
                {
                    action.Execute(exctx);
                }
            }
        }
    }

    /// <summary>Marks the start of an elseif branch inside an if.</summary>
    [Serializable]
    public class ElseIf : ScAction
    {
        public string Cond { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            // Evaluated by the enclosing If.
        }
    }

    /// <summary>Marks the start of the else branch inside an if.</summary>
    [Serializable]
    public class Else : ElseIf
    {
    }

    /// <summary>
    /// &lt;foreach&gt;: runs its actions once for every item of the array the Array expression
    /// gives, with the item (and the index, when given) assigned to the named variables.
    /// </summary>
    [Serializable]
    public class Foreach : ScAction, IScActionsContainer
    {
        private readonly List<ScAction> scActions = new List<ScAction>();

        public string Array { get; set; }

        public string Item { get; set; }

        public string Index { get; set; }

        public ScAction[] ScActions => scActions.ToArray();

        public void Add(ScAction action)
        {
            if (action != null)
                scActions.Add(action);
        }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = exctx.GetContext(GetParentEnterableState());
            var evaluator = exctx.GetEvaluator();
            var array = evaluator.Eval(ctx, Array);
            if (array is not System.Collections.IEnumerable items || array is string)
                throw new ScActionExecutionError(false, "<foreach> in state " + GetParentEnterableState().Id + ": invalid array value '" + Array + "'");
            int index = 0;
            foreach (var item in items.Cast<object>().ToList())
            {
                ctx.SetLocal(Item, item);
                if (!string.IsNullOrEmpty(Index))
                    ctx.SetLocal(Index, index);
                foreach (var action in scActions)
                    action.Execute(exctx);
                index++;
            }
        }
    }

    /// <summary>&lt;log&gt;: writes the value of an expression to the application log.</summary>
    [Serializable]
    public class Log : ScAction
    {
        public string Expr { get; set; }

        public string Label { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = exctx.GetContext(GetParentEnterableState());
            var value = Expr != null ? exctx.GetEvaluator().Eval(ctx, Expr) : null;
            LogUtils.AppLog.Info((Label != null ? Label + ": " : string.Empty) + value);
        }
    }

    /// <summary>&lt;raise&gt;: puts an internal event on the queue.</summary>
    [Serializable]
    public class Raise : ScAction
    {
        public string Event { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            exctx.GetInternalIOProcessor().AddEvent(new EventBuilder(Event, TriggerEvent.SIGNAL_EVENT).Build());
        }
    }

    /// <summary>&lt;cancel&gt;: cancels a delayed send by its id.</summary>
    [Serializable]
    public class Cancel : ScAction
    {
        public string SendId { get; set; }

        public string SendExpr { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var sendId = SendId;
            if (string.IsNullOrEmpty(sendId) && !string.IsNullOrEmpty(SendExpr))
            {
                var ctx = exctx.GetContext(GetParentEnterableState());
                sendId = Convert.ToString(exctx.GetEvaluator().Eval(ctx, SendExpr));
            }
            if (string.IsNullOrEmpty(sendId))
                throw new ScActionExecutionError(false, "<cancel>: no send id");
            exctx.GetEventDispatcher().Cancel(sendId);
        }
    }

    /// <summary>&lt;assign&gt;: stores the value of an expression (or of parsed content) at a location.</summary>
    [Serializable]
    public class ScAssign : ScAction, IParsedValueContainer
    {
        public string Location { get; set; }

        public string Expr { get; set; }

        public string Src { get; set; }

        public IParsedValue ParsedValue { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = exctx.GetContext(GetParentEnterableState());
            var evaluator = exctx.GetEvaluator();
            object data;
            if (Expr != null)
                data = evaluator.Eval(ctx, Expr);
            else if (ParsedValue != null)
                data = evaluator.CloneData(ParsedValue.GetValue());
            else
                data = null;
            evaluator.EvalAssign(ctx, Location, data);
        }
    }

    /// <summary>&lt;script&gt;: runs a script, globally for the document or in its state's context.</summary>
    [Serializable]
    public class Script : ScAction
    {
        public bool IsGlobalScript { get; set; }

        public string Src { get; set; }

        public string ScriptText { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = IsGlobalScript ? exctx.GlobalContext : exctx.GetContext(GetParentEnterableState());
            exctx.GetEvaluator().EvalScript(ctx, ScriptText);
        }
    }

    /// <summary>
    /// The &lt;var&gt; custom action: declares a variable in the context of its state with the
    /// value of an expression.
    /// </summary>
    [Serializable]
    public class Var : ScAction
    {
        public const string COMMONS_SCXML_NAMESPACE = "http://commons.apache.org/scxml";

        public static readonly CustomScAction CUSTOM_SCACTION = new CustomScAction(COMMONS_SCXML_NAMESPACE, "var", typeof(Var));

        public string Name { get; set; }

        public string Expr { get; set; }

        public override void Execute(ScActionExecutionContext exctx)
        {
            var ctx = exctx.GetContext(GetParentEnterableState());
            var value = exctx.GetEvaluator().Eval(ctx, Expr);
            ctx.SetLocal(Name, value);
        }
    }
}
