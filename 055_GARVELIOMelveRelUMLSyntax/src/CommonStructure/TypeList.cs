/*
 * List of Type whose getValue, addValue, setValue and removeValue forward to the List indexer,
 * Add, Insert and RemoveAt.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class TypeList : List<Type>
    {
        public TypeList() { }

        public Type getValue(int i) { return this[i]; }
        public void addValue(Type v) { this.Add(v); }
        public void addValue(int i, Type v) { this.Insert(i, v); }
        public void setValue(int i, Type v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
