using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions
{
    /**
    * <p>Represents the semantics of retrieving objects across an association. The action input pin identifies the object
    * whose links are being read. The action navigates one or more links of the same association. The identified
    * objects on the navigated links are the output of the action.
    * </p> 
    */
    public class ReadLinkAction : Actions.LinkAction
    {
        /// <summary>
        /// Stores the given pin as is. Passing null clears the result, and nothing checks that the
        /// pin belongs to this action.
        /// </summary>
        public void setResult(Actions.OutputPin result)
        {
            this.result = result;
        }

        /**
        * The output pin on which the result values are put.
        */
        public Actions.OutputPin result = null;

    }

    /// <summary>
    /// end picks the association end, object_ supplies the object whose end is read, and result
    /// receives what is found there. All three stay null until set.
    /// </summary>
    public class ReadLinkObjectEndAction : Actions.Action_
    {
        public void setEnd(Classification.Property property)
        {
            this.end = property;
        }

        public void setObject(Actions.InputPin inputPin)
        {
            this.object_ = inputPin;
        }

        public void setResult(Actions.OutputPin outputPin)
        {
            this.result = outputPin;
        }

        /**
        * The association end navigated to retrieve the object.
        */
        public Classification.Property end = null;
        /**
        * An input pin from which the object whose association end is being read is obtained.
        */
        public Actions.InputPin object_ = null;
        /**
        * The output pin on which the object at the end of the link is put.
        */
        public Actions.OutputPin result = null;
    }

    /// <summary>
    /// Like ReadLinkObjectEndAction, but selects a qualifier of an association end instead of the
    /// end itself. The public fields can also be assigned directly, bypassing the setters.
    /// </summary>
    public class ReadLinkObjectEndQualifierAction : Actions.Action_
    {
        public void setObject(Actions.InputPin inputPin)
        {
            this.object_ = inputPin;
        }

        public void setQualifier(Classification.Property property)
        {
            this.qualifier = property;
        }

        public void setResult(Actions.OutputPin outputPin)
        {
            this.result = outputPin;
        }

        /**
        * An input pin from which the object owning the qualified association end is obtained.
        */
        public Actions.InputPin object_ = null;

        /**
        * A qualifier associated with the end of an association.
        */
        public Classification.Property qualifier = null;

        /**
        * The output pin on which the object at the end of the link is put.
        */
        public Actions.OutputPin result = null;
    }

    /// <summary>
    /// Has no input pins. Its only field is the output pin, which is null until set.
    /// </summary>
    public class ReadSelfAction : Actions.Action_
    {
        public void setResult(Actions.OutputPin result)
        {
            this.result = result;
        }
        public Actions.OutputPin result = null;
    }

    /// <summary>
    /// Inherits structuralFeature and object_ from StructuralFeatureAction and adds only the pin
    /// that receives the values read.
    /// </summary>
    public class ReadStructuralFeatureAction : StructuralFeatureAction
    {
        public void setResult(OutputPin result)
        {
            this.result = result;
        }

        /**
        * The output pin on which the result values are put.
        */
        public Actions.OutputPin result = null;

    }

    /// <summary>
    /// Inherits the variable to read from VariableAction; result receives its values.
    /// </summary>
    public class ReadVariableAction : VariableAction
    {
        public void setResult(Actions.OutputPin outputPin)
        {
            this.result = outputPin;
        }

        public Actions.OutputPin result = null;
    }

    /// <summary>
    /// Explicit numbers fix each member's integer value, so reordering the members keeps casts
    /// stable. parallel is 0 and therefore the default of an unset field.
    /// </summary>
    public enum ExpansionKind
    {
        parallel = 0,
        iterative = 1,
        stream = 2
    }

    /// <summary>
    /// A new instance has no reducer and no pins, and isOrdered is false, so it describes an
    /// unordered reduce until setIsOrdered(true) is called.
    /// </summary>
    public class ReduceAction : Actions.Action_
    {
        public void setIsOrdered(bool isOrdered)
        {
            this.isOrdered = isOrdered;
        }

        public void setReducer(GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Behavior reducer)
        {
            this.reducer = reducer;
        }

        public void setCollection(Actions.InputPin collection)
        {
            this.collection = collection;
        }

        public void setResult(Actions.OutputPin result)
        {
            this.result = result;
        }

        /**
        * The action executes the reducing behavior for each pair of elements from the input collection, using the output 
        * of one execution as an input to the next. By default, the behavior is executed for a collection element and the 
        * output of the previous behavior execution, which on the first invocation is an arbitrary collection element. 
        * If isOrdered=true, then the behavior is always executed with the output of the previous behavior 
        * execution as the first argument and the collection element as the second argument. If the collection is empty, 
        * then the result value is null.
        */
        public GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Behavior reducer = null;
        /**
        * The action returns the result of the reducer executions.
        */
        public Actions.OutputPin result = null;
        /**
        * Collection on which the reduction is performed.
        */
        public Actions.InputPin collection = null;
        /**
        * If isOrdered=true, the reduce is done in order by repeatedly invoking the reducer behavior with the output of the 
        * previous invocation and elements from the collection in order. The execution is akin to a left fold.
        */
        public bool isOrdered = false;

    }

    /// <summary>
    /// Inherits structuralFeature, object_, value and result. removeAt is null unless set, and
    /// isRemoveDuplicates starts false.
    /// </summary>
    public class RemoveStructuralFeatureValueAction : WriteStructuralFeatureAction
    {
        public void setIsRemoveDuplicates(bool isRemoveDuplicates)
        {
            this.isRemoveDuplicates = isRemoveDuplicates;
        }
        public void setRemoveAt(Actions.InputPin removeAt)
        {
            this.removeAt = removeAt;
        }

        /**
        * If set to "false," all matching values will be removed. If true, duplicate instances of a value in the structural
        * feature will never be created, so remove will only remove the one instance of the removed value. By default,
        * isRemoveDuplicates is set to "false" in order to reflect expected behavior that all instances of a removed value
        * are removed.
        */
        public bool isRemoveDuplicates = false;
        /**
        * The input pin that represents the position of the value to be removed.
        */
        public Actions.InputPin removeAt = null;
    }

    /// <summary>
    /// Mirrors RemoveStructuralFeatureValueAction for variables. The variable and value come from
    /// VariableAction and WriteVariableAction.
    /// </summary>
    public class RemoveVariableValueAction : WriteVariableAction
    {
        public void setIsRemoveDuplicates(bool isRemoveDuplicates)
        {
            this.isRemoveDuplicates = isRemoveDuplicates;
        }
        public void setRemoveAt(Actions.InputPin removeAt)
        {
            this.removeAt = removeAt;
        }

        /**
        * If set to "false," all matching values will be removed. If true, duplicate instances of a value in the variable
        * will never be created, so remove will only remove the one instance of the removed value. By default,
        * isRemoveDuplicates is set to "false" in order to reflect expected behavior that all instances of a removed value
        * are removed.
        */
        public bool isRemoveDuplicates = false;
        /**
        * The input pin that represents the position of the value to be removed.
        */
        public Actions.InputPin removeAt = null;

    }

    /// <summary>
    /// Holds two independent pin references; nothing compares them, so the same pin may be passed
    /// to both setters.
    /// </summary>
    public class SendObjectAction : InvocationAction
    {
        public void setRequest(Actions.InputPin inputPin)
        {
            this.request = inputPin;
        }

        public void setTarget(Actions.InputPin inputPin)
        {
            this.target = inputPin;
        }

        public Actions.InputPin request = null;
        public Actions.InputPin target = null;
    }

    /// <summary>
    /// Unlike SendObjectAction, what is sent is named by a Signal rather than taken from a pin;
    /// only target is a pin.
    /// </summary>
    public class SendSignalAction : InvocationAction
    {
        public void setTarget(Actions.InputPin target)
        {
            this.target = target;
        }

        public void setSignal(GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.Signal signal)
        {
            this.signal = signal;
        }
        public Actions.InputPin target = null;
        public GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.Signal signal = null;
    }

    /// <summary>
    /// executableNode is its own list. addExecutableNode does not also add to the inherited node
    /// list, so callers that need both must fill each.
    /// </summary>
    public class SequenceNode : StructuredActivityNode
    {
        public void addExecutableNode(Activities.ExecutableNode node)
        {
            this.executableNode.Add(node);
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later addExecutableNode calls change that
        /// list. After passing null, the next add throws NullReferenceException.
        /// </summary>
        public void setExecutableNode(List<Activities.ExecutableNode> nodes)
        {
            this.executableNode = nodes;
        }

        /**
        * A collection of executable nodes owned by the sequence.
        */
        public List<Activities.ExecutableNode> executableNode = new List<Activities.ExecutableNode>();

    }

    public class StartClassifierBehaviorAction : Action_
    {
        public void setObject(Actions.InputPin obj)
        {
            this.object_ = obj;
        }

        /**
        * The input pin that gives the object to execute the classifier behavior for.
        */
        public Actions.InputPin object_ = null;
    }

    public class StartObjectBehaviorAction : CallAction
    {
        public void setObject(Actions.InputPin obj)
        {
            object_ = obj;
        }

        /**
        * The input pin from which behavior is obtained. The object for this behavior is specified in the classifier.
        */
        public Actions.InputPin object_ = null;
    }

    /// <summary>
    /// Abstract, so only subclasses such as ReadStructuralFeatureAction and
    /// WriteStructuralFeatureAction are created.
    /// </summary>
    public abstract class StructuralFeatureAction : Actions.Action_
    {
        public void setStructuralFeature(GARVELIO.MelveRel.UMLSyntax.Classification.StructuralFeature structuralFeature)
        {
            this.structuralFeature = structuralFeature;
        }

        public void setObject(Actions.InputPin obj)
        {
            this.object_ = obj;
        }

        /**
        * The structural feature to be read from, written to, or removed from.
        */
        public GARVELIO.MelveRel.UMLSyntax.Classification.StructuralFeature structuralFeature = null;
        /**
        * The input pin that provides the object to work on.
        */
        public InputPin object_ = null;
    }

    /// <summary>
    /// Every list field starts empty and every reference starts null. The add methods append
    /// without checking for null or duplicates, and the set methods replace a list with the
    /// caller's own instance.
    /// </summary>
    public class StructuredActivityNode : Actions.Action_
    {
        public void setActivity(GARVELIO.MelveRel.UMLSyntax.Activities.Activity act)
        {
            this.activity = act;
        }

        public void addEdge(Activities.ActivityEdge edge)
        {
            this.edge.Add(edge);
        }

        /// <summary>
        /// After setEdge(null), addEdge throws NullReferenceException. The same holds for every
        /// set/add pair below.
        /// </summary>
        public void setEdge(List<Activities.ActivityEdge> edges)
        {
            this.edge = edges;
        }

        public void setMustIsolate(bool mustIsolate)
        {
            this.mustIsolate = mustIsolate;
        }

        /// <summary>
        /// Only appends to node. containedNode, member and ownedMember are separate lists and are
        /// not updated here.
        /// </summary>
        public void addNode(Activities.ActivityNode node)
        {
            this.node.Add(node);
        }

        public void setNode(List<Activities.ActivityNode> nodes)
        {
            this.node = nodes;
        }

        public void addStructuredNodeOutput(OutputPin structuredNodeOutput)
        {
            this.structuredNodeOutput.Add(structuredNodeOutput);
        }

        public void setStructuredNodeOutput(List<OutputPin> outputs)
        {
            this.structuredNodeOutput = outputs;
        }

        public void addStructuredNodeInput(InputPin structuredNodeInput)
        {
            this.structuredNodeInput.Add(structuredNodeInput);
        }
        public void setStructuredNodeInput(List<InputPin> inputs)
        {
            this.structuredNodeInput = inputs;
        }

        public void addVariable(Activities.Variable variable)
        {
            this.variable.Add(variable);
        }

        public void setVariable(List<Activities.Variable> variables)
        {
            this.variable = variables;
        }

        public void addContainedEdge(Activities.ActivityEdge activityEdge)
        {
            this.containedEdge.Add(activityEdge);
        }

        public void setContainedEdge(List<Activities.ActivityEdge> activityEdges)
        {
            this.containedEdge = activityEdges;
        }

        public void addContainedNode(Activities.ActivityNode activityNode)
        {
            this.containedNode.Add(activityNode);
        }

        public void setContainedNode(List<Activities.ActivityNode> activityNodes)
        {
            this.containedNode = activityNodes;
        }

        /// <summary>
        /// inActivity and activity are separate fields; setting one leaves the other unchanged.
        /// </summary>
        public void setInActivity(GARVELIO.MelveRel.UMLSyntax.Activities.Activity activity) 
        {
            this.inActivity = activity;
        }

        /// <summary>
        /// Appends the child to subgroup only. Neither superGroup nor any field of the child is
        /// touched.
        /// </summary>
        public void addSubgroup(Activities.ActivityGroup group)
        {
            this.subgroup.Add(group);
        }

        public void setSubgroup(List<Activities.ActivityGroup> groups)
        {
            this.subgroup = groups;
        }

        /// <summary>
        /// Stores the parent reference only; the parent's subgroup list is not updated here.
        /// </summary>
        public void setSuperGroup(Activities.ActivityGroup group)
        {
            this.superGroup = group;
        }


        public void addElementImport(GARVELIO.MelveRel.UMLSyntax.CommonStructure.ElementImport element)
        {
            this.elementImport.Add(element);
        }

        public void setElementImport(List<CommonStructure.ElementImport> elements)
        {
            this.elementImport = elements;
        }

        public void addImportedMember(GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageableElement importedMember)
        {
            this.importedMember.Add(importedMember);
        }

        public void setImportedMember(List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageableElement> packageables)
        {
            this.importedMember = packageables;
        }

        public void addMember(GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement member)
        {
            this.member.Add(member);
        }
        public void setMember(List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement> elements)
        {
            this.member = elements;
        }

        public void addOwnedMember(GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement ownedMember)
        {
            this.ownedMember.Add(ownedMember);
        }

        public void setOwnedMember(List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement> elements)
        {
            this.ownedMember = elements;
        }

        public void addOwnedRule(GARVELIO.MelveRel.UMLSyntax.CommonStructure.Constraint constraint)
        {
            this.ownedRule.Add(constraint);
        }

        public void setOwnedRule(List<CommonStructure.Constraint> constraints)
        {
            this.ownedRule = constraints;
        }

        public void addPackageImport(GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageImport packageImport)
        {
            this.packageImport.Add(packageImport);
        }

        public void setPackageImport(List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageImport> imports)
        {
            this.packageImport = imports;
        }

        /**
        * The activity containing the group, if the group is directly in an activity.
        */
        [OutputRemark(false)]
        public GARVELIO.MelveRel.UMLSyntax.Activities.Activity activity = null;
        /**
        * Edges directly contained in the structured node.
        * All of the edges must have a source and target that are directly contained in the structured node. 
        * Edges between nodes contained in the structured node must be owned by the structured node and not
        * by any containing activities or groups.
        */
        public List<Activities.ActivityEdge> edge = new List<Activities.ActivityEdge>();
        /**
        * If true, the subnodes of the structured node may not be connected to nodes outside the structured node 
        * except as allowed for isolated regions.
        */
        public bool mustIsolate = false;
        /**
        * Nodes directly contained in the structured node.
        */
        public List<Activities.ActivityNode> node = new List<Activities.ActivityNode>();
        /**
        * Output pins for data flows out of the structured activity node.
        */
        public List<OutputPin> structuredNodeOutput = new List<OutputPin>();
        /**
        * Input pins for data flows into the structured activity node.
        */
        public List<InputPin> structuredNodeInput = new List<InputPin>();
        /** Variables that are scoped to the sructured node.
        */
        public List<Activities.Variable> variable = new List<Activities.Variable>();
        /**
        * The transitive sub-edges of the edges of the activity.
        */
        [OutputRemark(false)]
        public List<Activities.ActivityEdge> containedEdge = new List<Activities.ActivityEdge>();
        /**
        * The transitive subnodes of the activity.
        */
        [OutputRemark(false)]
        public List<GARVELIO.MelveRel.UMLSyntax.Activities.ActivityNode> containedNode = new List<Activities.ActivityNode>();
        /**
        * The activity containing the group, if the group is in an activity but not in another group.
        */
        [OutputRemark(false)]  
        public GARVELIO.MelveRel.UMLSyntax.Activities.Activity inActivity = null;
        /**
        * Groups immediately contained in this group.
        */
        [OutputRemark(false)] 
        public List<Activities.ActivityGroup> subgroup = new List<Activities.ActivityGroup>();
        /**
        * The group immediately containing this group, if any.
        */
        [OutputRemark(false)]
        public GARVELIO.MelveRel.UMLSyntax.Activities.ActivityGroup superGroup = null;
        /**
        * References the ElementImports owned by the Namespace.
        */
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.ElementImport> elementImport = new List<CommonStructure.ElementImport>();
        /**
        * References the PackageableElements that are members of this Namespace as a result of either
        * PackageImports or ElementImports.
        */
        [OutputRemark(false)]
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageableElement> importedMember = new List<CommonStructure.PackageableElement>();
        /**
        * Specifies a set of NamedElements that are identifiable within the Namespace, either by being
        * owned or by being introduced by importing or inheritance.
        */
        [OutputRemark(false)]
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement> member = new List<CommonStructure.NamedElement>();
        /**
        * Specifies a set of owned NamedElements.
        */
        [OutputRemark(false)]
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement> ownedMember = new List<CommonStructure.NamedElement>();
        /**
        * Specifies a set of Constraints owned by this Namespace.
        */
        public List<CommonStructure.Constraint> ownedRule = new List<CommonStructure.Constraint>();
        /**
        * References the PackageImports owned by the Namespace.
        */
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageImport> packageImport 
            = new List<CommonStructure.PackageImport>();
    }

    /// <summary>
    /// A thin wrapper over List. The index methods keep List's rules, so an index outside the list
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public class StructuredActivityNodeList : List<StructuredActivityNode>
    {

        public StructuredActivityNodeList() : base() { }

        /** Returns the element at the specified position in this List. */
        public StructuredActivityNode getValue(int i)
        {
            return this[i];
        }

        /** Appends the specified element to the end of this List. */
        public void addValue(StructuredActivityNode v)
        {
            this.Add(v);
        }

        /** Inserts the specified element at the specified position in this List. */
        public void addValue(int i, StructuredActivityNode v)
        {
            // Insert accepts i equal to Count, which appends. Later elements shift up: inserting v
            // at 1 into [a, b] gives [a, v, b].
            this.Insert(i, v);
        }

        /** Replaces the element at the specified position in this List with the specified element. */
        public void setValue(int i, StructuredActivityNode v)
        {
            this[i] = v;
        }

        /** Removes the element at the specified position in this List. */
        public void removeValue(int i)
        {
            // Later elements shift down: removing 0 from [a, b, c] leaves [b, c], so b is now at
            // 0.
            this.RemoveAt(i);
        }
    }

    /// <summary>
    /// Holds two input pins and one output pin, all null until set. The setters do not compare
    /// first and second.
    /// </summary>
    public class TestIdentityAction : Action_
    {
        /**
        * The action input pins whose object identities are compared. The inputs may be single values or collections.
        */
        public void setFirst(Actions.InputPin first)
        {
            this.first = first;
        }

        public void setSecond(Actions.InputPin second)
        {
            this.second = second;
        }

        public void setResult(Actions.OutputPin result)
        {
            this.result = result;
        }

        /**
        * The second of the action input pins whose object identities are compared.
        */
        public Actions.InputPin second = null;

        /**
        * The output pin that gets the value "true" if the two input values are the same object and "false" if they are not.
        */
        public Actions.OutputPin result = null;

        /**
        * The action input pins whose object identities are compared. The inputs may be single values or collections.
        */
        public Actions.InputPin first = null;
    }

    /// <summary>
    /// result keeps pins in the order addResult is called. setResult replaces the whole list with
    /// the caller's instance.
    /// </summary>
    public class UnmarshallAction : Action_
    {
        public void setObject(Actions.InputPin o)
        {
            this.object_ = o;
        }
        public void addResult(Actions.OutputPin result)
        {
            this.result.Add(result);
        }

        public void setResult(List<Actions.OutputPin> outputs)
        {
            this.result = outputs;
        }

        public void setUnmarshallType(GARVELIO.MelveRel.UMLSyntax.Classification.Classifier unmarshallType)
        {
            this.unmarshallType = unmarshallType;
        }

        /**
        * An input pin from which the object whose link values are being read is obtained.
        */
        public Actions.InputPin object_ = null;
        /**
        * The output pins on which the values of the features of the unmarshalled object are put,
        * to be internally unmarshalled if they are data values.
        */
        public List<Actions.OutputPin> result = new List<Actions.OutputPin>();
        /**
        * The data value type of the input pin.
        */
        public GARVELIO.MelveRel.UMLSyntax.Classification.Classifier unmarshallType = null;
    }

    /// <summary>
    /// An InputPin that also carries a value specification; it inherits every InputPin member.
    /// </summary>
    public class ValuePin : Actions.InputPin
    {
        public void setValue(GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification specification)
        {
            this.value = specification;
        }
        /**
        * The value specification which determines the value provided by the pin.
        */
        public GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification value = null;
    }

    public class ValueSpecificationAction : Action_
    {
        public void setValue(Values.ValueSpecification value)
        {
            this.value = value;
        }

        public void setResult(Actions.OutputPin result)
        {
            this.result = result;
        }

        /**
        * Specifies the value to be evaluated.
        */
        public GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification value = null;
        /**
        * The result of evaluating a value specification.
        */
        public Actions.OutputPin result = null;

    }

    /// <summary>
    /// Base for ReadVariableAction and WriteVariableAction; holds only the variable they act on.
    /// </summary>
    public class VariableAction : Action_
    {
        public void setVariable(Activities.Variable variable)
        {
            this.variable = variable;
        }
        public GARVELIO.MelveRel.UMLSyntax.Activities.Variable variable = null;
    }

    /// <summary>
    /// Has no members of its own; it only adds a type that derives from LinkAction.
    /// </summary>
    public abstract class WriteLinkAction : LinkAction
    {
    }

    /// <summary>
    /// Abstract; subclasses such as RemoveStructuralFeatureValueAction inherit value and result
    /// along with the feature and object pin.
    /// </summary>
    public abstract class WriteStructuralFeatureAction : StructuralFeatureAction
    {
        public void setResult(OutputPin result) 
        {
            this.result = result;
        }

        public void setValue(InputPin value)
        {
            this.value = value;
        }

        /**
        * The input pin from which the value used to write to the structural feature is obtained.
        */
        public InputPin value = null;
        /**
        * The output pin for the action representing the result of the structural feature write replaced with the
        * specified value
        */
        public OutputPin result = null;
    }

    /// <summary>
    /// Abstract; value is shared by subclasses such as RemoveVariableValueAction.
    /// </summary>
    public abstract class WriteVariableAction : VariableAction
    {
        public void setValue(InputPin pin)
        {
            this.value = pin;
        }
        /**
        * The input pin that provides the variable data to be written to the activity variable.
        */
        public InputPin value = null;
    }
}
