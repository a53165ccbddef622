/*
 * Slot list whose helper methods each forward to one List<Slot> member. setValue replaces the slot
 * at an index, and any index outside 0..Count-1 throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class SlotList : List<Slot>
    {
        public SlotList() : base() { }
        public Slot getValue(int i)
        {
            return this[i];
        }

        public void addValue(Slot v)
        {
            Add(v);
        }

        public void addValue(int i, Slot v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Slot v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
