/*
 * Compares components by their Text alone, so two components with equal Text count as the same
 * entry in hash-based collections.
 */
using System.Collections.Generic;

namespace BelreVan.ScriptExcute.Component
{
    public class IComponentCompare : IEqualityComparer<IComponent>
    {
        public bool Equals(IComponent x, IComponent y)
        {
            // A null argument is never equal to anything, not even to another null.
            if (x == null || y == null)
                return false;
            else if (x.Text == y.Text)
                return true;
            return false;
        }

        public int GetHashCode(IComponent obj)
        {
            if (obj == null)
                return 0;
            return obj.Text.GetHashCode();
        }
    }
}
