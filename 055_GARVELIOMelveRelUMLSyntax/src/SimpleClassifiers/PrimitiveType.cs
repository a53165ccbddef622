/*
 * PrimitiveType adds nothing to DataType. PrimitiveTypeList wraps List<PrimitiveType> with
 * index-based getValue, addValue, setValue and removeValue. Each throws
 * ArgumentOutOfRangeException for an index outside the valid range, and inserting at Count
 * appends.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class PrimitiveType : DataType
    { }

    public class PrimitiveTypeList : List<PrimitiveType>
    {
        public PrimitiveTypeList() : base()
        { }

        public PrimitiveType getValue(int i)
        {
            return this[i];
        }

        public void addValue(PrimitiveType v)
        {
            Add(v);
        }

        public void addValue(int i, PrimitiveType v)
        {
            Insert(i, v);
        }

        public void setValue(int i, PrimitiveType v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
