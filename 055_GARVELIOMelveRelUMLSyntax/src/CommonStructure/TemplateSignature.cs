/*
 * Element listing the parameters of a template and pointing back to the templateable element it
 * belongs to. ownedParameter and parameter are separate lists, so adding an owned parameter does
 * not add it to parameter, and neither append sets the parameter's signature field.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class TemplateSignature : Element
    {
        public List<TemplateParameter> ownedParameter = new List<TemplateParameter>();
        public List<TemplateParameter> parameter = new List<TemplateParameter>();
        public TemplateableElement template = null;

        public void setOwnedParameter(List<TemplateParameter> templateParameters)
        {
            ownedParameter = templateParameters;
        }
        public void addOwnedParameter(TemplateParameter parameter)
        {
            ownedParameter.Add(parameter);
        }

        public void setParameter(List<TemplateParameter> templateParameters)
        {
            parameter = templateParameters;
        }
        public void addParameter(TemplateParameter parameter)
        {
            this.parameter.Add(parameter);
        }

        /// <summary>
        /// Does not set the template's ownedTemplateSignature; that link is written separately.
        /// </summary>
        public void setTemplate(TemplateableElement templateableElement)
        {
            template = templateableElement;
        }
    }
}
