/*
 * Element carrying text bodies and the elements it annotates, both as lists that can be appended
 * to or swapped for a caller's list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class Comment : Element
    {
        public List<Element> annotatedElement = new List<Element>();

        /// <summary>
        /// Several body strings may be held; setBody keeps the passed list object itself as the new
        /// body.
        /// </summary>
        public List<string> body = new List<string>();

        public void addAnnotatedElement(Element annotatedElement)
        {
            this.annotatedElement.Add(annotatedElement);
        }

        public void setAnnotatedElement(List<Element> elements)
        {
            annotatedElement = elements;
        }

        public void addBody(string body)
        {
            this.body.Add(body);
        }

        public void setBody(List<string> lst)
        {
            body = lst;
        }
    }
}
