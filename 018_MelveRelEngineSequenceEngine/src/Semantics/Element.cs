/*
 * Common base for model elements, adding an owning element, a linked NamedElement and a tagged
 * value to UMLObject. The call activations use SyncElement's name as the parameter key for literal
 * arguments, so an argument without it is left out.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class Element : UMLObject//元素的基类
    {
        public void setOwner(Element element)
        {
            this.owner = element;
        }
        public void setSyncElement(NamedElement element)
        {
            this.SyncElement = element;
        }
        public void setTaggedValue(string tagged)
        {
            this.TaggedValue = tagged;
        }

        public Element owner = null;
        public NamedElement SyncElement = null;
        public string TaggedValue = "";
        public string ActiveHyperlink = null;
    }
}
