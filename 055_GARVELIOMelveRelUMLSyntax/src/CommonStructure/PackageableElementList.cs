/*
 * List of PackageableElement whose getValue, addValue, setValue and removeValue forward to the
 * List indexer, Add, Insert and RemoveAt; addValue with an index accepts 0 up to Count.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class PackageableElementList : List<PackageableElement>
    {
        public PackageableElementList() { }

        public PackageableElement getValue(int i) { return this[i]; }
        public void addValue(PackageableElement v) { this.Add(v); }
        public void addValue(int i, PackageableElement v) { this.Insert(i, v); }
        public void setValue(int i, PackageableElement v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
