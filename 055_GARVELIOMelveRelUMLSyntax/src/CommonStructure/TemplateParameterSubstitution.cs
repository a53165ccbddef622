/*
 * Element pairing a formal template parameter with an actual value, either referenced through
 * actual or owned through ownedActual, and pointing back to its binding. Nothing ties these
 * together: setTemplateBinding does not add this substitution to the binding's
 * parameterSubstitution list.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class TemplateParameterSubstitution : Element
    {
        public ParameterableElement actual = null;
        public TemplateParameter formal = null;
        public ParameterableElement ownedActual = null;
        public TemplateBinding templateBinding = null;

        public void setActual(ParameterableElement parameterableElement)
        {
            actual = parameterableElement;
        }

        public void setFormal(TemplateParameter templateParameter)
        {
            formal = templateParameter;
        }

        public void setOwnedActual(ParameterableElement parameterable)
        {
            ownedActual = parameterable;
        }

        public void setTemplateBinding(TemplateBinding template)
        {
            templateBinding = template;
        }
    }
}
