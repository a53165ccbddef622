/*
 * List of Behavior whose getValue, addValue, setValue and removeValue wrap the List indexer, Add,
 * Insert and RemoveAt, so a bad index throws ArgumentOutOfRangeException just as List does.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class BehaviorList : List<Behavior>
    {
        public BehaviorList() { }

        public Behavior getValue(int i) { return this[i]; }
        public void addValue(Behavior v) { this.Add(v); }
        public void addValue(int i, Behavior v) { this.Insert(i, v); }
        public void setValue(int i, Behavior v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
