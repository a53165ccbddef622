using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// Abstract base for elements that can be redefined in a specialization. isLeaf starts false;
    /// redefinedElement and redefinitionContext are stored lists, filled only by their add methods.
    /// </summary>
    public abstract class RedefinableElement : NamedElement
    {
        public bool isLeaf = false;
        [OutputRemark(false)]
        public List<RedefinableElement> redefinedElement = new List<RedefinableElement>();
        [OutputRemark(false)]
        public List<Classifier> redefinitionContext = new List<Classifier>();

        public void setIsLeaf(bool isLeaf)
        {
            this.isLeaf = isLeaf;
        }

        public void addRedefinedElement(RedefinableElement redefinedElement)
        {
            this.redefinedElement.Add(redefinedElement);
        }

        public void addRedefinitionContext(Classifier redefinitionContext)
        {
            this.redefinitionContext.Add(redefinitionContext);
        }
    }
}
