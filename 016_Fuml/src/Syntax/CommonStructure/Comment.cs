/*
 * Holds a comment body and the elements it annotates; setAnnotatedElement appends, so repeated
 * calls add up rather than replace.
 */
using Fuml.Elbenix;

namespace Fuml.Syntax.CommonStructure
{
    public class Comment : FumlObject
    {
        public ElementList annotatedElement = new ElementList();
        public string body = "";

        public void setAnnotatedElement(Element annotatedElement)
        {
            this.annotatedElement.Add(annotatedElement);
        }

        public void setBody(string body)
        {
            this.body = body;
        }
    }
}
