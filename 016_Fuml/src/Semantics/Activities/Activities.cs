using Fuml.Elbenix.Repository.Model;
using Fuml.Semantics.CommonBehavior;
using Fuml.Semantics.Loci;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.Values;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Activities;
using Fuml.Syntax.Classification;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace Fuml.Semantics.Activities
{
    /// <summary>A token: an object token carries a value, a control token none.</summary>
    public class Token
    {
        public Value value;

        public bool isControl => value == null;
    }

    /// <summary>
    /// An edge of a running activity. Its source offers tokens (running); when they have passed
    /// the edge (guard held, target reached) the edge is IsRunned until its target takes them.
    /// IsDecisionChosen means the edge was already chosen, so its guard is not evaluated again.
    /// </summary>
    public class ActivityEdgeInstance
    {
        private readonly List<Token> offers = new List<Token>();

        public ActivityEdge edge;
        public ActivityNodeActivation source;
        public ActivityNodeActivation target;
        public bool running;
        public bool IsRunned;
        public bool IsDecisionChosen;

        public void sendOffer(IEnumerable<Token> tokens)
        {
            lock (offers)
            {
                offers.AddRange(tokens);
                running = true;
            }
        }

        /// <summary>Takes the tokens that passed the edge and makes it wait for the next offer.</summary>
        public List<Token> takeOfferedTokens()
        {
            lock (offers)
            {
                var tokens = new List<Token>(offers);
                offers.Clear();
                IsRunned = false;
                return tokens;
            }
        }
    }

    public class ActivityNodeActivationList : List<ActivityNodeActivation>
    {
        public ActivityNodeActivation getValue(int i) => this[i];

        public void addValue(ActivityNodeActivation v) => Add(v);

        public ActivityNodeActivation getNodeActivation(ActivityNode node) => Find(a => a.node == node);
    }

    /// <summary>
    /// The run-time counterpart of an activity node. AutoRun fires the node when it is ready:
    /// it takes the tokens that passed its incoming edges, does its work (fire) and offers tokens
    /// on its outgoing edges. In parallel running every offer is a queued step of the activity's
    /// repository; otherwise it is followed at once.
    /// </summary>
    public abstract class ActivityNodeActivation
    {
        public ActivityNode node;
        public ActivityExecution group;
        public List<ActivityEdgeInstance> incomingEdges = new List<ActivityEdgeInstance>();
        public List<ActivityEdgeInstance> outgoingEdges = new List<ActivityEdgeInstance>();
        public List<Token> heldTokens = new List<Token>();
        public bool terminated;
        protected readonly object sync = new object();

        public string getXmiId() => node?.getXmiId();

        public ActivityMemoryRepository activityRepository => group?.Repository;

        protected JobContext Context => group?.Context;

        public virtual bool IsAllIncomingEdgesTrue() => incomingEdges.TrueForAll(e => e.IsRunned);

        public virtual bool IsAllInputPinsTrue() => true;

        /// <summary>Whether the node can fire now; by default when tokens passed every incoming edge.</summary>
        public virtual bool isReady() => incomingEdges.Count == 0 || IsAllIncomingEdgesTrue();

        public virtual void AutoRun(ActivityNodeActivationList activations)
        {
            lock (sync)
            {
                if (terminated || !isReady())
                    return;
                fire(takeOfferedTokens(), activations);
            }
        }

        /// <summary>Takes the tokens of every incoming edge they have passed.</summary>
        protected List<Token> takeOfferedTokens()
        {
            var tokens = new List<Token>();
            foreach (var edge in incomingEdges)
                if (edge.IsRunned)
                    tokens.AddRange(edge.takeOfferedTokens());
            return tokens;
        }

        /// <summary>Does the node's work with the tokens it took; by default passes them on.</summary>
        protected virtual void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            sendOffers(incomingTokens, activations);
        }

        /// <summary>Offers <paramref name="tokens"/> (a control token when none) on every outgoing edge.</summary>
        public void sendOffers(List<Token> tokens, ActivityNodeActivationList activations)
        {
            if (tokens.Count == 0)
                tokens = new List<Token> { new Token() };
            foreach (var edge in outgoingEdges)
            {
                // A control flow passes control only; an object flow only values.
                var passed = edge.edge is ObjectFlow ? tokens.FindAll(t => !t.isControl) : tokens.FindAll(t => t.isControl);
                if (edge.edge is ControlFlow && passed.Count == 0)
                    passed.Add(new Token());
                if (passed.Count == 0)
                    continue;
                edge.sendOffer(passed);
                var task = new TriggerEventTask(edge, activations, Context);
                var repository = activityRepository;
                if (repository != null && InMemoryRepositoryManage.GetInMemoryRepository(Context).IsParallelRunning)
                    repository.PushTask(task);
                else
                    task.TriggerNext();
            }
        }

        /// <summary>Tells the scheduler that the node is entered or left (for animation and tracing).</summary>
        protected void notify(ExecuteState state)
        {
            if (Context == null)
                return;
            SchedulingMQ.SendMessage(Context.InstanceId, new ExecuteMessageEventArg
            {
                Context = Context.ContextId,
                State = state,
                Sender = node?.activity?.getXmiId(),
                Message = new ExecuteMessage { Id = getXmiId() }
            });
        }

        public virtual void terminate()
        {
            terminated = true;
        }
    }

    public class InitialNodeActivation : ActivityNodeActivation
    {
    }

    public class ForkNodeActivation : ActivityNodeActivation
    {
    }

    /// <summary>Fires when tokens passed all incoming edges; passes one control token or the object tokens.</summary>
    public class JoinNodeActivation : ActivityNodeActivation
    {
        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            sendOffers(incomingTokens.FindAll(t => !t.isControl), activations);
        }
    }

    /// <summary>Fires for each arrival on any incoming edge.</summary>
    public class MergeNodeActivation : ActivityNodeActivation
    {
        public override bool isReady() => incomingEdges.Count == 0 || incomingEdges.Exists(e => e.IsRunned);
    }

    /// <summary>
    /// Fires for each arrival on any incoming edge and offers to every outgoing edge; the guards
    /// of the edges decide which way the tokens go. A single outgoing edge is chosen outright.
    /// </summary>
    public class DecisionNodeActivation : ActivityNodeActivation
    {
        public override bool isReady() => incomingEdges.Count == 0 || incomingEdges.Exists(e => e.IsRunned);

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            if (outgoingEdges.Count == 1)
                outgoingEdges[0].IsDecisionChosen = true;
            sendOffers(incomingTokens, activations);
        }
    }

    /// <summary>Ends the flow that reaches it.</summary>
    public class FlowFinalNodeActivation : ActivityNodeActivation
    {
        public override bool isReady() => incomingEdges.Exists(e => e.IsRunned);

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            notify(ExecuteState.Enter);
        }
    }

    /// <summary>Ends the whole activity: no node fires any more.</summary>
    public class ActivityFinalNodeActivation : ActivityNodeActivation
    {
        public override bool isReady() => incomingEdges.Exists(e => e.IsRunned);

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            notify(ExecuteState.Enter);
            group?.terminate();
            activityRepository?.ClearWaiting();
        }
    }

    /// <summary>A node holding object tokens (central buffer, data store, activity parameter node).</summary>
    public class ObjectNodeActivation : ActivityNodeActivation
    {
        public override bool isReady() => incomingEdges.Exists(e => e.IsRunned) || (incomingEdges.Count == 0 && heldTokens.Count > 0);

        protected override void fire(List<Token> incomingTokens, ActivityNodeActivationList activations)
        {
            heldTokens.AddRange(incomingTokens.FindAll(t => !t.isControl));
            if (outgoingEdges.Count == 0)
                return;
            var tokens = new List<Token>(heldTokens);
            heldTokens.Clear();
            sendOffers(tokens, activations);
        }
    }

    /// <summary>
    /// An activity parameter node: an input one starts with the parameter's values, an output one
    /// keeps the tokens that reach it as the parameter's values.
    /// </summary>
    public class ActivityParameterNodeActivation : ObjectNodeActivation
    {
    }

    public class CentralBufferNodeActivation : ObjectNodeActivation
    {
    }

    /// <summary>
    /// An execution of an activity: makes the activations of its nodes and edges, starts the nodes
    /// that need no token, and runs the activity's repository queue until the activity is done.
    /// </summary>
    public class ActivityExecution : Execution
    {
        public ActivityNodeActivationList activations = new ActivityNodeActivationList();

        public ActivityMemoryRepository Repository { get; private set; }

        public JobContext Context { get; private set; }

        public override void execute()
        {
            var activity = (Activity)getBehavior();
            Context = activity.ExecuteContext ?? new JobContext();
            var repositories = InMemoryRepositoryManage.GetInMemoryRepository(Context);
            string key = Context.ContextId + "_" + activity.getXmiId();
            if (!repositories.TryGetActivityMemoryRepository(key, out var repository))
            {
                repository = new ActivityMemoryRepository(activity.getXmiId(), Context);
                repositories.AddActivityMemoryRepository(key, repository);
                repository.Start();
            }
            Repository = repository;

            var factory = locus.factory;
            foreach (var node in activity.node)
            {
                var activation = addActivation(factory, node);
                if (node is AdAction action && activation is Fuml.Semantics.Actions.ActionActivation actionActivation)
                {
                    foreach (var pin in action.input.Cast<Pin>().Concat(action.output))
                    {
                        if (addActivation(factory, pin) is Fuml.Semantics.Actions.PinActivation pinActivation)
                        {
                            pinActivation.actionActivation = actionActivation;
                            actionActivation.pinActivations.Add(pinActivation);
                        }
                    }
                }
            }
            foreach (var edge in activity.edge)
            {
                var source = activations.getNodeActivation(edge.source);
                var target = activations.getNodeActivation(edge.target);
                if (source == null || target == null)
                    continue;
                var instance = new ActivityEdgeInstance { edge = edge, source = source, target = target };
                source.outgoingEdges.Add(instance);
                target.incomingEdges.Add(instance);
            }

            var parameters = repositories.GetActivityParameters(activity.getXmiId());
            foreach (var activation in activations.OfType<ActivityParameterNodeActivation>())
            {
                var parameter = ((ActivityParameterNode)activation.node).parameter;
                if (parameter == null || (parameter.direction != ParameterDirectionKind.in_ && parameter.direction != ParameterDirectionKind.inout))
                    continue;
                var values = getParameterValue(parameter)?.values;
                if (values == null && parameters.TryGetValue(parameter.name, out var value))
                    values = new ValueList { ValueOf(value) };
                foreach (var v in values ?? new ValueList())
                    activation.heldTokens.Add(new Token { value = v });
            }

            repository.isFirst = true;
            foreach (var activation in activations)
            {
                if (activation.incomingEdges.Count > 0 || activation is Fuml.Semantics.Actions.PinActivation || activation.node is Pin)
                    continue;
                if (activation is ActivityParameterNodeActivation && activation.heldTokens.Count == 0)
                    continue;
                if (activation is Fuml.Semantics.Actions.ActionActivation a && !a.IsAllInputPinsTrue())
                    continue;
                repository.PushTask(new TriggerEventTask(activation, activations, Context));
            }
            repository.isFirst = false;
            repository.WaitAndExcuteQueue();

            collectOutputs(activity);
        }

        private ActivityNodeActivation addActivation(ExecutionFactory factory, ActivityNode node)
        {
            if (!(factory.instantiateVisitor(node) is ActivityNodeActivation activation))
                return null;
            activation.node = node;
            activation.group = this;
            activations.Add(activation);
            return activation;
        }

        /// <summary>Stops every node: an activity final node was reached.</summary>
        public void terminate()
        {
            foreach (var activation in activations)
                activation.terminate();
        }

        private void collectOutputs(Activity activity)
        {
            foreach (var activation in activations.OfType<ActivityParameterNodeActivation>())
            {
                var parameter = ((ActivityParameterNode)activation.node).parameter;
                if (parameter == null || parameter.direction == ParameterDirectionKind.in_)
                    continue;
                var values = new ValueList();
                values.AddRange(activation.heldTokens.Where(t => !t.isControl).Select(t => t.value));
                setParameterValue(new ParameterValue { parameter = parameter, values = values });
            }
            activity.OutputParameterValues = getOutputParameterValues();
        }

        /// <summary>The value of a plain CLR value (int, double, string, bool).</summary>
        public static Value ValueOf(object value)
        {
            switch (value)
            {
                case Value v: return v;
                case int i: return new IntegerValue { value = i };
                case long l: return new IntegerValue { value = (int)l };
                case double d: return new RealValue { value = d };
                case float f: return new RealValue { value = f };
                case bool b: return new BooleanValue { value = b };
                default: return new StringValue { value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "" };
            }
        }

        public override Value copy()
        {
            var copy = new ActivityExecution();
            copyExecutionTo(copy);
            return copy;
        }
    }
}
