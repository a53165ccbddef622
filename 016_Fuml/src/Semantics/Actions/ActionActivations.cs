using System.Threading;
using BelreVan.ScriptExcute;
using Fuml.Semantics.Activities;
using Fuml.Semantics.CommonBehavior;
using Fuml.Semantics.Loci;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Semantics.Values;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Classification;
using Fuml.Syntax.StructuredClassifiers;
using Fuml.Syntax.Values;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace Fuml.Semantics.Actions
{
    /// <summary>A pin of a running action: holds the tokens the action takes or gives.</summary>
    public abstract class PinActivation : ObjectNodeActivation
    {
        public ActionActivation actionActivation;

        public void clearTokens()
        {
            lock (heldTokens)
                heldTokens.Clear();
        }
    }

    /// <summary>Keeps the tokens that reach it and then tries to fire its action.</summary>
    public class InputPinActivation : PinActivation
    {
        public override bool isReady() => incomingEdges.Exists(e => e.IsRunned);

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            lock (heldTokens)
                heldTokens.AddRange(incomingTokens.FindAll(t => !t.isControl));
        }

        public override void AutoRun(ActivityNodeActivationList activations)
        {
            base.AutoRun(activations);
            actionActivation?.AutoRun(activations);
        }
    }

    /// <summary>Keeps the tokens its action puts on it until the action offers them.</summary>
    public class OutputPinActivation : PinActivation
    {
        public override bool isReady() => false;
    }

    /// <summary>
    /// A running action. It fires when tokens passed all its incoming edges and every input pin
    /// holds its minimum of tokens; then DoAction does the work. An action that must wait for
    /// another job (IsInterrupted) offers its output only when that job calls back.
    /// </summary>
    public class ActionActivation : ActivityNodeActivation
    {
        public List<PinActivation> pinActivations = new List<PinActivation>();

        public bool IsInterrupted { get; set; }

        /// <summary>Raised when an interrupted action has got the results it waited for.</summary>
        public Action DoActionCompleted;

        public override bool IsAllInputPinsTrue()
        {
            foreach (var pin in ((AdAction)node).input)
            {
                var activation = getPinActivation(pin);
                if (activation != null && activation.heldTokens.Count < Math.Max(pin.multiplicityElement.lower, 1))
                    return false;
            }
            return true;
        }

        public override bool isReady() => IsAllIncomingEdgesTrue() && IsAllInputPinsTrue();

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            notify(ExecuteState.Enter);
            IsInterrupted = false;
            DoAction();
            // Values an action did not take are used up by its firing.
            foreach (var pin in ((AdAction)node).input)
                getPinActivation(pin)?.clearTokens();
            if (IsInterrupted)
                activityRepository?.PushInterruptedAction(getXmiId(), () => completeAction(activations));
            else
                completeAction(activations);
        }

        /// <summary>Offers the values of the output pins and a control token on the action's own edges.</summary>
        protected void completeAction(ActivityNodeActivationList activations)
        {
            if (terminated)
                return;
            notify(ExecuteState.Exit);
            foreach (var pin in ((AdAction)node).output)
            {
                var activation = getPinActivation(pin);
                if (activation == null || activation.outgoingEdges.Count == 0)
                    continue;
                List<Token> tokens;
                lock (activation.heldTokens)
                {
                    tokens = new List<Token>(activation.heldTokens);
                    activation.heldTokens.Clear();
                }
                if (tokens.Count > 0)
                    activation.sendOffers(tokens, activations);
            }
            sendOffers(new List<Token>(), activations);
        }

        /// <summary>The work of the action; by default none.</summary>
        public virtual void DoAction()
        {
        }

        public PinActivation getPinActivation(Pin pin)
        {
            return pinActivations.Find(p => p.node == pin);
        }

        public void putToken(OutputPin pin, Value value)
        {
            var activation = getPinActivation(pin);
            if (activation != null && value != null)
                lock (activation.heldTokens)
                    activation.heldTokens.Add(new Token { value = value });
        }

        public void putTokens(OutputPin pin, ValueList values)
        {
            foreach (var value in values ?? new ValueList())
                putToken(pin, value);
        }

        /// <summary>Takes (removes) the values held by an input pin.</summary>
        public ValueList takeTokens(InputPin pin)
        {
            var values = new ValueList();
            var activation = pin == null ? null : getPinActivation(pin);
            if (activation == null)
                return values;
            lock (activation.heldTokens)
            {
                values.AddRange(activation.heldTokens.Where(t => !t.isControl).Select(t => t.value));
                activation.heldTokens.Clear();
            }
            return values;
        }

        /// <summary>The values on the input pins by pin name, as plain values (the first value of each pin).</summary>
        public Dictionary<string, object> getPinVars()
        {
            var vars = new Dictionary<string, object>();
            foreach (var pin in ((AdAction)node).input)
            {
                var activation = getPinActivation(pin);
                var token = activation?.heldTokens.FirstOrDefault(t => !t.isControl);
                if (token != null && !string.IsNullOrEmpty(pin.name))
                    vars[pin.name] = token.value.ToObject();
            }
            return vars;
        }

        public virtual Locus getExecutionLocus()
        {
            return group?.locus;
        }

        public Object_ getExecutionContext()
        {
            return group?.context;
        }

        /// <summary>
        /// Asks the scheduler to compute a script for this action and waits for it; the results go
        /// to the output pins of the same names.
        /// </summary>
        protected void calculate(string script)
        {
            var repository = activityRepository;
            if (repository == null || string.IsNullOrEmpty(script))
                return;
            var waitEvent = new AutoResetEvent(false);
            var outputs = ((AdAction)node).output;
            SchedulingMQ.SendMessage(repository.ActivityContext.InstanceId, new CalculationMessageEventArg
            {
                Sender = repository.ActivityId,
                Context = repository.ActivityContext.ContextId,
                Message = new CalculationMessage
                {
                    Key = $"{repository.ActivityId}_{CollaborationScriptContent.Parsing(script)}",
                    WaitEvent = waitEvent,
                    InputParameters = getPinVars(),
                    CallBack = results =>
                    {
                        if (results == null)
                            return;
                        foreach (var pin in outputs)
                        {
                            if (results.TryGetValue(pin.name, out var value) && value != null)
                            {
                                getPinActivation(pin)?.clearTokens();
                                putToken(pin, ActivityExecution.ValueOf(value));
                                pin.ParameterOutPin = true;
                            }
                        }
                    }
                }
            });
            waitEvent.WaitOne();
        }
    }

    /// <summary>Runs the first body of the action as a script through the scheduler.</summary>
    public class OpaqueActionActivation : ActionActivation
    {
        public override void DoAction()
        {
            var action = (OpaqueAction)node;
            if (action.body.Count > 0)
                calculate(action.body[0]);
        }
    }

    /// <summary>A call: runs an execution of the called behavior with the argument values.</summary>
    public abstract class CallActionActivation : ActionActivation
    {
        public abstract Execution getCallExecution();

        public override void DoAction()
        {
            var action = (CallAction)node;
            var execution = getCallExecution();
            if (execution == null)
                return;
            var parameters = execution.getBehavior().ownedParameter;
            int argument = 0;
            foreach (var parameter in parameters)
            {
                if (parameter.direction != ParameterDirectionKind.in_ && parameter.direction != ParameterDirectionKind.inout)
                    continue;
                if (argument < action.argument.Count)
                    execution.setParameterValue(new ParameterValue { parameter = parameter, values = takeTokens(action.argument[argument]) });
                argument++;
            }
            execution.execute();
            var outputs = execution.getOutputParameterValues();
            for (int i = 0; i < outputs.Count && i < action.result.Count; i++)
                putTokens(action.result[i], outputs[i].values);
            execution.destroy();
        }
    }

    /// <summary>Sends a signal instance made from the argument values to the simulation instance.</summary>
    public class SendSignalActionActivation : ActionActivation
    {
        public override void DoAction()
        {
            var action = (SendSignalAction)node;
            var signal = action.signal;
            var repository = activityRepository;
            if (signal == null || repository == null)
                return;
            var instance = new SignalInstance { type = signal };
            var parameters = new List<SignalParameter>();
            for (int i = 0; i < signal.ownedAttribute.Count && i < action.argument.Count; i++)
            {
                var attribute = signal.ownedAttribute[i];
                var values = takeTokens(action.argument[i]);
                instance.setFeatureValue(attribute, values, 0);
                parameters.Add(new SignalParameter
                {
                    Id = attribute.getXmiId(),
                    Name = attribute.name,
                    RuntimeValue = values.Count > 0 ? values[0].ToObject() : null
                });
            }
            SchedulingMQ.SendMessage(repository.ActivityContext.InstanceId, new SignalMessageEventArg
            {
                Sender = repository.ActivityId,
                Context = repository.ActivityContext.ContextId,
                Message = new SignalMessage
                {
                    Id = signal.getXmiId(),
                    Name = signal.name,
                    SendType = SignalSendType.Signal,
                    FormPort = action.onPort,
                    Parameters = parameters.ToArray(),
                    EventOccurrence = new SignalEventOccurrence { signalInstance = instance }
                }
            });
        }
    }

    /// <summary>Puts the value of its value specification on the result pin.</summary>
    public class ValueSpecificationActionActivation : ActionActivation
    {
        public override void DoAction()
        {
            var action = (ValueSpecificationAction)node;
            Value value = action.value switch
            {
                LiteralInteger i => new IntegerValue { value = i.value },
                LiteralReal r => new RealValue { value = r.value },
                LiteralBoolean b => new BooleanValue { value = b.value == true },
                LiteralString s => new StringValue { value = s.value },
                LiteralUnlimitedNatural u => new UnlimitedNaturalValue { value = u.value },
                _ => null
            };
            if (action.result != null)
                putToken(action.result, value);
        }
    }

    /// <summary>Puts a reference to the context object on the result pin.</summary>
    public class ReadSelfActionActivation : ActionActivation
    {
        public override void DoAction()
        {
            var action = (ReadSelfAction)node;
            if (action.result != null && getExecutionContext() != null)
                putToken(action.result, new Reference { referent = getExecutionContext() });
        }
    }

    /// <summary>An action on a structural feature: finds its association, links and positions.</summary>
    public abstract class StructuralFeatureActionActivation : ActionActivation
    {
        public Association getAssociation(StructuralFeature feature)
        {
            return (feature as Property)?.association;
        }

        /// <summary>The links of <paramref name="association"/> whose end opposite to <paramref name="end"/> holds <paramref name="oppositeValue"/>.</summary>
        public LinkList getMatchingLinks(Association association, StructuralFeature end, Value oppositeValue)
        {
            var oppositeEnd = getOppositeEnd(association, end);
            var links = new LinkList();
            var locus = getExecutionLocus();
            if (locus == null)
                return links;
            foreach (var link in locus.getLinks(association))
            {
                var values = link.getFeatureValue(oppositeEnd).values;
                if (values.Count > 0 && values[0].equals(oppositeValue))
                    links.Add(link);
            }
            return links;
        }

        /// <summary>The other end of a binary association.</summary>
        public Property getOppositeEnd(Association association, StructuralFeature end)
        {
            return association.memberEnd.Find(p => p != end);
        }

        /// <summary>The 1-based position of <paramref name="value"/> in <paramref name="list"/> from <paramref name="startAt"/>; 0 when absent.</summary>
        public int position(Value value, ValueList list, int startAt)
        {
            for (int i = Math.Max(startAt, 1); i <= list.Count; i++)
                if (list[i - 1].equals(value))
                    return i;
            return 0;
        }
    }

    public abstract class WriteStructuralFeatureActionActivation : StructuralFeatureActionActivation
    {
    }

    public class LinkList : List<Link>
    {
        public Link getValue(int i) => this[i];
    }
}

