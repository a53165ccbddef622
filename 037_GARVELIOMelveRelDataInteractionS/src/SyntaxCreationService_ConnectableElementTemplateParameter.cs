/*
 * Builds a ConnectableElementTemplateParameter node and, in full mode, links the connectable
 * element it parameterizes. The id is set through setXmiId and SetStereotypeNodes is called with
 * the item, instead of using SetBaseAttribute. Simple mode and ids that DecideIsFullCreatedData
 * reports as full return at that point.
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
    private ConnectableElementTemplateParameter CreateConnectableElementTemplateParameter(DataItem dataItem,bool isSimple = false) {
        ConnectableElementTemplateParameter node = new ConnectableElementTemplateParameter();
        node.setXmiId(dataItem.Id);
        SetStereotypeNodes(dataItem);

        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        // Template-parameter children are filled before the parameteredElement reference is
        // resolved.
        FillChildItemsForTemplateParameter(node, dataItem);
        // The parametered element is built in full mode through CreateConnectableElement, so its
        // schema decides whether a property, parameter or variable node is set.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "parameteredElement", out var parameteredElementId) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(parameteredElementId.Value, out var parameteredElementDataItem)) {
            var node_ = CreateConnectableElement(parameteredElementDataItem);
            if (IsNotNullNodeElement(node_)) {
                node.setParameteredElement(node_);
            }
        }
        return node;
    }
}
