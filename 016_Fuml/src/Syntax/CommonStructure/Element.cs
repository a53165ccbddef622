/*
 * Base for model elements, holding owned children, the owner back-reference and owned comments.
 */
using Fuml.Elbenix;

namespace Fuml.Syntax.CommonStructure
{
    public abstract class Element : FumlObject
    {
        public ElementList ownedElement = new ElementList();
        public Element owner = null;
        public CommentList ownedComment = new CommentList();

        protected Element()
        {
        }

        /// <summary>
        /// Null is ignored; otherwise the child is appended and its owner is set to this element,
        /// so both directions stay linked.
        /// </summary>
        protected void addOwnedElement(Element ownedElement)
        {
            if (ownedElement == null)
                return;

            this.ownedElement.Add(ownedElement);
            ownedElement.owner = this;
        }
    }
}
