/*
 * Abstract named element with one optional Type, null until setType assigns it.
 */
using System;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class TypedElement : NamedElement
    {
        public Type type = null;

        protected TypedElement()
        {
        }

        public void setType(Type type)
        {
            this.type = type;
        }
    }
}
