/*
 * A behavioral feature naming the signal it receives, null until setSignal runs. The file also
 * holds ReceptionList, which maps index-based calls onto List<Reception>.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class Reception : BehavioralFeature
    {
        public Signal? signal;

        public void setSignal(Signal signal)
        {
            this.signal = signal;
        }
    }

    public class ReceptionList : List<Reception>
    {
        public ReceptionList() : base()
        { }

        public Reception getValue(int i)
        {
            return this[i];
        }

        public void addValue(Reception v)
        {
            Add(v);
        }

        public void addValue(int i, Reception v)
        {
            Insert(i, v);
        }

        /// <summary>
        /// Overwrites the entry at i without shifting anything; i must be below Count, so with two
        /// items setValue(2, r) throws ArgumentOutOfRangeException.
        /// </summary>
        public void setValue(int i, Reception v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
