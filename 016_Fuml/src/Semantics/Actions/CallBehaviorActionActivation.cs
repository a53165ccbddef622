/*
 * Runs a call behavior action by branching on the kind of behavior it calls. For an activity, it
 * syncs changed pin values into the activity's stored parameters, then posts a scheduler message
 * whose callback copies the activity's outputs onto the output pins and resumes this action. For a
 * state machine, it posts a scheduler message whose callback only resumes the action. For an
 * opaque behavior, it posts the first body script with the current pin values to a calculation
 * queue and blocks until a wait event is signalled. IsInterrupted is set before each scheduler
 * message is sent and cleared by that message's callback.
 */
using System.Collections.Generic;
using System.Threading;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;
using Fuml.Elbenix.Environment;
using Fuml.Elbenix.Repository;
using Fuml.Elbenix.Repository.Model;
using Fuml.Semantics.CommonBehavior;
using Fuml.Semantics.Loci;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Semantics.Values;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Activities;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.StateMachines;

namespace Fuml.Semantics.Actions;

public class CallBehaviorActionActivation : CallActionActivation
{
    /// <summary>
    /// Returns null when the action names no behavior. A context object is fetched only when the
    /// behavior has a context, so context-free behaviors are created with a null context.
    /// </summary>
    public override Execution getCallExecution()
    {
        var behavior = ((CallBehaviorAction)node).behavior;

        if (behavior == null) return null;

        Object_ _object = null;
        if (behavior.context != null) _object = getExecutionContext();

        return getExecutionLocus().factory.createExecution(behavior, _object);
    }

    /// <summary>
    /// Uses the inherited locus first; only when that is null does it take the locus of the
    /// environment registered for the activity's execute context.
    /// </summary>
    public override Locus getExecutionLocus()
    {
        var locus = base.getExecutionLocus();
        if (locus is null)
            locus = EnvironmentManager.GetEnvironment(node.activity.ExecuteContext).locus;
        return locus;
    }

