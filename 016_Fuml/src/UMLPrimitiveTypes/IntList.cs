/*
 * List of int with capitalized accessors. AddValue(i, v) inserts and shifts later items, and
 * SetValue replaces one item in place; bad indices throw.
 */
namespace Fuml.UMLPrimitiveTypes
{
    public class IntList :  List<int>
    {

        public IntList()
        {
        }

        public int GetValue(int i)
        {
            return this[i];
        }


        public void AddValue(int v)
        {
            Add(v);
        }

        public void AddValue(int i, int v)
        {
            Insert(i, v);
        }

        public void SetValue(int i, int v)
        {
            this[i] = v;
        }
    }
}
