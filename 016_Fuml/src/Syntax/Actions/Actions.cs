/*
 * Defines the action part of an activity model: each action keeps its pins in lists, and typed
 * setters and adders attach role pins such as targets, arguments and results. Every pin adder goes
 * through addInput or addOutput in AdAction. These register the pin as an owned element, append it
 * to the general input or output list, and copy the action's current activity onto the pin; the
 * subclass then also records the pin in its own field or list. Because the activity is copied at
 * call time, an action should be placed in its activity before its pins are added.
 */
using Fuml.Syntax.Activities;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Syntax.StructuredClassifiers;
using Fuml.Syntax.Values;

namespace Fuml.Syntax.Actions
{
    /// <summary>
    /// An action (UML Action; "Ad" keeps it apart from System.Action): an executable node with
    /// input and output pins.
    /// </summary>
    public abstract class AdAction : ExecutableNode
    {
        /// <summary>
        /// Every pin of the action in the order added, including pins that are also held in role
        /// fields such as target, argument or result.
        /// </summary>
        public InputPinList input = new InputPinList();
        public OutputPinList output = new OutputPinList();
        public Classifier context = null;
        public bool isLocallyReentrant = false;

        public void setIsLocallyReentrant(bool isLocallyReentrant)
        {
            this.isLocallyReentrant = isLocallyReentrant;
        }

        /// <summary>
        /// A null pin is ignored. Otherwise the pin becomes an owned element, joins input, and
        /// takes the activity this action has at this moment. If the action is not yet in an
        /// activity, the pin's activity stays null, and adding the action to an activity afterwards
        /// does not pass it on to the pin.
        /// </summary>
        protected void addInput(InputPin input)
        {
            if (input == null) return;
            addOwnedElement(input);
            this.input.addValue(input);
            input._setActivity(activity);
        }

        /// <summary>
        /// Same steps as addInput on the output side, so the same rule on ordering holds.
        /// </summary>
        protected void addOutput(OutputPin output)
        {
            if (output == null) return;
            addOwnedElement(output);
            this.output.addValue(output);
            output._setActivity(activity);
        }
    }

    /// <summary>An object node holding the values an action takes or gives.</summary>
    public abstract class Pin : ObjectNode
    {
        /// <summary>
        /// Holds the pin's multiplicity bounds; the setters below write into it rather than into
        /// fields of the pin.
        /// </summary>
        public MultiplicityElement multiplicityElement = new MultiplicityElement();
        public bool isControl = false;

        public void setLower(int value)
        {
            multiplicityElement.lower = value;
        }

        /// <summary>
        /// The int is wrapped in an UnlimitedNatural before being stored, whereas setLower stores
        /// its int as is.
        /// </summary>
        public void setUpper(int value)
        {
            multiplicityElement.upper = new Fuml.UMLPrimitiveTypes.UnlimitedNatural(value);
        }

        /// <summary>
        /// Hands the value specification to the multiplicity element and leaves any conversion to
        /// it; setLower instead writes the bound directly.
        /// </summary>
        public void setLowerValue(ValueSpecification lowerValue)
        {
            multiplicityElement.setLowerValue(lowerValue);
        }

        public void setUpperValue(ValueSpecification upperValue)
        {
            multiplicityElement.setUpperValue(upperValue);
        }
    }

    public class InputPin : Pin
    {
    }

    /// <summary>An output pin; ParameterOutPin marks a pin that holds values of a called behavior's output parameter.</summary>
    public class OutputPin : Pin
    {
        public bool ParameterOutPin { get; set; }
    }

    public class InputPinList : List<InputPin>
    {
        /// <summary>
        /// Plain List indexing, so an index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public InputPin getValue(int i) => this[i];

        /// <summary>
        /// Appends without checks, so nulls and repeats are kept.
        /// </summary>
        public void addValue(InputPin v) => Add(v);
    }

    public class OutputPinList : List<OutputPin>
    {
        public OutputPin getValue(int i) => this[i];

        public void addValue(OutputPin v) => Add(v);
    }

    public abstract class InvocationAction : AdAction
    {
        /// <summary>
        /// The argument pins in call order; each one is also in input.
        /// </summary>
        public InputPinList argument = new InputPinList();
        /// <summary>Id of the port the invocation goes out through.</summary>
        public string onPort = null;

