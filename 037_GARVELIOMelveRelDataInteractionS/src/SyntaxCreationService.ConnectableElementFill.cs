/*
 * Reads this connectable element's properties from its data item, resolves each referenced id in
 * the current work, and attaches only results that pass IsNotNullNodeElement.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// ConnectableElement: the typed-element part, then the connector ends that attach to it
        /// (built simple) and its connectable-element template parameter (built simple). Ids that do
        /// not resolve are skipped.
        /// </summary>
        private void FillChildItemsForConnectableElement(ConnectableElement element, DataItem dataItem)
        {
            // The typed-element part is filled first, and the ends and template parameter are then
            // added on top of it.
            FillChildItemsForTypedElement(element, dataItem);

            // end
            if (TryGetPropertyDataByDataSpecification(dataItem, "end", out string endValue)
                && GeneralExtensionClass.IsGuids(endValue, out List<string> endIds))
            {
                // The end value is used only when IsGuids accepts it, and each id is resolved on
                // its own, so one unresolved id does not stop the rest.
                foreach (string endId in endIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endId, out DataItem endDataItem))
                    {
                        var end = CreateConnectorEnd(endDataItem, true);
                        if (IsNotNullNodeElement(end))
                        {
                            element.addEnd(end);
                        }
                    }
                }
            }

            // templateParameter
            if (TryGetPropertyDataByDataSpecification(dataItem, "templateParameter", out string templateParameterId)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateParameterId, out DataItem templateParameterDataItem))
            {
                // Unlike end, templateParameter is read as a single id, so at most one template
                // parameter is set.
                var templateParameter = CreateConnectableElementTemplateParameter(templateParameterDataItem, true);
                if (IsNotNullNodeElement(templateParameter))
                {
                    element.setTemplateParameter(templateParameter);
                }
            }
        }
    }
}
