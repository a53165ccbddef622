using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
	/// Parameter with lower and upper bounds
	/// 
	/// A parameter is a specification of an argument that can be passed to or returned
    /// from a call to a behavioral feature or from the invocation of a behavior.
    /// 
    /// A parameter has a direction, which indicates whether it will be passed into the invocation (in),
    /// passed out of the invocation (out, return), or passed in initially and then out with a different
	/// value (inout).
	/// 
	/// (UML Superstructure V2.4.1 p.233)
    /// </summary>

    public class Parameter : ConnectableElement
    {
        /// <summary>
        /// Plain-text defaults, kept apart from defaultValue; neither one is filled from the other.
        /// </summary>
        public List<string> default_ = new List<string>();
        public ValueSpecification defaultValue = null;
        /// <summary>
        /// Direction starts as in_, and effect starts as the first member of ParameterEffectKind
        /// until a setter changes it.
        /// </summary>
        public ParameterDirectionKind direction=ParameterDirectionKind.in_;
        public ParameterEffectKind effect;
        public bool isException = false;
        public bool isStream = false;
        public Operation operation = null;
        /// <summary>
        /// Adding a set here does not set that set's parameter field, so callers link both sides
        /// themselves.
        /// </summary>
        public List<ParameterSet> parameterSet = new List<ParameterSet>();

        /// <summary>
        /// The minimum number of times that the parameter can be returned as part of the
        /// output from the owning behavioral feature.
        /// </summary>
        public int lower = 1;
        /// <summary>
        /// With both ints at 1 the multiplicity is exactly one. lowerValue and upperValue stay null
        /// until set and are never synced with the ints.
        /// </summary>
        public ValueSpecification lowerValue = null;

        /// <summary>
        /// The maximum number of times that the parameter can be returned as part of the
        /// output from the owning behavioral feature.
        /// </summary>
        public int upper = 1;
        public ValueSpecification upperValue = null;
        /// <summary>
        /// Stores the number as given; no setter here checks that lower does not exceed upper.
        /// </summary>
        public void setUpper(int upper)
        {
            this.upper = upper;
        }

        public void setLower(int lower)
        {
            this.lower = lower;
        }

        public void setUpperValue(ValueSpecification upperValue)
        {
            this.upperValue = upperValue;
        }

        public void setLowerValue(ValueSpecification lowerValue)
        {
            this.lowerValue = lowerValue;
        }

        public void addDefault(string str)
        {
            this.default_.Add(str);
        }

        public void setDefaultValue(ValueSpecification specification)
        {
            this.defaultValue = specification;
        }

        public void setDirection(ParameterDirectionKind direction)
        {
            this.direction = direction;
        }

        public void setEffect(ParameterEffectKind kind)
        {
            this.effect = kind;
        }

        public void setIsException(bool Exception)
        {
            this.isException = Exception;
        }

        public void setIsStream(bool stream)
        {
            this.isStream = stream;
        }

        public void setOperation(Operation ope)
        {
            this.operation = ope;
        }

        public void addParameterSet(ParameterSet set)
        {
            this.parameterSet.Add(set);
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later addParameterSet calls change that
        /// list; a null list makes them throw.
        /// </summary>
        public void setParameterSet(List<ParameterSet> parameters)
        {
            parameterSet = parameters;
        }
    }
}
