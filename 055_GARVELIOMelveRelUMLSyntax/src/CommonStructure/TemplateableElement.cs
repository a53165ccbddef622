/*
 * Abstract element that can own one template signature and take part in any number of template
 * bindings, with a setter or appender per field and no back-reference updates.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class TemplateableElement : Element
    {
        public TemplateSignature ownedTemplateSignature = null;
        public List<TemplateBinding> templateBinding = new List<TemplateBinding>();

        protected TemplateableElement()
        {
        }

        public void setOwnedTemplateSignature(TemplateSignature signature)
        {
            ownedTemplateSignature = signature;
        }

        public void addTemplateBinding(TemplateBinding binding)
        {
            templateBinding.Add(binding);
        }

        public void setTemplateBinding(List<TemplateBinding> bindings)
        {
            templateBinding = bindings;
        }
    }
}
