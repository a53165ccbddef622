/*
 * List of Trigger with getValue, addValue, setValue and removeValue forwarding to the List
 * indexer, Add, Insert and RemoveAt.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class TriggerList : List<Trigger>
    {
        public TriggerList() { }

        public Trigger getValue(int i) { return this[i]; }
        public void addValue(Trigger v) { this.Add(v); }
        public void addValue(int i, Trigger v) { this.Insert(i, v); }
        public void setValue(int i, Trigger v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
