/*
 * Value specification holding one float that starts at zero; setValue or the public field replace
 * it.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class LiteralReal : ValueSpecification
{
    public float value = 0;
  
    public void setValue(float value)
    {
        this.value = value;
    }
    public LiteralReal()
    {
     
    }
}
