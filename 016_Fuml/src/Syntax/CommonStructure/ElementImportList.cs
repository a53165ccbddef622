/*
 * List of ElementImport with index-based get, add, set and remove wrappers. addValue(i, v) inserts
 * before position i, shifting later items, and bad indices throw ArgumentOutOfRangeException.
 */
namespace Fuml.Syntax.CommonStructure
{
    public class ElementImportList : List<ElementImport>
    {
        public ElementImportList()
        {
        }

        public ElementImport getValue(int i)
        {
            return this[i];
        }


        public void addValue(ElementImport v)
        {
            Add(v);
        }

        public void addValue(int i, ElementImport v)
        {
            Insert(i, v);
        }

        public void setValue(int i, ElementImport v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
