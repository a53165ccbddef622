/*
 * List of string with capitalized accessors. AddValue(i, v) inserts before position i, SetValue
 * replaces in place, and out-of-range indices throw.
 */
namespace Fuml.UMLPrimitiveTypes
{
    public class StringList : List<string>
    {
        public StringList()
        {
        }

        public string GetValue(int i)
        {
            return this[i];
        }


        public void AddValue(string v)
        {
            Add(v);
        }

        public void AddValue(int i, string v)
        {
            Insert(i, v);
        }

        public void SetValue(int i, string v)
        {
            this[i] = v;
        }
    }
}
