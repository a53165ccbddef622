/*
 * Value specification holding one int that starts at zero; setValue or the public field replace
 * it.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class LiteralInteger : ValueSpecification
{
    public int value = 0;
    
    public void setValue(int value)
    {
        this.value = value;
    }
    
    public LiteralInteger()
    {
     
    }
}
