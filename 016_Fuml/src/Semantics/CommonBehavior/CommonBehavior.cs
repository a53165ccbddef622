using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Semantics.Values;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;

namespace Fuml.Semantics.CommonBehavior
{
    /// <summary>The values given to or produced for one parameter of an execution.</summary>
    public class ParameterValue
    {
        public Parameter parameter = null;
        public ValueList values = new ValueList();
    }

    /// <summary>An execution of a behavior: an object whose type is the behavior, with its parameter values.</summary>
    public abstract class Execution : Object_
    {
        public Object_ context = null;
        public List<ParameterValue> parameterValues = new List<ParameterValue>();

        public abstract void execute();

        public Behavior getBehavior()
        {
            return types.Count > 0 ? types[0] as Behavior : null;
        }

        /// <summary>Sets (replaces) the values of the parameter of <paramref name="parameterValue"/>.</summary>
        public void setParameterValue(ParameterValue parameterValue)
        {
            var existing = getParameterValue(parameterValue.parameter);
            if (existing != null)
                existing.values = parameterValue.values;
            else
                parameterValues.Add(parameterValue);
        }

        public ParameterValue getParameterValue(Parameter parameter)
        {
            return parameterValues.Find(p => p.parameter == parameter);
        }

        /// <summary>The values of the out, inout and return parameters, in parameter order.</summary>
        public List<ParameterValue> getOutputParameterValues()
        {
            var outputs = new List<ParameterValue>();
            var behavior = getBehavior();
            if (behavior == null)
                return outputs;
            foreach (var parameter in behavior.ownedParameter)
            {
                if (parameter.direction == ParameterDirectionKind.inout || parameter.direction == ParameterDirectionKind.out_ || parameter.direction == ParameterDirectionKind.return_)
                    outputs.Add(getParameterValue(parameter) ?? new ParameterValue { parameter = parameter });
            }
            return outputs;
        }

        protected void copyExecutionTo(Execution copy)
        {
            copy.types.AddRange(types);
            copy.context = context;
        }
    }

    /// <summary>
    /// The implementation of a primitive (opaque) behavior: computes its output parameter values
    /// from its input parameter values.
    /// </summary>
    public abstract class OpaqueBehaviorExecution : Execution
    {
        public abstract void doBody(List<ParameterValue> inputParameters, List<ParameterValue> outputParameters);

        public override void execute()
        {
            var inputs = new List<ParameterValue>();
            var outputs = new List<ParameterValue>();
            foreach (var parameter in getBehavior()?.ownedParameter ?? new ParameterList())
            {
                if (parameter.direction == ParameterDirectionKind.in_ || parameter.direction == ParameterDirectionKind.inout)
                    inputs.Add(getParameterValue(parameter) ?? new ParameterValue { parameter = parameter });
                if (parameter.direction != ParameterDirectionKind.in_)
                {
                    var output = new ParameterValue { parameter = parameter };
                    outputs.Add(output);
                }
            }
            doBody(inputs, outputs);
            foreach (var output in outputs)
                setParameterValue(output);
        }

        /// <summary>A new execution object of the same implementation.</summary>
        public abstract OpaqueBehaviorExecution newInstance();

        public override Value copy()
        {
            var copy = newInstance();
            copyExecutionTo(copy);
            return copy;
        }
    }

    /// <summary>Something that happened and may be accepted by a waiting behavior.</summary>
    public abstract class EventOccurrence
    {
    }

    /// <summary>The arrival of a signal instance.</summary>
    public class SignalEventOccurrence : EventOccurrence
    {
        public SignalInstance signalInstance = null;
    }
}
