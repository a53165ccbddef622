using Fuml.Semantics.CommonBehavior;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Syntax.CommonBehavior;

namespace Fuml.Semantics.Loci
{
    /// <summary>Where executions run: the objects and links that exist, and the factory of executions.</summary>
    public class Locus
    {
        public ExecutionFactory factory;
        public List<ExtensionalValue> extensionalValues = new List<ExtensionalValue>();

        public Locus(ExecutionFactory factory)
        {
            this.factory = factory;
            factory.locus = this;
        }

        public void add(ExtensionalValue value)
        {
            lock (extensionalValues)
            {
                value.locus = this;
                extensionalValues.Add(value);
            }
        }

        public void remove(ExtensionalValue value)
        {
            lock (extensionalValues)
            {
                extensionalValues.Remove(value);
                value.locus = null;
            }
        }

        /// <summary>The links of <paramref name="association"/> that exist here.</summary>
        public List<Link> getLinks(Fuml.Syntax.StructuredClassifiers.Association association)
        {
            lock (extensionalValues)
                return extensionalValues.OfType<Link>().Where(l => l.type == association).ToList();
        }
    }

    /// <summary>Chooses one of several alternatives (1-based).</summary>
    public abstract class ChoiceStrategy
    {
        public abstract int choose(int size);
    }

    /// <summary>
    /// Makes executions of behaviors and the semantic visitors of syntax elements; also holds the
    /// strategies (by name) and the implementations of primitive behaviors.
    /// </summary>
    public abstract class ExecutionFactory
    {
        public Locus locus;
        private readonly List<OpaqueBehaviorExecution> primitiveBehaviorPrototypes = new List<OpaqueBehaviorExecution>();
        private readonly Dictionary<string, ChoiceStrategy> strategies = new Dictionary<string, ChoiceStrategy>();

        /// <summary>A new execution of <paramref name="behavior"/> at this locus, for <paramref name="context"/>.</summary>
        public Execution createExecution(Behavior behavior, Object_ context)
        {
            Execution execution;
            if (behavior is OpaqueBehavior opaque)
            {
                // Only opaque behaviors with a registered implementation can execute.
                var prototype = primitiveBehaviorPrototypes.Find(p => p.types.Contains(opaque));
                if (prototype == null)
                    return null;
                execution = (Execution)prototype.copy();
            }
            else
            {
                execution = (Execution)instantiateVisitor(behavior);
            }
            execution.types.Add(behavior);
            execution.context = context ?? execution;
            locus.add(execution);
            return execution;
        }

        /// <summary>The semantic visitor (execution or activation) of a syntax element.</summary>
        public abstract object instantiateVisitor(Fuml.Syntax.CommonStructure.Element element);

        public void addPrimitiveBehaviorPrototype(OpaqueBehaviorExecution execution)
        {
            primitiveBehaviorPrototypes.Add(execution);
        }

        public void setStrategy(string name, ChoiceStrategy strategy)
        {
            strategies[name] = strategy;
        }

        public ChoiceStrategy getStrategy(string name)
        {
            return strategies.TryGetValue(name, out var strategy) ? strategy : null;
        }
    }
}

namespace Fuml.Semantics.Loci.LociL1
{
    /// <summary>Always chooses the first alternative.</summary>
    public class FirstChoiceStrategy : ChoiceStrategy
    {
        public override int choose(int size) => 1;
    }
}
