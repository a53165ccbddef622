/*
 * Redefinable template signature that tracks its classifier, its template element, an inner
 * TemplateSignature, the signatures it extends, and owned, inherited and plain parameter lists.
 * The three parameter lists are independent: no method copies or merges one into another, so
 * parameter gains no entries when owned or inherited ones are added.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class RedefinableTemplateSignature : RedefinableElement
    {
        /// <summary>
        /// Unlike the other reference fields, this starts as a new TemplateSignature rather than
        /// null. setTemplateSignature swaps that instance out, and passing null leaves the field
        /// null.
        /// </summary>
        public TemplateSignature templateSignature=new TemplateSignature();
        public Classifier classifier = null;
        public List<RedefinableTemplateSignature> extendedSignature = new List<RedefinableTemplateSignature>();
        public List<TemplateParameter> inheritedParameter = new List<TemplateParameter>();
        public List<TemplateParameter> ownedParameter = new List<TemplateParameter>();
        public List<TemplateParameter> parameter = new List<TemplateParameter>();
        public TemplateableElement template = null;
        public void addOwnedParameter(TemplateParameter parameter)
        {
            ownedParameter.Add(parameter);
        }

        public void setOwnedParameter(List<TemplateParameter> parameters)
        {
            this.ownedParameter = parameters;
        }

        /// <summary>
        /// Writes only to parameter; ownedParameter and inheritedParameter are unaffected.
        /// </summary>
        public void addParameter(TemplateParameter parameter)
        {
            this.parameter.Add(parameter);
        }

        public void setParameter(List<TemplateParameter> parameters)
        {
            this.parameter = parameters;
        }

        public void setTemplate(TemplateableElement templateable)
        {
            this.template = templateable;
        }

        public void setTemplateSignature(TemplateSignature template)
        {
            this.templateSignature = template;
        }

        public void setClassifier(Classifier classifier)
        {
            this.classifier = classifier;
        }

        /// <summary>
        /// Appends with no duplicate check, and the added signature gets no reference back to this
        /// one.
        /// </summary>
        public void addExtendedSignature(RedefinableTemplateSignature templateSignature)
        {
            extendedSignature.Add(templateSignature);
        }

        public void setExtendedSignature(List<RedefinableTemplateSignature> templateSignatures)
        {
            this.extendedSignature = templateSignatures;
        }

        public void addInheritedParameter(TemplateParameter parameter)
        {
            inheritedParameter.Add(parameter);
        }

        public void setInheritedParameter(List<TemplateParameter> parameters)
        {
            this.inheritedParameter = parameters;
        }

    }
}
