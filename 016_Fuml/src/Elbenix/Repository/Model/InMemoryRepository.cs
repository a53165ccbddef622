/*
 * Keeps, per simulation instance, what a loaded model and its runs share. InMemoryRepositoryManage
 * hands out one repository per JobContext instance id, the loader adds every assembled element to
 * it, and metaclass lookups are passed on to MetaModel. Elements are found by XMI id in a
 * dictionary, or by qualified name through a scan of all of them.
 */
using System.Collections.Concurrent;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// The model elements loaded for one simulation instance, the running activities (by
    /// "&lt;context id&gt;_&lt;activity id&gt;"), the parameter values of activities and how they
    /// run: in parallel (every step queued and paced by StepMilliseconds) or straight through.
    /// </summary>
    public class InMemoryRepository : IRepository
    {
        private readonly ConcurrentDictionary<string, IElement> elements = new ConcurrentDictionary<string, IElement>();
        private readonly ConcurrentDictionary<string, Dictionary<string, object>> activityParameters = new ConcurrentDictionary<string, Dictionary<string, object>>();

        public ConcurrentDictionary<string, ActivityMemoryRepository> Activities { get; } = new ConcurrentDictionary<string, ActivityMemoryRepository>();

        public bool IsParallelRunning { get; set; } = true;

        public int StepMilliseconds { get; set; } = 5;

        public void AddActivityMemoryRepository(string key, ActivityMemoryRepository repository)
        {
            Activities[key] = repository;
        }

        public bool TryGetActivityMemoryRepository(string key, out ActivityMemoryRepository repository)
        {
            return Activities.TryGetValue(key, out repository);
        }

        public void AddElement(Fuml.Syntax.CommonStructure.Element element)
        {
            // An element without an XMI id is not stored; a later element with the same id
            // replaces the earlier wrapper.
            if (element?.getXmiId() != null)
                elements[element.getXmiId()] = new Element(element);
        }

        public IElement FindElementByQualifiedName(string qualifiedName)
        {
            // Linear scan over every stored element; elements that are not NamedElements never
            // match, and among equal qualified names whichever the dictionary enumerates first is
            // returned.
            return qualifiedName == null ? null : elements.Values.FirstOrDefault(e => (e.getDelegate() as Fuml.Syntax.CommonStructure.NamedElement)?.qualifiedName == qualifiedName);
        }

        public string GetJavaPackageNameForClass(IClassifier classifier)
        {
            return MetaModel.FindType(classifier?.getName())?.Namespace;
        }

        public IClass_ GetClassifierByQualifiedName(string qualifiedName)
        {
            // Only the last segment after '.' or ':' counts, so "UML.Activities.Activity" and
            // "uml:Activity" both ask MetaModel for "Activity"; a null name short-circuits to
            // null.
            return MetaModel.GetClass(qualifiedName?.Split('.', ':').Last());
        }

        public IElement GetElementById(string id)
        {
            return id != null && elements.TryGetValue(id, out var element) ? element : null;
        }

        /// <summary>The parameter values of an activity by parameter name (the stored dictionary itself).</summary>
        public Dictionary<string, object> GetActivityParameters(string activityId)
        {
            // A null id shares the empty-string entry. The dictionary itself is not thread-safe,
            // so writers lock it as SetActivityParameter does.
            return activityParameters.GetOrAdd(activityId ?? string.Empty, _ => new Dictionary<string, object>());
        }

        public void SetActivityParameter(string activityId, string name, object value)
        {
            var parameters = GetActivityParameters(activityId);
            // Steps may run in parallel, so writes to the shared per-activity dictionary are
            // serialized on that dictionary.
            lock (parameters)
                parameters[name] = value;
        }

        public void ClearActivityParameters(string activityId)
        {
            // Drops the whole dictionary; a caller still holding the old one keeps it, and the
            // next GetActivityParameters starts an empty one.
            activityParameters.TryRemove(activityId ?? string.Empty, out _);
        }
    }

    /// <summary>One repository per simulation instance.</summary>
    public static class InMemoryRepositoryManage
    {
        private static readonly ConcurrentDictionary<string, InMemoryRepository> repositories = new ConcurrentDictionary<string, InMemoryRepository>();

        public static InMemoryRepository GetInMemoryRepository(JobContext context)
        {
            // A null context or instance id maps to the empty-string key, so all such callers
            // share one repository.
            return repositories.GetOrAdd(context?.InstanceId ?? string.Empty, _ => new InMemoryRepository());
        }

        public static void Clear()
        {
            repositories.Clear();
        }
    }

    /// <summary>A loaded model element as the repository hands it out.</summary>
    public class Element : IElement
    {
        private readonly Fuml.Syntax.CommonStructure.Element element;

        public Element(Fuml.Syntax.CommonStructure.Element element)
        {
            this.element = element;
        }

        public Fuml.Syntax.CommonStructure.Element getDelegate()
        {
            return element;
        }
    }
}