        /// <summary>
        /// The pin lands in both input and argument, so input also interleaves any other pins.
        /// Example: setTarget(t), addArgument(a1), addArgument(a2) gives input [t, a1, a2] and
        /// argument [a1, a2].
        /// </summary>
        public void addArgument(InputPin argument)
        {
            addInput(argument);
            this.argument.addValue(argument);
        }

        public void setOnPort(string onPort)
        {
            this.onPort = onPort;
        }
    }

    public abstract class CallAction : InvocationAction
    {
        /// <summary>
        /// Calls are synchronous unless this is set to false.
        /// </summary>
        public bool isSynchronous = true;
        public OutputPinList result = new OutputPinList();

        public void setIsSynchronous(bool isSynchronous)
        {
            this.isSynchronous = isSynchronous;
        }

        /// <summary>
        /// As with arguments, the pin is put into both output and result.
        /// </summary>
        public void addResult(OutputPin result)
        {
            addOutput(result);
            this.result.addValue(result);
        }

        /// <summary>Adds every pin of the list as a result, in order.</summary>
        public void addResult(List<OutputPin> results)
        {
            // Pins are added in list order. An empty list adds nothing, and a null list throws
            // NullReferenceException in the foreach.
            foreach (var r in results) addResult(r);
        }
    }

    public class CallBehaviorAction : CallAction
    {
        public Behavior behavior = null;

        public void setBehavior(Behavior behavior)
        {
            this.behavior = behavior;
        }
    }

    public class CallOperationAction : CallAction
    {
        public Operation operation = null;
        /// <summary>
        /// The target is both a named role and an entry in input.
        /// </summary>
        public InputPin target = null;

        public void setOperation(Operation operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Each call appends the pin to input, so after two calls both pins are in input while
        /// target holds only the second.
        /// </summary>
        public void setTarget(InputPin target)
        {
            addInput(target);
            this.target = target;
        }
    }

    public class SendSignalAction : InvocationAction
    {
        public Signal signal = null;
        public InputPin target = null;

        public void setSignal(Signal signal)
        {
            this.signal = signal;
        }

        /// <summary>
        /// Another name for setOnPort; both write onPort.
        /// </summary>
        public void setPort(string port)
        {
            setOnPort(port);
        }

        public void setTarget(InputPin target)
        {
            addInput(target);
            this.target = target;
        }
    }

    public class AcceptEventAction : AdAction
    {
        public bool isUnmarshall = false;
        public TriggerList trigger = new TriggerList();
        public OutputPinList result = new OutputPinList();

        public void setIsUnmarshall(bool isUnmarshall)
        {
            this.isUnmarshall = isUnmarshall;
        }

        /// <summary>
        /// Triggers become owned elements of the action but, unlike pins, get no activity link.
        /// </summary>
        public void addTrigger(Trigger trigger)
        {
            addOwnedElement(trigger);
            this.trigger.Add(trigger);
        }

        public void addResult(OutputPin result)
        {
            addOutput(result);
            this.result.addValue(result);
        }
    }

    /// <summary>An action whose behavior is given by texts (bodies) in languages.</summary>
    public class OpaqueAction : AdAction
    {
        /// <summary>
        /// body and language are separate lists filled by separate calls, so the nth body matches
        /// the nth language only if callers add them in step.
        /// </summary>
        public List<string> body = new List<string>();
        public List<string> language = new List<string>();
        public InputPinList inputValue = new InputPinList();
        public OutputPinList outputValue = new OutputPinList();

        public void addBody(string body)
        {
            this.body.Add(body);
        }

        public void addLanguage(string language)
        {
            this.language.Add(language);
        }

        public void addInputValue(InputPin inputValue)
        {
            addInput(inputValue);
            this.inputValue.addValue(inputValue);
        }

        public void addOutputValue(OutputPin outputValue)
        {
            addOutput(outputValue);
            this.outputValue.addValue(outputValue);
        }
    }

    public abstract class StructuralFeatureAction : AdAction
    {
        public StructuralFeature structuralFeature = null;
        /// <summary>
        /// The @ escapes the C# keyword object; setObject also puts the pin into input.
        /// </summary>
        public InputPin @object = null;

