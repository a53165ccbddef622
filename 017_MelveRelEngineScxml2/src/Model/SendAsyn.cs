/*
 * Mirrors the synchronous send for the <sendasyn> element. Execute resolves id, target, type,
 * payload, delay and event name, then calls the dispatcher's SendAsyn. A literal attribute takes
 * precedence over its *Expr counterpart, which is evaluated only when the literal is empty. Its
 * delay parser reads decimal values with ms, s or m suffixes by itself and throws
 * SCXMLExpressionException for anything it cannot read. It never calls out to the scheduling
 * engine.
 */
using BelreVan.ScriptExcute;
using System;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     映射异步发送SCXML元素，<sendasyn>。
    /// </summary>
    [Serializable]
    public class SendAsyn : ScAction, IContentContainer, IParamsContainer
    {
        /// <summary>
        /// These are the suffixes ParseDelay tests. MILLIS must be checked before SECONDS because
        /// "ms" ends with "s".
        /// </summary>
        private static readonly string MILLIS = "ms";
        private static readonly string SECONDS = "s";
        private static readonly string MINUTES = "m";
        /// <summary>
        /// These convert the suffix unit to milliseconds: 1000 per second and 60000 per minute.
        /// </summary>
        private static readonly long MILLIS_IN_A_SECOND = 1000;
        private static readonly long MILLIS_IN_A_MINUTE = 60000;

        /// <summary>
        /// Holds params in the order Add receives them. Execute merges them into the payload.
        /// </summary>
        private List<Param> paramList;

        public SendAsyn()
        {
            paramList = new List<Param>();
        }

        /// <summary>
        ///     负载内容。
        /// </summary>
        public Content Content { get; set; }

        /// <summary>
        ///     参数处理
        /// </summary>
        public Param[] Params => paramList.ToArray();

        /// <summary>
        ///     用户可引用的send的唯一标识符。
        /// </summary>
        public string Id { get; set; }


        /// <summary>
        ///     要赋值为id的位置的表达式。
        /// </summary>
        public string IdLocation { get; set; }


        /// <summary>
        ///     消息要发送到的目标URI。
        /// </summary>
        public string Target { get; set; }


        /// <summary>
        ///     计算为目标URI的表达式
        /// </summary>
        public string TargetExpr { get; set; }


        /// <summary>
        ///     事件分派器的URI
        /// </summary>
        public string Type { get; set; }


        /// <summary>
        ///     计算为接收方指定要使用的事件分派器URI的表达式。
        /// </summary>
        public string TypeExpr { get; set; }


        /// <summary>
        ///     发送事件和处理事件之间的等待时间
        /// </summary>
        public string Delay { get; set; }


        /// <summary>
        ///     被评估为发送和处理事件之间的延迟时间的表达式
        /// </summary>
        public string DelayExpr { get; set; }

        /// <summary>
        /// 消息体内容
        /// </summary>
        public string Hints { get; set; }

        /// <summary>
        ///     表达式计算出要发送的事件名称
        /// </summary>
        public string Event { get; set; }


        /// <summary>
        ///     Expression that evaluates to the name of event(s) to send.
        /// </summary>
        public string EventExpr { get; set; }


        /// <summary>
        ///     Spec非常模糊，在语法中列出，但在文本中没有解释
        /// </summary>
        public string NameList { get; set; }

        /// <summary>
        /// Add a param to send element.
        /// </summary>
        /// <param name="param">Param to add.</param>
        public void Add(Param param)
        {
            // Null params are dropped, so the list holds no null entries.
            if (param != null)
            {
                paramList.Add(param);
            }
        }

        public override void Execute(ScActionExecutionContext exctx)
        {
            // 1. determine targetName (Target 或 TargetExpr)
            // 2. determine type (Type 或 TypeExpr)
            // 3. determine delay (Delay 或 DelayExpr)
            // 4. evaluate name (Event 或 EventExpr)
            // 5. evaluate Namelist and Params (merged as payload data)
            // 6. evaluate idlocation
            EnterableState parentEnterableState = GetParentEnterableState();
            // All expressions below are evaluated in the context of the nearest enclosing
            // enterable state.
            IContext ctx = exctx.GetContext(parentEnterableState);
            IEvaluator ee = exctx.GetEvaluator();

            // Evaluate idleLocation and existing id values since they theoretically could also be expressions
            object hints = null;
            if (Hints != null)
            {
                // Hints is evaluated as an expression whenever it is non-null, and the result goes
                // to the dispatcher with the payload.
                hints = ee.Eval(ctx, this.Hints);
            }
            if (!string.IsNullOrEmpty(IdLocation))
            {
                if (string.IsNullOrEmpty(Id)  )
                {
                    // A generated Id is written back to Id, so later runs of this element reuse it
                    // for IdLocation.
                    Id = ctx.GetSystemContext().GenerateSessionId();
                }
                ee.EvalAssign(ctx, IdLocation, Id);
            }

            string target = this.Target;
            if (string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(this.TargetExpr))
            {
                // The result is cast to string. An empty target is only logged.
                target = (string)ee.Eval(ctx, this.TargetExpr);
                if (string.IsNullOrEmpty(target) && Env.LogUtils.AppLog.IsWarnEnabled)
                {
                    Env.LogUtils.AppLog.Warn("<send>: target expression \"" + this.TargetExpr + "\" evaluated to null or empty String");
                }
            }

            string type = this.Type;
            if (string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(this.TypeExpr))
            {
                type = (string)ee.Eval(ctx, this.TypeExpr);
                if (string.IsNullOrEmpty(type) && Env.LogUtils.AppLog.IsWarnEnabled)
                {
                    Env.LogUtils.AppLog.Warn("<send>: type expression \"" + this.TypeExpr + "\" evaluated to null or empty String");
                }
            }

            // An absent type defaults to the SCXML event processor URI. A trimmed "scxml" in any
            // case becomes that URI, and other values pass through.
            if (string.IsNullOrEmpty(type))
            {
                type = "http://www.w3.org/TR/scxml/#SCXMLEventProcessor";
            }
            // This should accept any case for Scxml, but should be Scxml...
            else if (!"http://www.w3.org/TR/scxml/#SCXMLEventProcessor".Equals(type) &&
                     type.Trim().Equals("scxml", StringComparison.OrdinalIgnoreCase))
            {
                type = "http://www.w3.org/TR/scxml/#SCXMLEventProcessor";
            }

            object payload = null;
            Dictionary<string, object> payloadData = new Dictionary<string, object>();
            // Namelist entries and params share one dictionary. If it is non-empty it is the
            // payload and Content is ignored.
            PayloadBuilder.AddNameListDataToPayload(parentEnterableState, ctx, ee, exctx.GetErrorReporter(), this.NameList, payloadData);
            PayloadBuilder.AddParamsToPayload(ctx, ee, this.paramList, payloadData);
            if (payloadData.Count > 0)
            {
                payload = payloadData;
            }
            else if (this.Content != null)
            {
                // An xml message...
                if (!string.IsNullOrEmpty(this.Content.Expr))
                {
                    object msg;
                    try
                    {
                        msg = ee.Eval(ctx, this.Content.Expr);
                    }
                    catch (SCXMLExpressionException e)
                    {
                        // On a content expression error, error.execution is queued internally, the
                        // error is reported, and an empty string is used instead.
                        exctx.GetInternalIOProcessor().AddEvent(
                                new EventBuilder("error.execution",
                                        TriggerEvent.ERROR_EVENT).Build());
                        exctx.GetErrorReporter().OnError("EXPRESSION_ERROR",
                                "Failed to evaluate <send> <content> expression due to error: "
                                        + e.Message + ", Using empty value instead.", Parent);
                        msg = "";
                    }
                    // The evaluated message is cloned by the evaluator before use.
                    payload = ee.CloneData(msg);
                }
                else if (this.Content.ParsedValue != null)
                {
                    // Without an expression, the content's parsed value is sent unchanged.
                    payload = Content.ParsedValue.GetValue();
                }
            }

            /**
             * Try to determine the delay value: 
             * * 'delay' first then evaluate 'delayexpr'
             * * millis if no unit identifier
             */
            long delay = 0;
            string delayValue = this.Delay;
            if (string.IsNullOrEmpty(delayValue) && !string.IsNullOrEmpty(this.DelayExpr))
            {
                // An evaluated DelayExpr falls through to the parsing below, so literal and
                // expression delays both end up in milliseconds.
                object d = ee.Eval(ctx, this.DelayExpr);
                if (d != null)
                {
                    delayValue = d.ToString();
                }
            }
            if (!string.IsNullOrEmpty(delayValue))
            {
                // The flag and source text only shape the error message. It names delayexpr when
                // DelayExpr is set, otherwise delay, with the attribute's original text.
                delay = ParseDelay(delayValue, !string.IsNullOrEmpty(this.DelayExpr), string.IsNullOrEmpty(this.DelayExpr) ? this.Delay : this.DelayExpr);
            }

            string eventName = this.Event;
            if (string.IsNullOrEmpty(eventName) && !string.IsNullOrEmpty(this.EventExpr))
            {
                // The event name expression result is cast to string.
                eventName = (string)ee.Eval(ctx, this.EventExpr);
            }


            // Hasn't been previously instantiated!
            var ioProcessors = (Dictionary<string, ISCXMLIOProcessor>)ctx.SCInstance.GetSystemContext()["_ioprocessors"];
            // The fallback dictionary is local to this call and is not put into the system
            // context.
            if (ioProcessors == null)
            {
                ioProcessors = new Dictionary<string, ISCXMLIOProcessor>();
            }
            if (Env.LogUtils.AppLog.IsDebugEnabled)
            {
                Env.LogUtils.AppLog.Debug("<send>: Dispatching event '" + eventName + "' to target '" + target + "' of target type '" + type + "' with suggested delay of " + delay + "ms");
            }
            // This tests the literal Type. With no payload, the raw EventExpr text becomes the
            // payload.
            if ("Changing".Equals(this.Type, StringComparison.InvariantCultureIgnoreCase) && payload == null)
            {
                payload = this.EventExpr;
            }
            // Only the delay in milliseconds is passed here, with no raw delay text, plus the
            // triggering event's data if any.
            exctx.GetEventDispatcher().SendAsyn(ctx, parentEnterableState, ioProcessors,
                    Id, target, type, eventName, payload, hints, delay, exctx?.Event?.Data);
        }

        /// <summary>
        /// Minimal implementation... only converts into millis.
        /// No support for text/date.
        /// </summary>
        /// <param name="delayString">Value to convert to a long millis.</param>
        /// <returns>The millis conversion of the <paramref name="delayString"/>, defaults to 0.</returns>
        /// <exception cref="SCXMLExpressionException">If invalid format given.</exception>
        private long ParseDelay(string delayString, bool expression, string delayStringSource)
        {
            long millis = 0;
            long multiplicand = 1;

            // An empty string gives 0, meaning no delay.
            if (!string.IsNullOrEmpty(delayString))
            {
                try
                {
                    string input = delayString.Trim();
                    string inputS = input;

                    // Checking "ms" before "s" keeps "500ms" from being read as seconds. An
                    // unmatched suffix leaves multiplicand 1, meaning milliseconds.
                    if (input.EndsWith(MILLIS))
                    {
                        inputS = input.Substring(0, input.Length - 2);
                    }
                    else if (input.EndsWith(SECONDS))
                    {
                        multiplicand = MILLIS_IN_A_SECOND * multiplicand;
                        inputS = input.Substring(0, input.Length - 1);
                    }
                    else if (input.EndsWith(MINUTES))
                    {
                        multiplicand = MILLIS_IN_A_MINUTE * multiplicand;
                        inputS = input.Substring(0, input.Length - 1);
                    }
                    // A decimal point splits the number. The integer part is scaled by the unit,
                    // then the multiplicand is divided by 10 to the power of the fraction's digit
                    // count. For "1.5s": 1 × 1000 = 1000, then 1000 / 10 = 100, and 5 × 100 =
                    // 1500.
                    int dotIndex = inputS.IndexOf('.');
                    if (dotIndex > -1)
                    {
                        // A leading dot skips the integer part. For ".25s" the multiplicand
                        // becomes 1000 / 100 = 10, giving 25 × 10 = 250.
                        if (dotIndex > 0)
                        {
                            millis = long.Parse(inputS.Substring(0, dotIndex)); // integer part
                            millis = millis * multiplicand;
                        }
                        inputS = inputS.Substring(dotIndex + 1);
                        // This is integer division. With more fraction digits than the unit has
                        // milliseconds, the multiplicand becomes 0, so "1.2345s" gives 1000.
                        multiplicand /= (long)Math.Pow(10, inputS.Length);
                    }
                    // With no dot, this is the whole number times the unit, e.g. "2m" gives 2 ×
                    // 60000 = 120000. An empty remainder, as in "3.", adds nothing.
                    if (inputS.Length > 0)
                    { // still something left to parse!
                        millis += (long)(long.Parse(inputS) * multiplicand);
                    }
                }
                catch (Exception)
                {
                    // Any parse failure, such as "abc" or a second dot in "1.5.5", is rethrown as
                    // SCXMLExpressionException naming the attribute and its source text.
                    throw new SCXMLExpressionException("<send>: invalid " + (expression ? "delayexpr=\"" : "delay=\"") + delayStringSource + "\"");
                }
            }
            else
            { // Default to 0s
                millis = 0;
            }
            return millis;
        }
    }
}
