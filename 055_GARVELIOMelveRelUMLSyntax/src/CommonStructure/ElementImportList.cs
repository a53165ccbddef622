/*
 * List of ElementImport with getValue, addValue, setValue and removeValue forwarding to the List
 * indexer, Add, Insert and RemoveAt, so out-of-range indexes throw.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class ElementImportList : List<ElementImport>
    {
        public ElementImportList() { }

        public ElementImport getValue(int i) { return this[i]; }
        public void addValue(ElementImport v) { this.Add(v); }
        public void addValue(int i, ElementImport v) { this.Insert(i, v); }
        public void setValue(int i, ElementImport v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
