/*
 * Builds a ComponentRealization syntax node. Unlike most creators here, it resolves the realizing
 * classifier before the simple-mode check, so both simple and full nodes carry it; that classifier
 * is always built in simple mode. Simple mode then runs the reduced dependency fill and returns.
 * Full mode fills the realization children and links the abstraction component.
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
    private ComponentRealization CreateComponentRealization(DataItem dataItem, bool isSimple = false) {
        ComponentRealization node = new ComponentRealization();
        SetBaseAttribute(node, dataItem);
        // realizingClassifier is a single id read through the data specification; if it does not
        // resolve to an item, no classifier is set.
        if (TryGetPropertyDataByDataSpecification(dataItem, "realizingClassifier", out var realizingClassifierId) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(realizingClassifierId, out var realizingClassifierDataItem)) {
            node.setRealizingClassifier(CreateClassifier(realizingClassifierDataItem, isSimple: true));
        }

        if (isSimple) {
            AddSimpleCreateData(dataItem.Id);
        }

        // In simple mode the id has already been passed to AddSimpleCreateData above, so only the
        // simple dependency fill remains.
        if (isSimple) {
            SimpleFillChildItemsForDependency(node, dataItem);
            return node;
        }
        if (DecideIsFullCreatedData(dataItem.Id)) {
            return node;
        }
        
        FillChildItemsForRealization(node, dataItem);
        // The abstraction component is built with isSimple true, so it gets only base attributes
        // and is not filled from here.
        if (TryGetPropertyDataByDataSpecification(dataItem, "abstraction", out var abstractionId) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(abstractionId, out var abstractionDataItem)) {
            var node_abstraction = CreateComponent(abstractionDataItem,true);
            if (IsNotNullNodeElement(node_abstraction)) {
                node.setAbstraction(node_abstraction);
            }
        }
        return node;
    }
}
