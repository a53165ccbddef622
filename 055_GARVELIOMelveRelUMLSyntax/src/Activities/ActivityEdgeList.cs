/*
 * List of ActivityEdge with index-style helpers that forward to the list's indexer, Add, Insert
 * and RemoveAt. A bad index throws ArgumentOutOfRangeException, though Insert also accepts an
 * index equal to Count.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{

    public class ActivityEdgeList : List<ActivityEdge>
    {
        public ActivityEdgeList() : base() { }
        public ActivityEdge getValue(int i)
        {
            return this[i];
        }

        public void addValue(ActivityEdge v)
        {
            Add(v);
        }

        public void addValue(int i, ActivityEdge v)
        {
            Insert(i, v);
        }

        public void setValue(int i, ActivityEdge v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
