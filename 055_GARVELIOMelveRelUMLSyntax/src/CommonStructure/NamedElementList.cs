/*
 * List of NamedElement with getValue, addValue, setValue and removeValue forwarding to the List
 * indexer, Add, Insert and RemoveAt, so out-of-range indexes throw.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class NamedElementList : List<NamedElement>
    {
        public NamedElementList() { }

        public NamedElement getValue(int i) { return this[i]; }
        public void addValue(NamedElement v) { this.Add(v); }
        public void addValue(int i, NamedElement v) { this.Insert(i, v); }
        public void setValue(int i, NamedElement v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
