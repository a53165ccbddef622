/*
 * Equality comparer that matches element items by Id alone. A null on either side, even both,
 * compares unequal, and a null item hashes to 0.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataService
{
    public class ElementItemCompare : IEqualityComparer<ElementItem>
    {

        public bool Equals(ElementItem? x, ElementItem? y)
        {
            if(x == null || y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(ElementItem obj)
        {
            return obj?.Id.GetHashCode() ?? 0;
        }
    }
}
