/*
 * List of ValueSpecification with getValue, addValue, setValue and removeValue over List<T>. The
 * indexed addValue inserts before position i and shifts later entries, and out-of-range indices
 * throw ArgumentOutOfRangeException.
 */
namespace Fuml.Syntax.Values
{
    public class ValueSpecificationList : List<ValueSpecification>
    {
        public ValueSpecificationList()
        {
        }

        public ValueSpecification getValue(int i)
        {
            return this[i];
        }


        public void addValue(ValueSpecification v)
        {
            Add(v);
        }

        public void addValue(int i, ValueSpecification v)
        {
            Insert(i, v);
        }

        public void setValue(int i, ValueSpecification v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
