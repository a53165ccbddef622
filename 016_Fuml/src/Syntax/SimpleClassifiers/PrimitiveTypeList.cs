/*
 * List of PrimitiveType with index-based get, add, set and remove wrappers. addValue(i, v) inserts
 * before position i, shifting later items, and bad indices throw ArgumentOutOfRangeException.
 */
namespace Fuml.Syntax.SimpleClassifiers
{
    public class PrimitiveTypeList : List<PrimitiveType>
    {
        public PrimitiveTypeList()
        {
        }

        public PrimitiveType getValue(int i)
        {
            return this[i];
        }


        public void addValue(PrimitiveType v)
        {
            Add(v);
        }

        public void addValue(int i, PrimitiveType v)
        {
            Insert(i, v);
        }

        public void setValue(int i, PrimitiveType v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
