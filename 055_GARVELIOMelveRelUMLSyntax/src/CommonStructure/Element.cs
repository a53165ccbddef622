/*
 * Abstract root of the model element hierarchy above UMLObject, holding owned comments, owned
 * elements, an owner link, applied stereotypes and a few extra values. Every member is a field
 * with a plain add or set method, and none of them updates another, so ownership links in both
 * directions must each be set on their own.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class Element : UMLObject
    {
        public List<Comment> ownedComment = new List<Comment>();
        [OutputRemark(false)]
        public List<Element> ownedElement = new List<Element>();
        [OutputRemark(false)]
        public Element owner = null;
        public Element SyncElement = null;
        /// <summary>
        /// Starts as an empty string, while ActiveHyperlink below starts as null, so a test for an
        /// unset value differs between the two.
        /// </summary>
        [OutputRemark(false)]
        public string TaggedValue = "";
        [OutputRemark(false)]
        public List<Stereotype> AppliedStereotype = new List<Stereotype>();
        public string ActiveHyperlink = null;

        protected Element()
        {
        }

        public void addOwnedComment(Comment comment)
        {
            this.ownedComment.Add(comment);
        }

        /// <summary>
        /// Appending a child here does not set that child's owner; setOwner on the child is a
        /// separate step.
        /// </summary>
        public void addOwnedElement(Element ownedElement)
        {
            this.ownedElement.Add(ownedElement);
        }

        public void setOwnedComment(List<Comment> comments)
        {
            ownedComment = comments;
        }

        public void setOwnedElement(List<Element> elements)
        {
            ownedElement = elements;
        }

        public void setOwner(Element element)
        {
            owner = element;
        }

        public void setSyncElement(Element element)
        {
            SyncElement = element;
        }

        public void setTaggedValue(string tagged)
        {
            TaggedValue = tagged;
        }

        public void addAppliedStereotype(Stereotype stereotype)
        {
            AppliedStereotype.Add(stereotype);
        }

        public void setAppliedStereotype(List<Stereotype> stereotypes)
        {
            AppliedStereotype = stereotypes;
        }

        public void setActiveHyperlink(string hyperlink)
        {
            ActiveHyperlink = hyperlink;
        }
    }
}
