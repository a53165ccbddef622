/*
 * Turns stored DataItems from the current work of SingleApp into UML model objects (state
 * machines, transitions, associations, association classes, classes and collaborations). Each
 * Create method first picks a more specific creator by testing the item's schema against base
 * schemas in a fixed order, then sets base attributes. It then stops early in simple mode, after
 * recording the id with AddSimpleCreateData, or when DecideIsFullCreatedData reports the id.
 * Otherwise it calls a FillChildItems method that resolves the item's owned children,
 * ';'-separated id lists and single-id properties into further elements through other Create
 * calls. A resolved element is attached only when IsNotNullNodeElement accepts it.
 */
namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    using global::MelveRel.AppFrame.Core;
    using global::MelveRel.AppFrame.Core.Extends;
    using global::MelveRel.AppFrame.Interface;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;
    using GARVELIO.MelveRel.CommonClass;
    using GARVELIO.MelveRel.DataAccess;
    using GARVELIO.MelveRel.DataCreation;
    using GARVELIO.MelveRel.DataInteraction;
    using GARVELIO.MelveRel.Extend;
    using GARVELIO.MelveRel.Interface.DataAccess;
    using GARVELIO.MelveRel.Language;
    using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
    using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
    using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
    using GARVELIO.MelveRel.UMLSyntax.StateMachines;
    using GARVELIO.MelveRel.UMLSyntax.Actions;
    using GARVELIO.MelveRel.UMLSyntax.Activities;
    using GARVELIO.MelveRel.UMLSyntax.Deployments;
    using GARVELIO.MelveRel.UMLSyntax.Interactions;
    using GARVELIO.MelveRel.UMLSyntax.Packages;
    using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
    using GARVELIO.MelveRel.UMLSyntax.TempClass;
    using GARVELIO.MelveRel.UMLSyntax.UseCases;
    using GARVELIO.MelveRel.UMLSyntax.Classification;
    using GARVELIO.MelveRel.Interface;
    using global::MelveRel.DiagramMap.GarleRen;



    public partial class SyntaxCreationService
    {
        #region ChildItemsSetting


        /// <summary>
        /// Fills the Behavior-level members first, then adds state-machine content. Owned children
        /// whose schema derives from Region become regions, and those deriving from Pseudostate
        /// become connection points. The "submachineState" and "extendedStateMachine" properties
        /// are read as id lists and resolved one by one; ids that are not found in the current work
        /// are skipped silently.
        /// </summary>
        private void FillChildItemsForStateMachine(StateMachine machine, DataItem dataItem) {
            FillChildItemsForBehavior((Behavior)machine, dataItem);
// Children are looked up by the owner's Id, so dataItem must be a DataProperty at run time or the
// cast throws InvalidCastException.
if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var childItems)) {
foreach (var childItem in childItems) {
// The Region and Pseudostate tests are two separate ifs, so a child whose schema matched both
// would be created and added once for each.
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)childItem).SchemaId, CustomizationExtend.ToSchemaId("Region"))) {
                var nodeElement = CreateRegion(childItem);
if (IsNotNullNodeElement(nodeElement)) {
                    machine.addRegion((Region)nodeElement);
}
            }
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)childItem).SchemaId, CustomizationExtend.ToSchemaId("Pseudostate"))) {
                var nodeElement = CreatePseudostate(childItem);
if (IsNotNullNodeElement(nodeElement)) {
                    machine.addConnectionPoint((Pseudostate)nodeElement);
}
            }

        }
    }
// These referenced states are built by a full CreateState call, not a simple one.
if (ExtendMethodService.TryGetDataProperty(dataItem, "submachineState", out DataProperty oneDataProperty)) {
// This split uses the string ";" as separator, while the other id lists in this file pass the char
// ';'.
foreach (var childItem in GeneralExtensionClass.ToListBySplit(oneDataProperty.Value, ";").ToList()) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreateState(item);
if (IsNotNullNodeElement(nodeElement)) {
                    machine.addSubmachineState((State)nodeElement);
}
            
}
        }
    }
