/*
 * Boolean value specification; the call activations pass value on as an input parameter.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class LiteralBoolean : ValueSpecification
    {
        public bool value = false;

        public void setValue(bool value)
        {
            this.value = value;
        }
    }
}
