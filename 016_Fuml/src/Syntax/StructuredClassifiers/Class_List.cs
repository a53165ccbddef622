/*
 * List of Class_ with getValue, addValue, setValue and removeValue over List<T>. The indexed
 * addValue inserts and shifts later items, and out-of-range indices throw.
 */
namespace Fuml.Syntax.StructuredClassifiers
{
    public class Class_List : List<Class_>
    {
        public Class_List()
        {
        }

        public Class_ getValue(int i)
        {
            return this[i];
        }


        public void addValue(Class_ v)
        {
            Add(v);
        }

        public void addValue(int i, Class_ v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Class_ v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