// Each id becomes a fully created StateMachine through CreateStateMachine, which may in turn fill
// its own extended machines.
if (ExtendMethodService.TryGetDataProperty(dataItem, "extendedStateMachine", out DataProperty twoDataProperty)) {
foreach (var childItem in GeneralExtensionClass.ToListBySplit(twoDataProperty.Value, ";").ToList()) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreateStateMachine(item);
if (IsNotNullNodeElement(nodeElement)) {
                    machine.addExtendedStateMachine((StateMachine)nodeElement);
}
            
}
        }
    }

}
        /// <summary>
        /// Sets the RedefinableElement-level members first, then every transition-specific
        /// reference. Container, source, target and the imported or member references are created
        /// with isSimple set to true. Effect, guard, the redefined transition and the redefinition
        /// context are created by calls without that flag. Each property is optional; a missing
        /// property or unresolved id leaves that member unset.
        /// </summary>
        private void FillChildItemsForTransition(Transition transition, DataItem dataItem) 
{
 FillChildItemsForRedefinableElement((RedefinableElement)transition, dataItem);
// The container id comes through TryGetPropertyDataByDataSpecification, so it is read from the
// stored property value only; "container" has no SourceId or TargetId fallback.
if (TryGetPropertyDataByDataSpecification(dataItem, "container", out string containerDataItemId) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, containerDataItemId, out var containerDataItem)) {
            var nodeElement = CreateRegion(containerDataItem, true);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setContainer((Region)nodeElement);
}

        }

// Effect, guard, redefinedTransition and redefinitionContext each hold a single id taken directly
// from the property value, without any splitting.
if (ExtendMethodService.TryGetDataProperty(dataItem, "effect", out DataProperty? effectDataProperty) 
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, effectDataProperty.Value, out var effectDataItem)) {
            var nodeElement = CreateBehavior(effectDataItem);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setEffect((Behavior)nodeElement);
}

        }

if (ExtendMethodService.TryGetDataProperty(dataItem, "guard", out DataProperty? guardDataProperty) 
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, guardDataProperty.Value, out var guardDataItem)) {
            var nodeElement = CreateConstraint(guardDataItem);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setGuard((Constraint)nodeElement);
}

        }

// The kind is passed on as the raw property string, without checking it against any set of values.
if (ExtendMethodService.TryGetDataProperty(dataItem, "kind", out DataProperty? kindDataProperty)) {
            transition.setKind(kindDataProperty.Value);
}

if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedTransition", out DataProperty? redefinedDataProperty) 
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinedDataProperty.Value, out var redefinedDataItem)) {
            // Built by a full CreateTransition call, so a chain of redefined transitions is
            // followed link by link.
            var nodeElement = CreateTransition(redefinedDataItem);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setRedefinedTransition((Transition)nodeElement);
}

        }

if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinitionContext", out DataProperty? redefinitionDataProperty) 
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinitionDataProperty.Value, out var redefinitionDataItem)) {
            var nodeElement = CreateClassifier(redefinitionDataItem);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setRedefinitionContext((Classifier)nodeElement);
}

        }

// Source and target can fall back to the item's SourceId and TargetId when no stored value exists,
// and the vertex is built with isSimple set to true.
if (TryGetPropertyDataByDataSpecification(dataItem, "source", out string dataSourceValueList) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataSourceValueList, out var dataItemSource)) {
            var nodeElement = CreateVertex(dataItemSource, true);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setSource((Vertex)nodeElement);
}

        }

if (TryGetPropertyDataByDataSpecification(dataItem, "target", out string dataTargetValueList) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataTargetValueList, out var dataItemTarget)) {
            var nodeElement = CreateVertex(dataItemTarget, true);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setTarget((Vertex)nodeElement);
}

        }

// Only owned children whose schema derives from Trigger are used here; the same children are
// fetched again further down for members and rules.
if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var childItems)) {
foreach (var childItem in childItems) {
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)childItem).SchemaId, CustomizationExtend.ToSchemaId("Trigger"))) {
                var nodeElement = CreateTrigger(childItem);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addTrigger((Trigger)nodeElement);
}

            }

        }

    }

// elementImport, importedMember, member and packageImport are ';'-separated id lists; each id that
// resolves is created with isSimple set to true and added in list order.
if (TryGetPropertyDataByDataSpecification(dataItem, "elementImport", out string elementImportDataItemIdList)) {
foreach (var childItem in GeneralExtensionClass.ToListBySplit(elementImportDataItemIdList, ';')) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreateElementImport(item, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addElementImport((ElementImport)nodeElement);
}

            }

        }

    }

if (TryGetPropertyDataByDataSpecification(dataItem, "importedMember", out string importedMemberDataItemIdList)) {
foreach (var childItem in GeneralExtensionClass.ToListBySplit(importedMemberDataItemIdList, ';')) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreatePackageableElement(item, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addImportedMember((PackageableElement)nodeElement);
}

            }

        }

    }

