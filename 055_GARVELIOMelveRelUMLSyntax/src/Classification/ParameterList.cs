/*
 * Thin List<Parameter> subclass in which each helper calls exactly one List member. removeValue(i)
 * shifts later parameters down one index, and invalid indexes throw ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class ParameterList : List<Parameter>
    {
        public ParameterList() : base() { }
        public Parameter getValue(int i)
        {
            return this[i];
        }

        public void addValue(Parameter v)
        {
            Add(v);
        }

        public void addValue(int i, Parameter v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Parameter v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
