/*
 * Holds RedefinableElement items in a List with get, add, insert, set and remove-by-index helpers
 * that forward straight to List. Order is insertion order, and no duplicate or null check is made.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class RedefinableElementList : List<RedefinableElement>
    {
        public RedefinableElementList() : base() { }
        public RedefinableElement getValue(int i)
        {
            return this[i];
        }

        public void addValue(RedefinableElement v)
        {
            Add(v);
        }

        public void addValue(int i, RedefinableElement v)
        {
            Insert(i, v);
        }

        public void setValue(int i, RedefinableElement v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
