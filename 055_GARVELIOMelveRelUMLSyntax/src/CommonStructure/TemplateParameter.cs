/*
 * Element placing a parameterable element into a template signature, with an optional default. It
 * keeps referenced and owned variants of both the default and the parametered element as four
 * independent fields, plus a back-reference to its signature.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class TemplateParameter : Element
    {
        public ParameterableElement default_ = null;
        /// <summary>
        /// The only field here marked OutputRemark(true), while signature below is marked false and
        /// the rest carry no attribute.
        /// </summary>
        [OutputRemark(true)]
        public ParameterableElement ownedDefault = null;
        public ParameterableElement ownedParameteredElement = null;
        public ParameterableElement parameteredElement = null;
        [OutputRemark(false)]
        public TemplateSignature signature = null;

        public void setDefault(ParameterableElement parameterable)
        {
            default_ = parameterable;
        }

        public void setOwnedDefault(ParameterableElement element)
        {
            ownedDefault = element;
        }

        public void setOwnedParameteredElement(ParameterableElement parameterableElement)
        {
            ownedParameteredElement = parameterableElement;
        }

        public void setParameteredElement(ParameterableElement element)
        {
            parameteredElement = element;
        }

        public void setSignature(TemplateSignature templateSignature)
        {
            signature = templateSignature;
        }
    }
}
