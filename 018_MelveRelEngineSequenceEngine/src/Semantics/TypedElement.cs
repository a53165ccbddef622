/*
 * Abstract named element whose type is another named element, null until setType.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class TypedElement:NamedElement
    {
        public NamedElement type = null;
        
        public void setType(NamedElement type)
        {
            this.type = type;
        }
    }
}
