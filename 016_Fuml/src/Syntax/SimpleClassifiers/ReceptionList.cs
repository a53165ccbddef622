/*
 * List of Reception with getValue, addValue, setValue and removeValue over List<T>. The indexed
 * addValue inserts and shifts later items, and out-of-range indices throw.
 */
namespace Fuml.Syntax.SimpleClassifiers
{
    public class ReceptionList : List<Reception>
    {
        public ReceptionList()
        {
        }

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