    public override void DoAction()
    {
        var isSendOffers = false;
        var behavior = ((CallBehaviorAction)node).behavior;
        if (behavior != null)
        {
            // The activity is looked up again in the in-memory repository by XMI id and its
            // delegate is used, so the run works on the repository's instance rather than the
            // action's syntax reference; if the delegate is not an Activity, nothing is sent.
            if (behavior is Activity)
            {
                // 数据库模型某节点
                InMemoryRepository inMemoryRepository = InMemoryRepositoryManage.GetInMemoryRepository(node.activity.ExecuteContext);
                IElement element = inMemoryRepository.GetElementById(behavior.getXmiId());
                var impl = (element as Element).getDelegate();
                Activity activity = impl as Activity;
                if (activity != null)
                {
                    // Marks the action as suspended; only the callback below clears it.
                    IsInterrupted = true;

                    //默认参数初始值
                    var parameters = inMemoryRepository.GetActivityParameters(activity.getXmiId());

                    // 用户可能在外部修改模型，因此执行内部活动前，将修改后的参数传递给内部的activity
                    var locals = getPinVars();
                    // Only in and inout parameters are synced. For example, a pin variable x of 5
                    // against a stored default of 3 sets parameters["x"] to 5 and records x=5 in
                    // updateData; a name missing from either dictionary is skipped.
                    var modifyParameters = activity.ownedParameter.FindAll(o =>
                        o.direction == ParameterDirectionKind.@in || o.direction == ParameterDirectionKind.inout);
                    // 要更新数据库默认值的参数
                    Dictionary<string, object> updateData = new Dictionary<string, object>();
                    foreach (var variable in modifyParameters)
                    {
                        object localValue;
                        object parameterValue;
                        if (locals.TryGetValue(variable.name, out localValue)
                            && parameters.TryGetValue(variable.name, out parameterValue))
                        {
                            // Object.Equals is used on the boxed values, so a boxed int 5 and a
                            // boxed double 5.0 count as different and the pin value is written.
                            if (!localValue.Equals(parameterValue))
                            {
                                parameters[variable.name] = localValue;
                                //记录修改的值，用于更新数据库
                                updateData[variable.name] = localValue;
                            }
                        }
                    }

                    // 更新默认值
                    if (updateData.Count > 0)
                        DataCenter.Instance.UpdateData(activityRepository.ActivityContext.InstanceId,
                            activity.getXmiId(), updateData);

                    // The message is keyed by the activity's XMI id and sent for the activity
                    // context's instance. All result handling happens in the callback rather than
                    // after this call returns.
                    SchedulingMQ.SendMessage(activityRepository.ActivityContext.InstanceId,
                        new SchedulerMessageEventArg
                        {
                            Message = new SchedulerMessage
                            {
                                Key = activity.getXmiId(),
                                CallBack = () =>
                                {
                                    // Copy the output argument values
                                    var outputs = activity.getOutputParameterValues();
                                    // Each output parameter value goes to the output pin with the
                                    // same name. The pin's tokens are cleared first, so the values
                                    // replace earlier ones; values with no matching pin are
                                    // dropped.
                                    if (outputs?.Count > 0)
                                        foreach (var parameterValue in outputs)
                                        {
                                            var outputPin =
                                                ((AdAction)node).output.Find(o => o.name == parameterValue.parameter.name);
                                            if (outputPin != null)
                                            {
                                                outputPin.ParameterOutPin = true;
                                                getPinActivation(outputPin)?.clearTokens();
                                                putTokens(outputPin, parameterValue.values);

                                                isSendOffers = true;
                                            }
                                        }

                                    // The action is resumed by XMI id before DoActionCompleted is
                                    // raised, and IsInterrupted is cleared last.
                                    activityRepository.TriggerInterruptedAction(getXmiId());

                                    DoActionCompleted?.Invoke();
                                    IsInterrupted = false;
                                }
                            },
                            Sender = activityRepository.ActivityId
                        });
                }
            }
            else if (behavior is StateMachine)
            {
                // No parameters or outputs are exchanged with a state machine. The callback clears
                // IsInterrupted before it triggers resumption, which is the reverse of the order
                // in the activity branch.
                IsInterrupted = true;
                SchedulingMQ.SendMessage(activityRepository.ActivityContext.InstanceId,
                    new SchedulerMessageEventArg
                    {
                        Message = new SchedulerMessage
                        {
                            Key = behavior.getXmiId(),
                            CallBack = () =>
                            {
                                IsInterrupted = false;
                                activityRepository.TriggerInterruptedAction(getXmiId());
                            },
                        },
                        Sender = activityRepository.ActivityId
                    });
            }
            else if (behavior is OpaqueBehavior opaqueBehavior)
            {
                var callBehaviorAction = (AdAction)node;
                // Only the first body entry is used. An empty body or an empty first entry sends
                // nothing and returns at once.
                if (opaqueBehavior.body.Count > 0)
                {
                    var source = opaqueBehavior.body.GetValue(0);
                    if (!string.IsNullOrEmpty(source))
                    {
                        var waitEvent = new AutoResetEvent(false);
                         var activityId = activityRepository.ActivityContext.InstanceId;
                        // The key joins the caller's activity id with the parsed script. The
                        // inputs are a fresh snapshot of the pin variables taken when the message
                        // is built.
                        SchedulingMQ.SendMessage(activityId,
                            new CalculationMessageEventArg
                            {
                               
                                Sender = activityRepository.ActivityId,
                                Message = new CalculationMessage
                                {
                                    Key = $"{activityRepository.ActivityId}_{CollaborationScriptContent.Parsing(source)}",
                                    WaitEvent = waitEvent,
                                    InputParameters =getPinVars(),
                                    CallBack = dic =>
                                    {
                                        // Results are matched to output pins by name. Only string,
                                        // int, bool and double values produce a token. A pin whose
                                        // result has any other type is still cleared and flagged,
                                        // but gets no token.
                                        foreach (var outputPin in callBehaviorAction.output)
                                        {
                                            object value;
                                            if (dic.TryGetValue(outputPin.name, out value))
                                            {
                                                getPinActivation(outputPin)?.clearTokens();
                                                if (value is string s)
                                                    putToken(outputPin, new StringValue { value = s });
                                                else if (value is int i)
                                                    putToken(outputPin, new IntegerValue { value = i });
                                                else if (value is bool b)
                                                    putToken(outputPin, new BooleanValue { value = b });
                                                else if (value is double d)
                                                    putToken(outputPin, new RealValue { value = d });
                                                outputPin.ParameterOutPin = true;
                                                isSendOffers = true;
                                            }
                                        }
                                    }
                                }
                                
                            });
                        // Blocks the current thread with no timeout until the receiver signals
                        // waitEvent.
                        waitEvent.WaitOne();
                    }
                }
            }
        }
    }
}