if (TryGetPropertyDataByDataSpecification(dataItem, "member", out string memberDataItemIdList)) {
foreach (var childItem in GeneralExtensionClass.ToListBySplit(memberDataItemIdList, ';')) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreateNamedElement(item, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addMember((NamedElement)nodeElement);
}

            }

        }

    }

// A child that matches both the NamedElement and the Constraint test is added both as an owned
// member and as an owned rule.
if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var ownedChildItems)) {
foreach (var childItem in ownedChildItems) {
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)childItem).SchemaId, CustomizationExtend.ToSchemaId("NamedElement"))) {
                var nodeElement = CreateNamedElement(childItem, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addOwnedMember((NamedElement)nodeElement);
}

            }
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)childItem).SchemaId, CustomizationExtend.ToSchemaId("Constraint"))) {
                var nodeElement = CreateConstraint(childItem, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addOwnedRule((Constraint)nodeElement);
}

            }

        }

    }

if (TryGetPropertyDataByDataSpecification(dataItem, "packageImport", out string packageImportDataItemIdList)) {
foreach (var childItem in GeneralExtensionClass.ToListBySplit(packageImportDataItemIdList, ';')) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, childItem, out var item)) {
                var nodeElement = CreatePackageImport(item, true);
if (IsNotNullNodeElement(nodeElement)) {
                    transition.addPackageImport((PackageImport)nodeElement);
}

            }

        }

    }

}
        /// <summary>
        /// Reduced form of the transition fill that sets only source and target, using the same
        /// lookup and fallback as the full form.
        /// </summary>
        private void SimpleFillChildItemsForTransition(Transition transition, DataItem dataItem) 
{
if (TryGetPropertyDataByDataSpecification(dataItem, "source", out string dataSourceValueList) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataSourceValueList, out var dataItemSource)) {
            var nodeElement = CreateVertex(dataItemSource, true);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setSource((Vertex)nodeElement);
}

        }

if (TryGetPropertyDataByDataSpecification(dataItem, "target", out string dataTargetValueList) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataTargetValueList, out var dataItemTarget)) {
            var nodeElement = CreateVertex(dataItemTarget, true);
if (IsNotNullNodeElement(nodeElement)) {
                transition.setTarget((Vertex)nodeElement);
}

        }

    }

        /// <summary>
        /// Gets a property's value as a string and reports whether it is non-empty. The stored
        /// value is read through IDataPropertyAccess.GetRealValueOfProperty when that service can
        /// be obtained. When the result is still empty, only the names client, source, supplier,
        /// target and general are mapped onto the item's ends.
        /// </summary>
        private bool TryGetPropertyDataByDataSpecification(DataItem dataItem,string propertyName, out string result) {
            result = string.Empty;
            
if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess)) {
                result = dataPropertyAccess.GetRealValueOfProperty(dataItem, propertyName);
            }
            // A relation drawn or made in the studio keeps its ends as its SourceId and TargetId.
            if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(dataItem.SourceId))
            {
                // Example: with no stored "target" value, SourceId "A" and TargetId "B", the
                // result is "B". The fallback runs only when SourceId is non-empty, so an item
                // that has a TargetId but an empty SourceId gets no fallback even for "target".
                result = propertyName switch
                {
                    "client" or "source" => dataItem.SourceId,
                    "supplier" or "target" or "general" => dataItem.TargetId,
                    _ => result
                };
            }
            // An unknown property name with no stored value leaves result empty, so the method
            // returns false.
            return !string.IsNullOrEmpty(result);
}
        #endregion

