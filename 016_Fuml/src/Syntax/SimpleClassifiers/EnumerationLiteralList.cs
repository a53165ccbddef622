/*
 * List of EnumerationLiteral with getValue, addValue, setValue and removeValue over List<T>. The
 * indexed addValue inserts before position i and shifts later literals, and out-of-range indices
 * throw ArgumentOutOfRangeException.
 */
namespace Fuml.Syntax.SimpleClassifiers
{
    public class EnumerationLiteralList : List<EnumerationLiteral>
    {
        public EnumerationLiteralList()
        {
        }

        public EnumerationLiteral getValue(int i)
        {
            return this[i];
        }


        public void addValue(EnumerationLiteral v)
        {
            Add(v);
        }

        public void addValue(int i, EnumerationLiteral v)
        {
            Insert(i, v);
        }

        public void setValue(int i, EnumerationLiteral v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
