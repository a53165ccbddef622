/*
 * Builds a ConnectorEnd syntax node with its multiplicity and, in full mode, its links to the
 * defining end, the part with port and the role. The id is set through setXmiId and
 * SetStereotypeNodes is called with the item, instead of using SetBaseAttribute. The multiplicity
 * bounds are read before the simple-mode return, so ends that CreateConnector builds in simple
 * mode still carry them. The full part fills the multiplicity-element children and resolves each
 * single-id reference through the current work.
 */
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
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
    private ConnectorEnd CreateConnectorEnd(DataItem dataItem,bool isSimple = false) {
        ConnectorEnd node = new ConnectorEnd();
        node.setXmiId(dataItem.Id);
        SetStereotypeNodes(dataItem);
        // lower and upper are plain integers. Text that int.TryParse rejects, such as "*", leaves
        // that bound unset.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out var lowerDataProperty) &&
            int.TryParse(lowerDataProperty.Value, out var lower)) {
            node.setLower(lower);
        }
        // lowerValue and upperValue hold the id of a value specification built in simple mode.
        // Both the integer and the specification can be set on the same end.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValueDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValueDataProperty.Value, out var lowerValueDataItem)) {
            var node_lowerValue = CreateValueSpecification(lowerValueDataItem,true);
            if (IsNotNullNodeElement(node_lowerValue)) {
                node.setLowerValue(node_lowerValue);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upper", out var upperDataProperty) &&
            int.TryParse(upperDataProperty.Value, out var upper)) {
            node.setUpper(upper);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValueDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(upperValueDataProperty.Value, out var upperValueDataItem)) {
            var node_upperValue = CreateValueSpecification(upperValueDataItem,true);
            if (IsNotNullNodeElement(node_upperValue)) {
                node.setUpperValue(node_upperValue);
            }
        }

        // The id goes to AddSimpleCreateData only in simple mode, after the multiplicity has been
        // read.
        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple) {
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForMultiplicityElement(node, dataItem);
        if (ExtendMethodService.TryGetDataProperty(dataItem, "definingEnd", out var definingEndDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(definingEndDataProperty.Value, out var definingEndDataItem)) {
            // definingEnd and partWithPort are built as full properties, with an empty string as
            // the third argument of CreateProperty.
            var node_definingEnd = CreateProperty(definingEndDataItem, false, "");
            if (IsNotNullNodeElement(node_definingEnd)) {
                node.setDefiningEnd(node_definingEnd);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "partWithPort", out var partWithPortDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(partWithPortDataProperty.Value, out var partWithPortDataItem)) {
            var node_partWithPort = CreateProperty(partWithPortDataItem, false, "");
            if (IsNotNullNodeElement(node_partWithPort)) {
                node.setPartWithPort(node_partWithPort);
            }
        }
        // role goes through CreateConnectableElement in full mode, so its schema picks the
        // property, parameter or variable creator.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "role", out var roleDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(roleDataProperty.Value, out var roleDataItem)) {
            var node_role = CreateConnectableElement(roleDataItem);
            if (IsNotNullNodeElement(node_role)) {
                node.setRole(node_role);
            }
        }
        return node;
    }
}
