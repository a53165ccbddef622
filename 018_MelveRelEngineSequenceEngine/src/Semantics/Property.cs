/*
 * Typed element with a default value specification, null until set via property or
 * setDefaultValue.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class Property:TypedElement
{
    public ValueSpecification defaultValue { get; set; }
    
    public void setDefaultValue(ValueSpecification specification)
    {
        defaultValue = specification;
    }
}
