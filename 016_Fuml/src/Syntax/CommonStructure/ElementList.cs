/*
 * List of Element with getValue, addValue, setValue and removeValue over List<T>. The indexed
 * addValue inserts and shifts later items, and out-of-range indices throw.
 */
namespace Fuml.Syntax.CommonStructure
{
    public class ElementList : List<Element>
    {
        public ElementList()
        {
        }

        public Element getValue(int i)
        {
            return this[i];
        }


        public void addValue(Element v)
        {
            Add(v);
        }

        public void addValue(int i, Element v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Element v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
