using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class Operation : ParameterableElement
    {
        /// 
        /// If true, it indicates that the execution semantics of the operation is abstract.
        /// 
        public bool isAbstract = false;

        public List<Behavior> method = new List<Behavior>();


        /// <summary>
        /// name starts as an empty string rather than null, so readers need no null check unless
        /// setName(null) is called.
        /// </summary>
        public string name = "";

        /// 
        /// Specifies the optional Constraint representing the body of the Operation.
        /// They effectively augment the ownedRule Constraints, adding the additional semantics of ownership and redefinability.
        /// 
        public Constraint bodyCondition = null;

        /// <summary>
        /// Until setConcurrency is called this holds the CallConcurrencyKind member with value 0.
        /// </summary>
        public CallConcurrencyKind concurrency;
        /// 
        /// Specifies the Class that owns this Operation.
        /// 
        [OutputRemark(false)]
        public Class_ class_ = null;

        /// <summary>
        /// This is a single signature, whereas Classifier keeps a list of
        /// RedefinableTemplateSignature.
        /// </summary>
        public TemplateSignature ownedTemplateSignature = null;

        public List<TemplateBinding> templateBinding = new List<TemplateBinding>();

        /// 
        /// Specifies the DataType that owns this Operation.
        /// 
        [OutputRemark(false)]
        public DataType datatype = null;

        /// 
        /// Specifies the Interface that owns this Operation.
        /// 
        [OutputRemark(false)]
        public Interface_ interface_ = null;

        /// 
        /// Specifies whether the return parameter is ordered or not.
        /// This information is derived from the return result for this Operation.
        /// 
        [OutputRemark(false)]
        public bool isOrdered = false;

        /// 
        /// Specifies whether an execution of the BehavioralFeature leaves the state of the system unchanged (isQuery=true) 
        /// or whether side effects may occur (isQuery=false).
        /// 
        public bool isQuery = false;

        /// 
        /// Specifies whether the return parameter is unique or not.
        /// This information is derived from the return result for this Operation. 
        /// 
        [OutputRemark(false)]
        public bool isUnique = true;

        /// 
        /// Specifies the lower multiplicity of the return parameter.
        /// This information is derived from the return result for this Operation.
        /// 
        [OutputRemark(false)]
        public int lower = 0;

        /// 
        /// The parameters owned by this Operation.
        /// 
        public List<Parameter> ownedParameter = new List<Parameter>();

        public List<Constraint> ownedRule = new List<Constraint>();

        /// 
        /// Specifies a list of properties that must be fulfilled after the execution of this Operation.
        /// 
        public List<Constraint> postcondition = new List<Constraint>();

        /// 
        /// Specifies a list of properties that must be fulfilled before the execution of this Operation. 
        /// 
        public List<Constraint> precondition = new List<Constraint>();

        /// 
        /// Specifies a list of types representing exceptions that may be raised during an invocation of this Operation.
        /// 
        public List<Type> raisedException = new List<Type>();

        /// 
        /// Operations can be redefined in generalizing Classes. A redefining Operation is consistent with a redefined
        /// Operation in that it has:
        /// (i) the same number of possibly type conforming ownedParameters
        /// (ii) corresponding return results, if any are compatible.
        /// In addition, the redefining operation may have different preconditions and postconditions.
        /// 
        public List<Operation> redefinedOperation = new List<Operation>();
        /// <summary>
        /// This is paired with OperationTemplateParameter.parameteredElement. setTemplateParameter
        /// does not set that end, so link both.
        /// </summary>
        [OutputRemark(false)]
        public OperationTemplateParameter templateParameter=null;

        /// 
        /// Represents the return result of the Operation.
        /// This information is derived from the return result for this Operation.
        /// 
        public Type type = null;

        /// 
        /// Specifies the upper multiplicity of the return parameter.
        /// This information is derived from the return result for this Operation.
        /// 
        [OutputRemark(false)]
        public UnlimitedNatural upper = null;

        public void setName(string name)
        {
            this.name = name;
        }
        public void setConcurrency(CallConcurrencyKind kind)
        {
            concurrency = kind;
        }

        public void setIsAbstract(bool isAbstract)
        {
            this.isAbstract = isAbstract;
        }

        /// <summary>
        /// The method is virtual. Operation has no setMethod, so behaviors are only appended. Null
        /// and duplicates are kept.
        /// </summary>
        public virtual void addMethod(Behavior behavior)
        {
            method.Add(behavior);
        }

        
        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }

        
        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }
        
        public void setOwnedTemplateSignature(TemplateSignature template)
        {
            ownedTemplateSignature = template;
        }

        
        public void addTemplateBinding(TemplateBinding binding)
        {
            templateBinding.Add(binding);
        }

        
        public void setTemplateBinding(List<TemplateBinding> bindings)
        {
            templateBinding = bindings;
        }

        
        public void setBodyCondition(Constraint constraint)
        {
            bodyCondition = constraint;
        }


        /// <summary>
        /// class_, datatype and interface_ are separate owner links. Setting one does not clear the
        /// others, so several can be non-null at once.
        /// </summary>
        public void setClass(Class_ class_)
        {
            this.class_ = class_;
        }


        public void setDatatype(DataType type)
        {
            datatype = type;
        }


        public void setInterface(Interface_ inter)
        {
            interface_ = inter;
        }


        /// <summary>
        /// isOrdered, isUnique, lower, type and upper are plain fields. Nothing here reads them
        /// from the return Parameter in ownedParameter, so they must be set together with it. The
        /// starting values are isOrdered false, isUnique true, lower 0, and type and upper null.
        /// </summary>
        public void setIsOrdered(bool order)
        {
            isOrdered = order;
        }


        public void setIsQuery(bool isQuery)
        {
            this.isQuery = isQuery;
        }


        public void setIsUnique(bool unique)
        {
            isUnique = unique;
        }


        public void addOwnedParameter(Parameter ownedParameter)
        {
            this.ownedParameter.Add(ownedParameter);
        }


        /// <summary>
        /// The caller's list is stored by reference. Passing null makes later addOwnedParameter
        /// calls throw.
        /// </summary>
        public void setOwnedParameter(List<Parameter> parameters)
        {
            ownedParameter = parameters;
        }


        /// <summary>
        /// Postconditions and preconditions are kept apart from ownedRule. Adding one here does not
        /// add it to ownedRule.
        /// </summary>
        public void addPostcondition(Constraint constraint)
        {
            postcondition.Add(constraint);
        }


        public void setPostcondition(List<Constraint> constraints)
        {
            postcondition = constraints;
        }

        public void addPrecondition(Constraint constraint)
        {
            precondition.Add(constraint);
        }


        public void setPrecondition(List<Constraint> constraints)
        {
            precondition = constraints;
        }


        /// <summary>
        /// raisedException here is a List&lt;Type&gt;, whereas BehavioralFeature keeps a single
        /// Type. Duplicates are kept.
        /// </summary>
        public void addRaisedException(Type type)
        {
            raisedException.Add(type);
        }


        public void setRaisedException(List<Type> types)
        {
            raisedException = types;
        }


        /// <summary>
        /// This makes no consistency check against the redefined Operation's parameters or return
        /// result. The given Operation is simply appended.
        /// </summary>
        public void addRedefinedOperation(Operation redefinedOperation)
        {
            this.redefinedOperation.Add(redefinedOperation);
        }


        public void setRedefinedOperation(List<Operation> operations)
        {
            redefinedOperation = operations;
        }


        public void setTemplateParameter(OperationTemplateParameter templateParameter)
        {
            this.templateParameter = templateParameter;
        }


        public void setType(Type type)
        {
            this.type = type;
        }


        /// <summary>
        /// upper starts null until a value is given here. Passing null resets it to that state.
        /// </summary>
        public void setUpper(UnlimitedNatural unlimited)
        {
            upper = unlimited;
        }
    }

    /// <summary>
    /// Same index rules as ClassifierList: addValue(i, v) allows i == Count, while getValue,
    /// setValue and removeValue need i &lt; Count.
    /// </summary>
    public class OperationList : List<Operation>
    {
        public OperationList() : base()
        {
        }

        public Operation getValue(int i)
        {
            return this[i];
        }

        public void addValue(Operation v)
        {
            this.Add(v);
        }

        public void addValue(int i, Operation v)
        {
            this.Insert(i, v);
        }

        public void setValue(int i, Operation v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            this.RemoveAt(i);
        }
    }
}
