using System.Collections.Concurrent;
using Fuml.Semantics.Loci;
using Fuml.Semantics.Loci.LociL1;
using Fuml.Semantics.Loci.LociL3;
using Fuml.Syntax.Activities;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.SimpleClassifiers;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace Fuml.Elbenix.Environment
{
    /// <summary>
    /// What the models of one simulation instance run in: the locus of their executions, the
    /// behaviors loaded (found by "&lt;xmi id&gt;_&lt;name&gt;" or by name) and the primitive types.
    /// </summary>
    public class Environment
    {
        /// <summary>Loading reports every failure at once instead of trying the next way (debugging).</summary>
        public static bool DebugModel { get; set; }

        private readonly ConcurrentDictionary<string, Behavior> behaviors = new ConcurrentDictionary<string, Behavior>();
        private readonly ConcurrentDictionary<string, FumlObject> elements = new ConcurrentDictionary<string, FumlObject>();
        private readonly PrimitiveType integerType = Primitive("Integer");
        private readonly PrimitiveType stringType = Primitive("String");
        private readonly PrimitiveType booleanType = Primitive("Boolean");
        private readonly PrimitiveType realType = Primitive("Real");
        private readonly PrimitiveType unlimitedNaturalType = Primitive("UnlimitedNatural");

        public Locus locus { get; }

        public Environment()
        {
            locus = new Locus(new ExecutionFactoryL3());
            locus.factory.setStrategy("choice", new FirstChoiceStrategy());
        }

        private static PrimitiveType Primitive(string name)
        {
            var type = new PrimitiveType();
            type.setName(name);
            type.setXmiId(name);
            return type;
        }

        /// <summary>Makes a loaded element known; behaviors can then be found.</summary>
        public void addElement(Element element)
        {
            if (element?.getXmiId() != null)
                elements[element.getXmiId()] = element;
            if (element is Behavior behavior)
            {
                behaviors[behavior.getXmiId() + "_" + behavior.name] = behavior;
                if (!string.IsNullOrEmpty(behavior.name))
                    behaviors[behavior.name] = behavior;
            }
        }

        public Behavior findBehavior(string key)
        {
            return key != null && behaviors.TryGetValue(key, out var behavior) ? behavior : null;
        }

        /// <summary>The loaded element, or primitive type, of this XMI id; null when there is none.</summary>
        public FumlObject findElementById(string id)
        {
            if (id == null)
                return null;
            if (elements.TryGetValue(id, out var element))
                return element;
            return new[] { integerType, stringType, booleanType, realType, unlimitedNaturalType }.FirstOrDefault(t => t.getXmiId() == id);
        }

        public PrimitiveType getInteger() => integerType;

        public PrimitiveType getString() => stringType;

        public PrimitiveType getBoolean() => booleanType;

        public PrimitiveType getReal() => realType;

        public PrimitiveType getUnlimitedNatural() => unlimitedNaturalType;
    }

    /// <summary>One environment per simulation instance.</summary>
    public static class EnvironmentManager
    {
        private static readonly ConcurrentDictionary<string, Environment> environments = new ConcurrentDictionary<string, Environment>();

        public static Environment GetEnvironment(JobContext context)
        {
            return environments.GetOrAdd(context?.InstanceId ?? string.Empty, _ => new Environment());
        }

        public static void Clear()
        {
            environments.Clear();
        }
    }

    /// <summary>Runs activities at the locus of an environment.</summary>
    public class ExecutionEnvironment
    {
        private readonly Environment environment;

        public ExecutionEnvironment(Environment environment)
        {
            this.environment = environment;
        }

        /// <summary>Executes <paramref name="activity"/> and returns when it is done.</summary>
        public void execute(Activity activity)
        {
            var execution = environment.locus.factory.createExecution(activity, null);
            execution.execute();
            execution.destroy();
        }
    }
}
