/*
 * Typed element describing a parameter: default values, direction, effect, exception and stream
 * flags, owning operation, and multiplicity bounds held both as ints and as value specifications.
 * Setters store values as given, with no check between lower and upper.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class Parameter:TypedElement
{
    /// <summary>
    /// Filled only by addDefault; no setter replaces the list.
    /// </summary>
    public List<string> default_= new List<string>();
    public ValueSpecification defaultValue = null;
    public ParameterDirectionKind direction=ParameterDirectionKind.in_;
    /// <summary>
    /// Unset, this is create, the zero member of ParameterEffectKind, while direction starts
    /// explicitly at in_.
    /// </summary>
    public ParameterEffectKind effect;
    public bool isException = false;
    public bool isStream = false;
    public Operation operation = null;
    /// <summary>
    /// Both bounds start at 1; setLower and setUpper change only these ints, not lowerValue or
    /// upperValue, which start null.
    /// </summary>
    public int lower = 1;
    public ValueSpecification lowerValue = null;
    public int upper = 1;
    public ValueSpecification upperValue = null;
    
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
        defaultValue = specification;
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
}
