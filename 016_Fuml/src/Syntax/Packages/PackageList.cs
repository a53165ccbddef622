/*
 * List of Package with getValue, addValue, setValue and removeValue over List<T>. The indexed
 * addValue inserts before position i, shifting later items, and bad indices throw
 * ArgumentOutOfRangeException.
 */
using Fuml.Syntax.CommonStructure;
namespace Fuml.Syntax.Packages
{
    public class PackageList : List<Package>
    {
        public PackageList()
        {
        }

        public Package getValue(int i)
        {
            return this[i];
        }


        public void addValue(Package v)
        {
            Add(v);
        }

        public void addValue(int i, Package v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Package v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
