using Fuml.Syntax.Classification;
using Fuml.Syntax.StructuredClassifiers;

namespace Fuml.Syntax.CommonBehavior
{
    /// <summary>
    /// A classifier that has behaviors: one of them may be its classifier behavior, started when
    /// an instance starts.
    /// </summary>
    public abstract class BehavioredClassifier : Classifier
    {
        public BehaviorList ownedBehavior = new BehaviorList();
        public Behavior classifierBehavior = null;

        public void addOwnedBehavior(Behavior ownedBehavior)
        {
            addOwnedMember(ownedBehavior);
            this.ownedBehavior.addValue(ownedBehavior);
        }

        public void setClassifierBehavior(Behavior classifierBehavior)
        {
            this.classifierBehavior = classifierBehavior;
        }
    }

    /// <summary>
    /// A behavior (activity, state machine, opaque behavior): a class whose instances are its
    /// executions, with parameters, the feature it implements and the classifier it runs for.
    /// </summary>
    public abstract class Behavior : Class_
    {
        public bool isReentrant = true;
        public BehavioralFeature specification = null;
        public ParameterList ownedParameter = new ParameterList();
        public BehavioredClassifier context = null;

        public void setIsReentrant(bool isReentrant)
        {
            this.isReentrant = isReentrant;
        }

        public void setSpecification(BehavioralFeature specification)
        {
            specification?.addMethod(this);
        }

        public void _setSpecification(BehavioralFeature specification)
        {
            this.specification = specification;
        }

        public void addOwnedParameter(Parameter ownedParameter)
        {
            addOwnedMember(ownedParameter);
            this.ownedParameter.addValue(ownedParameter);
        }

        public void _setContext(BehavioredClassifier context)
        {
            this.context = context;
        }
    }

    /// <summary>A behavior given as text in some language.</summary>
    public class OpaqueBehavior : Behavior
    {
        public List<string> body = new List<string>();
        public List<string> language = new List<string>();

        public void addBody(string body)
        {
            this.body.Add(body);
        }

        public void addLanguage(string language)
        {
            this.language.Add(language);
        }
    }

    public class BehaviorList : List<Behavior>
    {
        public Behavior getValue(int i) => this[i];

        public void addValue(Behavior v) => Add(v);
    }
}
