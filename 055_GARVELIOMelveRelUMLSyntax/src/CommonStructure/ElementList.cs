/*
 * List of Element whose getValue, addValue, setValue and removeValue forward to the List indexer,
 * Add, Insert and RemoveAt.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class ElementList : List<Element>
    {
        public ElementList() { }

        public Element getValue(int i) { return this[i]; }
        public void addValue(Element v) { this.Add(v); }
        public void addValue(int i, Element v) { this.Insert(i, v); }
        public void setValue(int i, Element v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