        public void setStructuralFeature(StructuralFeature structuralFeature)
        {
            this.structuralFeature = structuralFeature;
        }

        public void setObject(InputPin @object)
        {
            addInput(@object);
            this.@object = @object;
        }
    }

    public abstract class WriteStructuralFeatureAction : StructuralFeatureAction
    {
        public InputPin value = null;
        public OutputPin result = null;

        public void setValue(InputPin value)
        {
            addInput(value);
            this.value = value;
        }

        /// <summary>
        /// The result pin goes into output as well as into this field.
        /// </summary>
        public void setResult(OutputPin result)
        {
            addOutput(result);
            this.result = result;
        }
    }

    public class AddStructuralFeatureValueAction : WriteStructuralFeatureAction
    {
        public bool isReplaceAll = false;
        public InputPin insertAt = null;

        public void setIsReplaceAll(bool isReplaceAll)
        {
            this.isReplaceAll = isReplaceAll;
        }

        /// <summary>
        /// Like the other role pins, insertAt is also appended to input.
        /// </summary>
        public void setInsertAt(InputPin insertAt)
        {
            addInput(insertAt);
            this.insertAt = insertAt;
        }
    }

    public class ReadStructuralFeatureAction : StructuralFeatureAction
    {
        public OutputPin result = null;

        public void setResult(OutputPin result)
        {
            addOutput(result);
            this.result = result;
        }
    }

    public class CreateObjectAction : AdAction
    {
        public Classifier classifier = null;
        public OutputPin result = null;

        public void setClassifier(Classifier classifier)
        {
            this.classifier = classifier;
        }

        public void setResult(OutputPin result)
        {
            addOutput(result);
            this.result = result;
        }
    }

    public class ReadSelfAction : AdAction
    {
        public OutputPin result = null;

        public void setResult(OutputPin result)
        {
            addOutput(result);
            this.result = result;
        }
    }

    public class StartObjectBehaviorAction : CallAction
    {
        public InputPin @object = null;

        public void setObject(InputPin @object)
        {
            addInput(@object);
            this.@object = @object;
        }
    }

    public class ValueSpecificationAction : AdAction
    {
        /// <summary>
        /// The value specification is not a pin and is not made an owned element here; only result
        /// goes through addOutput.
        /// </summary>
        public ValueSpecification value = null;
        public OutputPin result = null;

        public void setValue(ValueSpecification value)
        {
            this.value = value;
        }

        public void setResult(OutputPin result)
        {
            addOutput(result);
            this.result = result;
        }
    }

    /// <summary>An action that holds its own nodes and edges, with pins into and out of them.</summary>
    public class StructuredActivityNode : AdAction
    {
        /// <summary>
        /// Nodes and edges inside this structured node; each is also registered as an owned element
        /// of it.
        /// </summary>
        public ActivityNodeList node = new ActivityNodeList();
        public ActivityEdgeList edge = new ActivityEdgeList();
        public InputPinList structuredNodeInput = new InputPinList();
        public OutputPinList structuredNodeOutput = new OutputPinList();
        public bool mustIsolate = false;

        /// <summary>
        /// A contained node takes this structured node's activity, so it points at the enclosing
        /// activity, not at the structured node. As with pins, that activity must be set before the
        /// call, or the node's link stays null.
        /// </summary>
        public void addNode(ActivityNode node)
        {
            addOwnedElement(node);
            this.node.addValue(node);
            node._setActivity(activity);
        }

        /// <summary>
        /// Edges follow the same rule as nodes: they take the enclosing activity as it stands at
        /// call time.
        /// </summary>
        public void addEdge(ActivityEdge edge)
        {
            addOwnedElement(edge);
            this.edge.addValue(edge);
            edge._setActivity(activity);
        }

        /// <summary>
        /// These pins are kept both in input and in structuredNodeInput, so input holds them in
        /// call order alongside any other inputs.
        /// </summary>
        public void addStructuredNodeInput(InputPin input)
        {
            addInput(input);
            structuredNodeInput.addValue(input);
        }

        public void addStructuredNodeOutput(OutputPin output)
        {
            addOutput(output);
            structuredNodeOutput.addValue(output);
        }
    }
}
