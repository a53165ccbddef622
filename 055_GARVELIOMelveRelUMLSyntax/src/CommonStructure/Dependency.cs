/*
 * Packageable element linking a client to a supplier, also holding source, target and
 * related-element slots that are set independently of client and supplier.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Dependency : PackageableElement
    {
        public NamedElement client = null;
        public NamedElement supplier = null;

        /// <summary>
        /// Dependency derives from PackageableElement, not DirectedRelationship or Relationship, so
        /// it declares its own source, target and relatedElement fields and setters; setting client
        /// does not fill source, nor supplier target.
        /// </summary>
        [OutputRemark(false)]
        public Element source = null;
        [OutputRemark(false)]
        public Element target = null;
        [OutputRemark(false)]
        public List<Element> relatedElement = new List<Element>();

        public void addRelatedElement(Element element)
        {
            relatedElement.Add(element);
        }

        public void setRelatedElement(List<Element> elements)
        {
            relatedElement = elements;
        }

        public void setSource(Element element)
        {
            source = element;
        }

        public void setTarget(Element element)
        {
            target = element;
        }

        public void setClient(NamedElement element)
        {
            client = element;
        }

        public void setSupplier(NamedElement element)
        {
            supplier = element;
        }
    }
}
