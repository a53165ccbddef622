/*
 * Builds a Connector syntax node whose ends come from the data items owned by the connector. Both
 * modes collect ends from owned children whose schema derives from ConnectorEnd. Simple mode
 * builds those ends in simple mode and returns right after. Full mode builds the ends in full,
 * then, unless DecideIsFullCreatedData reports true, fills the feature children and adds
 * contracts, kind, redefined connectors and the association type. An empty end list makes the
 * method return null in simple mode and at the end of a full build, so callers can receive null.
 */
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using System;
using Newtonsoft.Json;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
    private Connector CreateConnector(DataItem dataItem,bool isSimple = false) {
        Connector node = new Connector();
        SetBaseAttribute(node, dataItem);

        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);

            // Ends are found by owner id, not through a property; owned children of other schemas
            // are ignored.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,out var endList)) {
                foreach (var item in endList) {
                    if (item.SchemaId.IsGeneralizationFrom("ConnectorEnd".ToSchemaId())) {
                        var node_end = CreateConnectorEnd(item,true);
                        if (IsNotNullNodeElement(node_end)) {
                            node.addEnd(node_end);
                        }
                    }
                }
            }
            // A connector without ends is returned as null. If end is null rather than an empty
            // list, the comparison is false and the node is returned.
            if (node.end?.Count == 0) {
                return null;
            }
            return node;
        }

        // Ends are gathered before the DecideIsFullCreatedData check, so an id already reported as
        // full still gets its ends, and it is returned even with none.
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,out var endChildren)) {
            foreach (var item in endChildren) {
                if (item.SchemaId.IsGeneralizationFrom("ConnectorEnd".ToSchemaId())) {
                    var node_end = CreateConnectorEnd(item);
                    if (IsNotNullNodeElement(node_end)) {
                        node.addEnd(node_end);
                    }
                }
            }
        }

        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForFeature(node, dataItem);
        if (ExtendMethodService.TryGetDataProperty(dataItem, "contract", out var contractDataProperty)) {
            var contractGuids = contractDataProperty.Value.ToListBySplit(';');
            foreach (var contractGuid in contractGuids) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(contractGuid, out var contractDataItem)) {
                    var node_contract = CreateBehavior(contractDataItem);
                    if (IsNotNullNodeElement(node_contract)) {
                        node.addContract(node_contract);
                    }
                }
            }
        }
        // kind is matched by Enum.TryParse against the ConnectorKind member names,
        // case-sensitively, or against a numeric value. Text that does not parse leaves the
        // default kind.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "kind", out var endKindDataProperty) &&
            Enum.TryParse(endKindDataProperty.Value, out ConnectorKind connectorKind)) {
            node.setKind(connectorKind);
        }
        // Redefined connectors are built in simple mode; one without owned ends comes back as
        // null.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedConnector", out var redefinedConnectorDataProperty)) {
            var redefinedConnectorGuids = redefinedConnectorDataProperty.Value.ToListBySplit(';');
            foreach (var redefinedConnectorGuid in redefinedConnectorGuids) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(redefinedConnectorGuid, out var redefinedConnectorDataItem)) {
                    var node_redefinedConnector = CreateConnector(redefinedConnectorDataItem,true);
                    if (IsNotNullNodeElement(node_redefinedConnector)) {
                        node.addRedefinedConnector(node_redefinedConnector);
                    }
                }
            }
        }
        // The type id is built as an association in full mode.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typeDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(typeDataProperty.Value, out var typeDataItem)) {
            var node_type = CreateAssociation(typeDataItem);
            if (IsNotNullNodeElement(node_type)) {
                node.setType(node_type);
            }
        }

        // This is the same empty-end rule as on the simple path, applied after all references are
        // set.
        if (node.end?.Count == 0) {
            return null;
        }
        return node;
    }
}
