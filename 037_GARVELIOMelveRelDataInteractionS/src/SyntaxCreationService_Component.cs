/*
 * Builds a Component syntax node from a DataItem, with the same gate as the other creators: base
 * attributes first, then an early return in simple mode or when DecideIsFullCreatedData reports
 * true. The full fill starts with the class-level children. It then reads the
 * indirect-instantiation flag, the packaged elements, the provided and required interfaces, and
 * the realizations. Each reference is an id resolved through the current work of SingleApp. Ids
 * with no item are skipped, and nodes that fail IsNotNullNodeElement are not added.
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
    private Component CreateComponent(DataItem dataItem,bool isSimple = false) {
        Component node = new Component();
        SetBaseAttribute(node, dataItem);

        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForClass(node, dataItem);
        // The flag is set only when the property exists and parses as a bool, for example "True"
        // or "false"; any other text leaves the node's default.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isIndirectlyInstantiated", out var indirectlyInstantiatedDataProperty) &&
            bool.TryParse(indirectlyInstantiatedDataProperty.Value, out var indirectlyInstantiated)) {
            node.setIsIndirectlyInstantiated(indirectlyInstantiated);
        }
        // Packaged elements are read through the data specification rather than a plain property.
        // They are used only if IsGuids accepts the value and yields the ids.
        if (TryGetPropertyDataByDataSpecification(dataItem, "PackageableElement", out var packagedGuids) &&
            GeneralExtensionClass.IsGuids(packagedGuids, out var packagedElements)) {
            foreach (var packagedElement in packagedElements) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(packagedElement, out var packagedDataItem)) {
                    var node_packagedElement = CreatePackageableElement(packagedDataItem);
                    if (IsNotNullNodeElement(node_packagedElement)) {
                        node.addPackagedElement(node_packagedElement);
                    }
                }
            }
        }
        // Provided interfaces are a list of ids separated by ';'. Each id that resolves becomes an
        // interface node built in full mode.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "provided", out var providedDataProperty)) {
            var providedGuids = providedDataProperty.Value.ToListBySplit(';');
            foreach (var providedGuid in providedGuids) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(providedGuid, out var providedDataItem)) {
                    var node_provided = CreateInterface(providedDataItem);
                    if (IsNotNullNodeElement(node_provided)) {
                        node.addProvided(node_provided);
                    }
                }
            }
        }
        // Realizations are built with isSimple true. Each one therefore gets only its realizing
        // classifier and the simple dependency fill, not its abstraction, so this does not lead
        // back into a full CreateComponent.
        if (TryGetPropertyDataByDataSpecification(dataItem, "realization", out var realizationGuids)) {
            foreach (var realizationGuid in realizationGuids.ToListBySplit(';')) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(realizationGuid, out var realizationDataItem)) {
                    var node_realization = CreateComponentRealization(realizationDataItem,true);
                    if (IsNotNullNodeElement(node_realization)) {
                        node.addRealization(node_realization);
                    }
                }
            }
        }
        // Handled the same way as provided interfaces, but the results are added to the required
        // list.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "required", out var requiredDataProperty)) {
            var requiredGuids = requiredDataProperty.Value.ToListBySplit(';');
            foreach (var requiredGuid in requiredGuids) {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(requiredGuid, out var requiredDataItem)) {
                    var node_required = CreateInterface(requiredDataItem);
                    if (IsNotNullNodeElement(node_required)) {
                        node.addRequired(node_required);
                    }
                }
            }
        }
        return node;
    }
}