#region CreateRelationship


        /// <summary>
        /// Dispatches AssociationClass, Extension and CommunicationPath items to their own
        /// creators, tested in that order so that the first matching schema wins. Other items
        /// become a plain Association, and an association whose memberEnd list ends up empty is
        /// returned as null.
        /// </summary>
        private Association CreateAssociation(DataItem dataItem, bool isSimple = false) 
{
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("AssociationClass"))) {
return CreateTEMPAssociation(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Extension"))) {
return CreateExtension(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("CommunicationPath"))) {
return CreateCommunicationPath(dataItem, isSimple);

        }

        var association = new Association();
        SetBaseAttribute(association, dataItem);
// Simple mode records the id and fills only through SimpleFillChildItemsForAssociation before
// applying the same empty-memberEnd rule.
if (isSimple) {
            AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

if (isSimple) {
            SimpleFillChildItemsForAssociation(association, dataItem);
// If memberEnd is null, the comparison null == 0 is false, so the association is returned rather
// than null.
if (association.memberEnd?.Count == 0) {
return null;

            }

return association;

        }

// When DecideIsFullCreatedData reports the id, the association is returned with base attributes
// only; the memberEnd check is skipped.
if (DecideIsFullCreatedData(((DataProperty)dataItem).Id)) {
return association;

        }

        FillChildItemsForAssociation(association, dataItem);
if (association.memberEnd?.Count == 0) {
return null;

        }

return association;

}
        /// <summary>
        /// Makes the same type choice as CreateAssociation but sets only base attributes; it
        /// neither records the id nor fills any children.
        /// </summary>
        private Association SimpleCreateAssociation(DataItem dataItem) 
{
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("AssociationClass"))) 
            { 
// An AssociationClass is returned wrapped in a TEMPAssociation whose Tag holds it and whose
// DataType is "AssociationClass", the runtime type name.
var tEMPAssociationClass = new TEMPAssociation();
        var associationClass = new AssociationClass();
        SetBaseAttribute(associationClass, dataItem);
        tEMPAssociationClass.Tag = (object)associationClass;
        tEMPAssociationClass.DataType = associationClass.GetType().Name;
return tEMPAssociationClass;

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Extension"))) 
            { 
var extension = new Extension();
        SetBaseAttribute(extension, dataItem);
return extension;

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("CommunicationPath"))) 
            { 
var communicationPath = new CommunicationPath();
        SetBaseAttribute(communicationPath, dataItem);
return communicationPath;

        }

        var association = new Association();
        SetBaseAttribute(association, dataItem);
