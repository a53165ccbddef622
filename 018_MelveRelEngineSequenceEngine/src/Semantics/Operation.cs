/*
 * Element describing one operation: concurrency, parameters, pre- and postconditions, body
 * condition, raised exception types, redefined operations, methods, rules and result type. Because
 * it derives from Element rather than NamedElement, it carries its own name field and setName. Add
 * methods append to lists; set methods swap in the caller's list by reference, so later edits to
 * that list show up here and a null list makes the next add throw.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class Operation:Element
{
    public Constraint bodyCondition = null;
    /// <summary>
    /// Left unset this holds sequential, the zero member of CallConcurrencyKind.
    /// </summary>
    public CallConcurrencyKind concurrency;
    public List<Parameter> ownedParameter= new List<Parameter>();

    public List<Constraint> postcondition= new List<Constraint>();
    public List<Constraint> precondition= new List<Constraint>();
    /// <summary>
    /// Holds System.Type objects rather than model elements, as does type below, unlike
    /// TypedElement's NamedElement type.
    /// </summary>
    public List<System.Type> raisedException= new List<System.Type>();
    public List<Operation> redefinedOperation= new List<Operation>();
    public System.Type type = null;
    public bool isAbstract= false;
    public List<Behavior> method= new List<Behavior>();
    public List<Constraint> ownedRule= new List<Constraint>();
    public string name= "";

    public void setName(string name)
    {
        this.name = name;
    }

    public void setConcurrency(CallConcurrencyKind kind)
    {
        concurrency = kind;
    }

    public void   setIsAbstract(bool isAbstract)
    {
        this.isAbstract = isAbstract;
    }

    /// <summary>
    /// The only virtual member here, so a subclass can change how a behavior is attached.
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

    public void setBodyCondition(Constraint constraint)
    {
        bodyCondition = constraint;
    }

    public void addOwnedParameter(Parameter ownedParameter)
    {
        this.ownedParameter.Add(ownedParameter);
    }
    
    public void setOwnedParameter(List<Parameter> parameters)
    {
        ownedParameter = parameters;
    }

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

    public void addRaisedException(System.Type type)
    {
        raisedException.Add(type);
    }

    public void setRaisedException(List<System.Type>  types)
    {
        raisedException = types;
    }

    /// <summary>
    /// Appends without a duplicate check, so adding the same operation twice stores it twice; the
    /// same holds for every add method here.
    /// </summary>
    public void addRedefinedOperation(Operation redefinedOperation)
    {
        this.redefinedOperation.Add(redefinedOperation);
    }

    public void setRedefinedOperation(List<Operation> operations)
    {
        redefinedOperation = operations;
    }

    public void setType(System.Type type)
    {
        this.type = type;
    }
}
