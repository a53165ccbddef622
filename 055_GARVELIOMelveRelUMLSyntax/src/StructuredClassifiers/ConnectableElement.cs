/*
 * An abstract typed element that can act as the role at connector ends and can take part in
 * templates through two separate template-parameter references.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public abstract class ConnectableElement : CommonStructure.TypedElement
    {
        /// <summary>
        /// addEnd does not set the end's role to this element, so ConnectorEnd.setRole needs its
        /// own call.
        /// </summary>
        public List<ConnectorEnd> end = new List<ConnectorEnd>();
        /// <summary>
        /// templateParameter and owningTemplateParameter are independent fields; setting one leaves
        /// the other as it was.
        /// </summary>
        public ConnectableElementTemplateParameter templateParameter = null;
        public CommonStructure.TemplateParameter owningTemplateParameter = null;
        public void addEnd(ConnectorEnd connectorEnd)
        {
            end.Add(connectorEnd);
        }
        public void setEnd(List<ConnectorEnd> connectorEnds)
        {
            end = connectorEnds;
        }

        public void setTemplateParameter(ConnectableElementTemplateParameter parameter)
        {
            templateParameter = parameter;
        }
        public void setOwningTemplateParameter(CommonStructure.TemplateParameter templateParameter)
        {
            owningTemplateParameter = templateParameter;
        }
    }
}