return association;

}
        /// <summary>
        /// Wraps an AssociationClass in a TEMPAssociation, so that an association-class item can be
        /// returned wherever CreateAssociation is expected to return an association.
        /// </summary>
        private TEMPAssociation CreateTEMPAssociation(DataItem dataItem, bool isSimple = false) 
{
        var tEMPAssociation = new TEMPAssociation();
        tEMPAssociation.Tag = (object)CreateAssociationClass(dataItem, isSimple);
// When TryGetRealDataAndType succeeds, its output replaces the created AssociationClass as the
// Tag.
if (TryGetRealDataAndType((object)tEMPAssociation.Tag, out var nodeElement)) {
            tEMPAssociation.Tag = nodeElement;
}

        // DataType follows whatever Tag ends up holding, and it is null when Tag is null.
        tEMPAssociation.DataType = ((object)tEMPAssociation.Tag)?.GetType().Name;
return tEMPAssociation;

}
        /// <summary>
        /// Builds an AssociationClass in three stages. It sets base attributes, fills the
        /// class-level members, and then attaches an association built from the same DataItem.
        /// </summary>
        private AssociationClass CreateAssociationClass(DataItem dataItem, bool isSimple = false) 
{
        var associationClass = new AssociationClass();
        SetBaseAttribute(associationClass, dataItem);
if (isSimple) {
            AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

if (isSimple) {
return associationClass;

        }

if (DecideIsFullCreatedData(((DataProperty)dataItem).Id)) {
return associationClass;

        }

        FillChildItemsForClass(associationClass, dataItem);
        // For an item whose schema derives from AssociationClass, CreateAssociation leads back to
        // CreateTEMPAssociation and this method with the same item. That second pass stops before
        // this line only if DecideIsFullCreatedData reports the id.
        associationClass.setAssociation(CreateAssociation(dataItem, isSimple: false));
return associationClass;

}

#endregion

#region CreateStructuredClassifiers


        /// <summary>
        /// Delegates to the Behavior, Node, Component, AssociationClass or Stereotype creator,
        /// tested in that order. Any other item becomes a plain Class_ with class-level members
        /// filled.
        /// </summary>
        private Class_ CreateClass(DataItem dataItem, bool isSimple = false) 
{
// A schema that derives from more than one of these bases is handled by the first matching test;
// for example, a Behavior subtype never reaches the Node test.
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Behavior"))) {
return CreateBehavior(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Node"))) {
return CreateNode(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Component"))) {
return CreateComponent(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("AssociationClass"))) {
return CreateAssociationClass(dataItem, isSimple);

        }

if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Stereotype"))) {
return CreateStereotype(dataItem, isSimple);

        }

        var result = new Class_();
        SetBaseAttribute(result, dataItem);
if (isSimple) {
            AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

if (isSimple) {
return result;

        }

if (DecideIsFullCreatedData(((DataProperty)dataItem).Id)) {
return result;

        }

        FillChildItemsForClass(result, dataItem);
return result;

}
        /// <summary>
        /// Creates the element that matches the item's schema and wraps it in a
        /// TEMPClassForEncapsulatedClassifier. The created element is stored in Tag, and its
        /// runtime type name is stored in DataType.
        /// </summary>
        private TEMPClassForEncapsulatedClassifier CreateTempClassForEncapsulatedClassifier(DataItem dataItem, bool isSimple = false) 
{
        var tempClassForEncapsulatedClassifier = new TEMPClassForEncapsulatedClassifier();
// An if-else chain, so exactly one creator runs; anything that does not match falls through to
// CreateClass, which repeats some of these schema tests itself.
if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Behavior"))) 
            { 
            tempClassForEncapsulatedClassifier.Tag = (object)CreateBehavior(dataItem, isSimple);

}
 else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Node"))) 
            { 
            tempClassForEncapsulatedClassifier.Tag = (object)CreateNode(dataItem, isSimple);

}
 else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Component"))) 
            { 
            tempClassForEncapsulatedClassifier.Tag = (object)CreateComponent(dataItem, isSimple);

}
 else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Association"))) 
            { 
            tempClassForEncapsulatedClassifier.Tag = (object)CreateAssociation(dataItem, isSimple);

}
 else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("Stereotype"))) 
            { 
            tempClassForEncapsulatedClassifier.Tag = (object)CreateStereotype(dataItem, isSimple);

}
 else 
            { 

            tempClassForEncapsulatedClassifier.Tag = (object)CreateClass(dataItem, isSimple);

}

// TryGetRealDataAndType may replace the Tag with a different object, and DataType is taken
// afterwards so that it names the final Tag's type.
if (TryGetRealDataAndType((object)tempClassForEncapsulatedClassifier.Tag, out var nodeElement)) {
            tempClassForEncapsulatedClassifier.Tag = nodeElement;
}

        tempClassForEncapsulatedClassifier.DataType = ((object)tempClassForEncapsulatedClassifier.Tag)?.GetType().Name;
return tempClassForEncapsulatedClassifier;

}
        /// <summary>
        /// Builds a Collaboration in three stages. It fills the structured-classifier members,
        /// resolves each id in "collaborationRole" into a connectable element, and adds child items
        /// that TryGetChildDataItems finds for the Behavior schema as owned behaviors.
        /// </summary>
        private Collaboration CreateCollaboration(DataItem dataItem, bool isSimple = false) 
{
        var collaboration = new Collaboration();
        SetBaseAttribute(collaboration, dataItem);
if (isSimple) {
            AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

if (isSimple) {
return collaboration;

        }

if (DecideIsFullCreatedData(((DataProperty)dataItem).Id)) {
return collaboration;

        }

        FillChildItemsForStructuredClassifier(collaboration, dataItem);
// Ids that are not found, and elements that IsNotNullNodeElement rejects, are skipped without any
// error.
if (ExtendMethodService.TryGetDataProperty(dataItem, "collaborationRole", out DataProperty? collaborationRole)) {
foreach (var collaborationRoleName in GeneralExtensionClass.ToListBySplit(collaborationRole.Value, ';')) {
if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, collaborationRoleName, out var dataItemCollaborationRoleName)) {
                    var nodeElement = CreateConnectableElement(dataItemCollaborationRoleName);
if (IsNotNullNodeElement(nodeElement)) {
                        collaboration.addCollaborationRole((ConnectableElement)nodeElement);
}

                }

            }

        }

// Owned behaviors are selected by schema through TryGetChildDataItems, whereas collaboration roles
// are selected by id.
if (TryGetChildDataItems(dataItem, CustomizationExtend.ToSchemaId("Behavior"), out var ownedBehaviors)) {
foreach (var ownedBehaviorDataItem in ownedBehaviors) {
                var nodeElement = CreateBehavior(ownedBehaviorDataItem);
if (IsNotNullNodeElement(nodeElement)) {
                    // Owned behaviors are added straight to the ownedBehavior list, with no add
                    // method in between.
                    collaboration.ownedBehavior.Add((Behavior)nodeElement);
}

            }

        }

return collaboration;

}
        /// <summary>
        /// Sets only base attributes; unlike the simple path of CreateCollaboration, it does not
        /// record the id with AddSimpleCreateData.
        /// </summary>
        private Collaboration SimpleCreateCollaboration(DataItem dataItem) 
{
        var collaboration = new Collaboration();
        SetBaseAttribute(collaboration, dataItem);
return collaboration;

}
#endregion
}
}
