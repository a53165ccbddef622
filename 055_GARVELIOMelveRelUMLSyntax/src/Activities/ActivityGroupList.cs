/*
 * Typed List<ActivityGroup> whose getValue, addValue, setValue and removeValue wrap the indexer,
 * Add, Insert and RemoveAt unchanged. List's rules still hold: nulls and duplicates are accepted
 * and out-of-range indexes throw.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public class ActivityGroupList : List<ActivityGroup>
    {
        public ActivityGroupList() : base() { }
        public ActivityGroup getValue(int i)
        {
            return this[i];
        }

        public void addValue(ActivityGroup v)
        {
            Add(v);
        }

        public void addValue(int i, ActivityGroup v)
        {
            Insert(i, v);
        }

        public void setValue(int i, ActivityGroup v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
