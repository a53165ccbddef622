using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    /// <summary>
    /// Declares a second visibility field hiding NamedElement's; the override writes both,
    /// so code reading through NamedElement sees the same value.
    /// </summary>
    public abstract class PackageableElement : NamedElement
    {
        public VisibilityKind visibility = VisibilityKind.public_;

        /// <summary>
        /// These repeat ParameterableElement's fields, since this class does not derive from it.
        /// </summary>
        public TemplateParameter owningTemplateParameter = null;
        public TemplateParameter templateParameter = null;

        public PackageableElement()
        {
        }

        /// <summary>
        /// Also sets NamedElement.visibility.
        /// </summary>
        public override void setVisibility(VisibilityKind visibility)
        {
            this.visibility = visibility;
            base.visibility = visibility;
        }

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
