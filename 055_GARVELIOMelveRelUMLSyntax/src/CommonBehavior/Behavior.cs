using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    /// <summary>
    /// Behavior is a Class_ with parameters and conditions. Context, specification and
    /// redefinedBehavior setters are virtual so subtypes can add work; context is
    /// OutputRemark(false).
    /// </summary>
    public abstract class Behavior : StructuredClassifiers.Class_
    {
        [OutputRemark(false)]
        public BehavioredClassifier context = null;
        /// <summary>
        /// Reentrant by default.
        /// </summary>
        public bool isReentrant = true;
        public List<Parameter> ownedParameter = new List<Parameter>();
        [OutputRemark(false)]
        public List<ParameterSet> ownedParameterSet = new List<ParameterSet>();
        public List<Constraint> precondition = new List<Constraint>();
        public List<Constraint> postcondition = new List<Constraint>();
        public BehavioralFeature specification = null;
        public Behavior redefinedBehavior = null;

        protected Behavior()
        {
        }

        /// <summary>
        /// Does not add this behavior to the classifier's ownedBehavior.
        /// </summary>
        public virtual void setContext(BehavioredClassifier context)
        {
            this.context = context;
        }

        // Add a parameter to the list of owned parameters
        public void addOwnedParameter(Parameter ownedParameter)
        {
            this.ownedParameter.Add(ownedParameter);
        }

        // Set all the parameters at once
        public void setOwnedParameter(List<Parameter> parameters)
        {
            // Stores the caller's list; null makes a later addOwnedParameter throw.
            this.ownedParameter = parameters;
        }

        // Add a parameter set to the list of owned parameter sets
        public void addOwnedParameterSet(ParameterSet parameter)
        {
            this.ownedParameterSet.Add(parameter);
        }

        // Set all the parameter sets at once
        public void setOwnedParameterSet(List<ParameterSet> parameterSets)
        {
            this.ownedParameterSet = parameterSets;
        }

        // Add a constraint to the list of preconditions
        public void addPrecondition(Constraint constraint)
        {
            this.precondition.Add(constraint);
        }

        // Set all the preconditions at once
        public void setPrecondition(List<Constraint> constraints)
        {
            this.precondition = constraints;
        }

        // Add a constraint to the list of postconditions
        public void addPostcondition(Constraint constraint)
        {
            this.postcondition.Add(constraint);
        }

        // Set all the postconditions at once
        public void setPostcondition(List<Constraint> constraints)
        {
            this.postcondition = constraints;
        }

        // Set the behavioral feature that this behavior specifies
        public virtual void setSpecification(BehavioralFeature specification)
        {
            // Does not link the feature back to this behavior.
            this.specification = specification;
        }

        // Set the behavior that this behavior redefines
        public virtual void setRedefinedBehavior(Behavior behavior)
        {
            // No check against cycles or redefining itself.
            this.redefinedBehavior = behavior;
        }
    }
}