namespace Fuml.Semantics.Actions
{
    using Fuml.Semantics.Activities;
    using Fuml.Semantics.CommonBehavior;
    using Fuml.Syntax.Actions;
    using Fuml.Syntax.CommonBehavior;
    using MelveRel.Engine.SchedulingEngine.MQ;

    /// <summary>
    /// Waits for the event of its first trigger (signal, change or time): when enabled it is
    /// registered with the activity's repository and waiting; the repository marks it IsReadyRun
    /// when the event comes and runs it again, and then it offers its result. One without
    /// incoming edges waits for the next event again.
    /// </summary>
    public class AcceptEventActionActivation : ActionActivation
    {
        public bool IsReadyRun { get; set; }

        public bool waiting;

        /// <summary>The time event of the trigger gives an absolute time ("at"), not a delay.</summary>
        public bool IsAbsoluteTime
        {
            get
            {
                var action = (AcceptEventAction)node;
                return action.trigger.Count > 0 && action.trigger[0].eventModel is TimeEvent te && !te.isRelative;
            }
        }

        public override void AutoRun(ActivityNodeActivationList activations)
        {
            lock (sync)
            {
                if (terminated)
                    return;
                if (IsReadyRun)
                {
                    IsReadyRun = false;
                    waiting = false;
                    accept(activations);
                    return;
                }
                if (waiting || !IsAllIncomingEdgesTrue())
                    return;
                takeOfferedTokens();
                activityRepository?.Register(this, activations);
            }
        }

        private void accept(ActivityNodeActivationList activations)
        {
            notify(ExecuteState.Enter);
            var action = (AcceptEventAction)node;
            if (activityRepository?.EventOccurrence is SignalEventOccurrence occurrence && occurrence.signalInstance != null && action.result.Count > 0)
            {
                if (action.isUnmarshall)
                {
                    var attributes = occurrence.signalInstance.type?.ownedAttribute;
                    for (int i = 0; attributes != null && i < attributes.Count && i < action.result.Count; i++)
                        putTokens(action.result[i], occurrence.signalInstance.getFeatureValue(attributes[i]).values);
                }
                else
                {
                    putToken(action.result[0], occurrence.signalInstance);
                }
            }
            completeAction(activations);
            if (incomingEdges.Count == 0 && !terminated)
                activityRepository?.Register(this, activations);
        }
    }
}
