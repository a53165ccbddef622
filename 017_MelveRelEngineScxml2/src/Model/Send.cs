/*
 * Carries the attributes of a <send> element and, when executed, resolves each one against the
 * parent state's context, builds a payload and hands the event to the dispatcher's Send. A literal
 * attribute takes precedence over its *Expr counterpart, and the expression is evaluated only when
 * the literal is empty. The payload comes from namelist and params together, or from content when
 * those produce nothing. The delay comes from ParseDelay. It converts unit-suffixed integers
 * directly. Otherwise it posts a calculation request to the scheduling message queue and blocks
 * until a wait handle is signaled, reading the result from a callback.
 */
using BelreVan.ScriptExcute;
using MelveRel.Engine.SchedulingEngine.MQ;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     映射发送SCXML元素，<send>。
    /// </summary>
    [Serializable]
    public class Send : ScAction, IContentContainer, IParamsContainer
    {
        /// <summary>
        /// These scales are multiplied together in ParseDelay: 1000 gives milliseconds per second,
        /// 1000 × 60 = 60000 per minute, and 1000 × 60 × 60 = 3600000 per hour.
        /// </summary>
        private const long MillisecondScale = 1000; //1s
        private const long MinuteScale = 60;  //1min
        private const long HourScale = 60;//1h

        /// <summary>
        /// Holds params in the order Add receives them. Params hands out a copy as an array, and
        /// Execute feeds this list into the payload.
        /// </summary>
        private List<Param> paramList;

        public Send()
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
            // enterable state, so that state's data is what they see.
            IContext ctx = exctx.GetContext(parentEnterableState);
            IEvaluator ee = exctx.GetEvaluator();

            // Evaluate idleLocation and existing id values since they theoretically could also be expressions
            object hints = null;
            if (Hints != null)
            {
                // Hints is evaluated as an expression whenever it is non-null, and the result
                // travels to the dispatcher alongside the payload.
                hints = ee.Eval(ctx, this.Hints);
            }
            if (!string.IsNullOrEmpty(IdLocation))
            {
                // A missing Id is generated from the system context and written back to Id before
                // being assigned to IdLocation, so later runs of this same element reuse it.
                if (string.IsNullOrEmpty(Id)  )
                {
                    Id = ctx.GetSystemContext().GenerateSessionId();
                }
                ee.EvalAssign(ctx, IdLocation, Id);
            }

            string target = this.Target;
            if (string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(this.TargetExpr))
            {
                // The result is cast to string. An empty result is only logged, and the send goes
                // on with that target.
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

            // An absent type defaults to the SCXML event processor URI. A bare "scxml" in any
            // case, after trimming, becomes the same URI, and any other value passes through
            // unchanged.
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
            // Namelist entries and params fill one dictionary. When it ends up non-empty it
            // becomes the payload and Content is ignored.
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
                        // A failing content expression does not stop the send: an error.execution
                        // event is queued internally, the error is reported, and an empty string
                        // is used as the message.
                        exctx.GetInternalIOProcessor().AddEvent(
                                new EventBuilder("error.execution",
                                        TriggerEvent.ERROR_EVENT).Build());
                        exctx.GetErrorReporter().OnError("EXPRESSION_ERROR",
                                "Failed to evaluate <send> <content> expression due to error: "
                                        + e.Message + ", Using empty value instead.", Parent);
                        msg = "";
                    }
                    // The evaluated message is cloned by the evaluator before it becomes the
                    // payload.
                    payload = ee.CloneData(msg);
                }
                else if (this.Content.ParsedValue != null )
                {
                    // With no content expression, the content's already-parsed value is sent as it
                    // is.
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
                // An evaluated DelayExpr is only turned into text here. delay stays 0 and that
                // text reaches the dispatcher as delayValue.
                object d = ee.Eval(ctx, this.DelayExpr);
                if (d != null)
                {
                    delayValue = d.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(delayValue) && Type != "DurationConstraint")
            {
                // Only a literal Delay is converted to milliseconds here, and not when Type is
                // DurationConstraint. In that case delay stays 0 and the raw text is passed on as
                // delayValue.
                delay = ParseDelay(delayValue, !string.IsNullOrEmpty(this.DelayExpr),
                        string.IsNullOrEmpty(this.DelayExpr) ? this.Delay : this.DelayExpr,ctx);
            }

            string eventName = this.Event;
            if (string.IsNullOrEmpty(eventName) && !string.IsNullOrEmpty(this.EventExpr))
            {
                // As with target and type, the event name expression result is cast to string.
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
            // This tests the literal Type, not the resolved type. With no payload, the unevaluated
            // EventExpr text becomes the payload.
            if ("Changing".Equals(this.Type, StringComparison.InvariantCultureIgnoreCase) && payload == null)
            {
                payload = this.EventExpr;
            }
            // Both the delay in milliseconds and the raw delay text are handed over, along with
            // the triggering event's data when there is one.
            exctx.GetEventDispatcher().Send(ctx, parentEnterableState, ioProcessors,
                    Id, target, type, eventName, payload, hints, delay, exctx.Event?.Data,delayValue);
        }

        /// <summary>
        /// Converts the delay into millis. Values that are no numbers
        /// are calculated by the scheduling engine and awaited.
        /// </summary>
        /// <param name="delayString">Value to convert to a long millis.</param>
        /// <returns>The millis conversion of the <paramref name="delayString"/>.</returns>
        /// <exception cref="ArgumentNullException">value is null or blank.</exception>
        private long ParseDelay(string delayString, bool expression, string delayStringSource,IContext context)
        {
            // Whitespace-only input is rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(delayString))
            {
                throw new ArgumentNullException("delayString不能为null");
            }

            string timeString = delayString.Trim();
                    long scale = 1;
                    string timeValue = timeString;
            // "ms" must be tested before "s" because "500ms" also ends with "s". With no known
            // suffix, scale stays 1 and timeValue is the whole trimmed string.
            if (timeString.EndsWith("ms"))
            {
                timeValue = timeString.Substring(0, timeString.Length - 2);
                        scale = 1;
            }
            else if (timeString.EndsWith("s"))
            {
                timeValue = timeString.Substring(0, timeString.Length - 1);
                scale = MillisecondScale;
            }
            else if (timeString.EndsWith("min"))
            {
                timeValue = timeString.Substring(0, timeString.Length - 3);
                scale = MillisecondScale*HourScale;
            }
            else if (timeString.EndsWith("h"))
            {
                timeValue = timeString.Substring(0, timeString.Length - 1);
                scale = MillisecondScale*HourScale*MinuteScale;
            }
            
            // A plain integer is taken as milliseconds without scaling, so "250" gives 250.
            // Otherwise the suffix-stripped number is scaled: "5s" gives 5 × 1000 = 5000, "2min"
            // gives 120000 and "1h" gives 3600000.
            if (long.TryParse(timeString, out var value))
            {
                return value;
            }
            else if (long.TryParse(timeValue, out var valueN))
            {
                        return valueN*scale;
            }
            else
            {
                // Anything that is still not an integer after stripping, such as "1.5s" or a
                // formula, is turned into a script and sent to the scheduling engine for
                // calculation.
                var script = CollaborationScriptContent.GteTimeScript(delayString);
                var contents = CollaborationScriptContent.Parsing(script);
                var instanceId = context.SCInstance.StateMachine.Id;
                var observableId = context.SCInstance.StateMachine.SCXMLContext.InstanceId;
                
                // The key pairs this state machine's id with the parsed script content. The
                // callback looks up its result under the same key.
                var key = $"{instanceId}_{contents}";
                AutoResetEvent waiteEvent = new AutoResetEvent(false);
                var returnvalue = 0;
                var message = new CalculationMessage()
                {
                    Key = key,
                    WaitEvent = waiteEvent,
                    CallBack = (result) =>
                    {
                        if (result.TryGetValue(key,out var res))
                        {
                            // If the result has no entry for the key, returnvalue stays 0 and so
                            // does the delay.
                            returnvalue = Convert.ToInt32(res);
                        }
                    }
                };
                
                CalculationMessageEventArg ratEventArg = new CalculationMessageEventArg()
                {
                    Sender = instanceId,
                    Message = message
                };
                
                // The message is addressed to the job context's InstanceId, with the state machine
                // id as sender.
                SchedulingMQ.SendMessage(observableId,ratEventArg);
                        
                // This blocks the executing thread, with no timeout, until the wait event is
                // signaled. The computed value is then multiplied by the suffix scale.
                waiteEvent.WaitOne();
                return returnvalue*scale;
            }
        }
    }
}
