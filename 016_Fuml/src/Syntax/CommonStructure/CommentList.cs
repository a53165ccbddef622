/*
 * List of Comment with getValue, addValue, setValue and removeValue over List<T>. The indexed
 * addValue inserts and shifts later items, and out-of-range indices throw.
 */
namespace Fuml.Syntax.CommonStructure
{
    public class CommentList : List<Comment>
    {
        public CommentList()
        {
        }

        public Comment getValue(int i)
        {
            return this[i];
        }


        public void addValue(Comment v)
        {
            Add(v);
        }

        public void addValue(int i, Comment v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Comment v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
