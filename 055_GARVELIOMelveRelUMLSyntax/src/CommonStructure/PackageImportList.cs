/*
 * List of PackageImport with getValue, addValue, setValue and removeValue forwarding to the List
 * indexer, Add, Insert and RemoveAt, so out-of-range indexes throw.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class PackageImportList : List<PackageImport>
    {
        public PackageImportList() { }

        public PackageImport getValue(int i) { return this[i]; }
        public void addValue(PackageImport v) { this.Add(v); }
        public void addValue(int i, PackageImport v) { this.Insert(i, v); }
        public void setValue(int i, PackageImport v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
