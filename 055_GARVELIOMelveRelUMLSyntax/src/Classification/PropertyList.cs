/*
 * List<Property> with accessor-style wrappers. On a list of two properties, getValue(2) throws
 * ArgumentOutOfRangeException, while addValue(2, p) appends p at the end.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class PropertyList : List<Property>
    {
        public PropertyList() : base() { }
        public Property getValue(int i)
        {
            return this[i];
        }

        public void addValue(Property v)
        {
            Add(v);
        }

        public void addValue(int i, Property v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Property v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
