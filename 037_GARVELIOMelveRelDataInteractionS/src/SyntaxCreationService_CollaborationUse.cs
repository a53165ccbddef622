/*
 * Builds a CollaborationUse syntax node from a DataItem. After base attributes are set, simple
 * mode passes the id to AddSimpleCreateData and stops. Otherwise, unless DecideIsFullCreatedData
 * reports true, it fills the named-element children. It then adds a role binding for each owned
 * Dependency item and links the collaboration named by the "type" property.
 */
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using Newtonsoft.Json;
using GARVELIO.MelveRel.CommonClass;
using System.Collections.Generic;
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
    private CollaborationUse CreateCollaborationUse(DataItem dataItem,bool isSimple = false) {
        CollaborationUse node = new CollaborationUse();
        SetBaseAttribute(node, dataItem);

        // Simple mode returns before any child or reference is read, so the node carries only what
        // SetBaseAttribute set.
        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForNamedElement(node, dataItem);
        List<DataItem> childItems;
        // Role bindings come from owned child items of the Dependency schema. Each created
        // dependency that passes IsNotNullNodeElement is added.
        if (TryGetChildDataItems(dataItem, "Dependency".ToSchemaId(),out childItems)) {
            foreach (DataItem childItem in childItems) {
                var node_roleBinding = CreateDependency(childItem);
                if (IsNotNullNodeElement(node_roleBinding)) {
                    node.addRoleBinding(node_roleBinding);
                }
            }
        }
        // The "type" property holds a single id. If the property is absent or the id has no item
        // in the current work, the node stays untyped. The collaboration is built with isSimple
        // true.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var collaborationDataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(collaborationDataProperty.Value, out var collaborationDataItem)) {
            var node_collaboration = CreateCollaboration(collaborationDataItem, true);
            if (IsNotNullNodeElement(node_collaboration)) {
                node.setType(node_collaboration);
            }
        }
        return node;
    }
}
