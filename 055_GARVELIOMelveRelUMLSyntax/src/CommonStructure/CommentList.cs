/*
 * List of Comment whose getValue, addValue, setValue and removeValue forward to the List indexer,
 * Add, Insert and RemoveAt with the same index rules.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class CommentList : List<Comment>
    {
        public CommentList() { }

        public Comment getValue(int i) { return this[i]; }
        public void addValue(Comment v) { this.Add(v); }
        public void addValue(int i, Comment v) { this.Insert(i, v); }
        public void setValue(int i, Comment v) { this[i] = v; }
        public void removeValue(int i) { this.RemoveAt(i); }
    }
}
