namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    /// Builds the data sent with an event or given to an invoked service from a name list and
    /// params.
    /// </summary>
    public static class PayloadBuilder
    {
        /// <summary>
        /// Adds the value of each data id of the space separated name list. An unknown name raises
        /// error.execution and stops the send.
        /// </summary>
        public static void AddNameListDataToPayload(EnterableState parentState, IContext ctx, IEvaluator evaluator,
            IErrorReporter errorReporter, string nameList, Dictionary<string, object> payload)
        {
            if (string.IsNullOrWhiteSpace(nameList))
                return;
            foreach (var name in nameList.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!ctx.ContainKey(name))
                {
                    errorReporter?.OnError("UNDEFINED_VARIABLE", name + " = null", parentState);
                    throw new ScActionExecutionError(false, "NameList variable " + name + " undefined");
                }
                payload[name] = evaluator.CloneData(ctx[name]);
            }
        }

        /// <summary>Adds each param: the value of its expression, or of its location.</summary>
        public static void AddParamsToPayload(IContext ctx, IEvaluator evaluator, List<Param> paramsList, Dictionary<string, object> payload)
        {
            if (paramsList == null)
                return;
            foreach (var param in paramsList)
            {
                object value;
                if (param.Expr != null)
                {
                    value = evaluator.Eval(ctx, param.Expr);
                }
                else if (param.Location != null)
                {
                    if (!ctx.ContainKey(param.Location))
                        throw new ScActionExecutionError(false, "Param location " + param.Location + " undefined");
                    value = ctx[param.Location];
                }
                else
                {
                    value = null;
                }
                payload[param.Name] = evaluator.CloneData(value);
            }
        }
    }
}
