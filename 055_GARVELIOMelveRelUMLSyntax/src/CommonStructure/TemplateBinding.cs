/*
 * Directed relationship binding a templateable element to a template signature through a list of
 * parameter substitutions. Substitutions added here do not get their templateBinding
 * back-reference set, and boundElement is not linked to that element's templateBinding list; both
 * sides are assigned separately.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class TemplateBinding : DirectedRelationship
    {
        public TemplateableElement boundElement = null;

        public List<TemplateParameterSubstitution> parameterSubstitution = new List<TemplateParameterSubstitution>();

        public TemplateSignature signature = null;

        public void setBoundElement(TemplateableElement element)
        {
            boundElement = element;
        }

        public void addParameterSubstitution(TemplateParameterSubstitution substitution)
        {
            parameterSubstitution.Add(substitution);
        }

        public void setParameterSubstitution(List<TemplateParameterSubstitution> substitutions)
        {
            parameterSubstitution = substitutions;
        }

        public void setSignature(TemplateSignature template)
        {
            signature = template;
        }
    }
}
