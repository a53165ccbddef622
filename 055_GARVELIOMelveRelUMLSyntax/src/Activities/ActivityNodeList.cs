/*
 * Adds index-based accessor methods over List<ActivityNode>. addValue(i, v) inserts and shifts
 * later items up, while setValue(i, v) overwrites slot i; both throw ArgumentOutOfRangeException
 * when i is out of range.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    public class ActivityNodeList : List<ActivityNode>
    {
        public ActivityNodeList() : base() { }
        public ActivityNode getValue(int i)
        {
            return this[i];
        }

        public void addValue(ActivityNode v)
        {
            Add(v);
        }

        public void addValue(int i, ActivityNode v)
        {
            Insert(i, v);
        }

        public void setValue(int i, ActivityNode v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
