/*
 * Abstract element holding owning and plain template parameter references, each with a setter.
 * PackageableElement declares same-named fields and setters itself, since it derives from
 * NamedElement rather than from this class.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class ParameterableElement : Element
    {
        public TemplateParameter owningTemplateParameter = null;

        public TemplateParameter templateParameter = null;

        protected ParameterableElement()
        {
        }

        // Setter methods
        public void setOwningTemplateParameter(TemplateParameter templateParameter)
        {
            this.owningTemplateParameter = templateParameter;
        }

        public void setTemplateParameter(TemplateParameter parameter)
        {
            this.templateParameter = parameter;
        }
    }
}
