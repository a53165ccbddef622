/*
 * List of NamedElement with index-based get, add, set and remove wrappers. addValue(i, v) inserts
 * before position i, shifting later items, and bad indices throw.
 */
namespace Fuml.Syntax.CommonStructure
{
    public class NamedElementList : List<NamedElement>
    {
        public NamedElementList()
        {
        }

        public NamedElement getValue(int i)
        {
            return this[i];
        }


        public void addValue(NamedElement v)
        {
            Add(v);
        }

        public void addValue(int i, NamedElement v)
        {
            Insert(i, v);
        }

        public void setValue(int i, NamedElement v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
