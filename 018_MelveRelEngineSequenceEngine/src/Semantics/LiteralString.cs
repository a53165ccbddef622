/*
 * Value specification holding one string; setValue or the public field replace it, and null is
 * accepted.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class LiteralString:ValueSpecification
{
    public string value = "";
  
    public void setValue(string value)
    {
        this.value = value;
    }
    public LiteralString()
    {
     
    }
}
