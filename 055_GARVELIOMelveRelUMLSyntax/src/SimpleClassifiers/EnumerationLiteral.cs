/*
 * Models an enumeration literal with two Enumeration links, enumeration and classifier, each set
 * by its own method and not kept equal. The file also holds EnumerationLiteralList, an index-based
 * wrapper over List<EnumerationLiteral>.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class EnumerationLiteral : InstanceSpecification
    {
        public Enumeration enumeration;
        public Enumeration classifier;

        public void setEnumeration(Enumeration enumer)
        {
            this.enumeration = enumer;
        }

        public void setClassifier(Enumeration enumeration)
        {
            this.classifier = enumeration;
        }
    }

    /// <summary>
    /// Each method maps to one List&lt;T&gt; member. addValue(i, v) inserts before index i, so with
    /// [A, B], addValue(0, C) gives [C, A, B].
    /// </summary>
    public class EnumerationLiteralList : List<EnumerationLiteral>
    {
        public EnumerationLiteralList() : base()
        { }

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
    } // class EnumerationLiteralList
}
