/*
 * Named element holding one Constraint condition and one Parameter, both null until set.
 * setParameter does not add this set to that parameter's own list.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class ParameterSet : NamedElement
    {
        public Constraint condition = null;
        public Parameter parameter=null;
        public void setCondition(Constraint constraint)
        {
            this.condition = constraint;
        }

        public void setParameter(Parameter param)
        {
            this.parameter = param;
        }

    }
}
