using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// An operation template parameter is a template parameter that exposes an Operation as the parameterable element.
    public class OperationTemplateParameter : TemplateParameter
    {
        /// <summary>
        /// This is paired with Operation.templateParameter. setParameteredElement does not set that
        /// field, so link both ends.
        /// </summary>
        public Operation parameteredElement = null;


        public void setParameteredElement(Operation operation)
        {
            parameteredElement = operation;
        }
    }
}
