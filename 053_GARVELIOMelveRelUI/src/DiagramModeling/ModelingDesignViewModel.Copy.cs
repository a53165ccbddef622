/*
 * Copies diagram elements into the current mapset and links each copy to the model data behind it.
 * For every element, a transformed item is added to the current work. A data relation then points
 * it at one of three things: the business object of a text element, a fresh copy of the backing
 * data, or the original backing data. Which one is chosen depends on the current diagram's schema
 * (UMLClass, UMLClassDiagram or Activity) and on whether the backing data sits under an
 * Interaction, Region or Activity container that belongs elsewhere. Copied backing data is stored,
 * added to the product tree and linked before the loop moves on, so the shared fallback relation
 * at the end is skipped for it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.UI.DiagramModeling {
    /// <summary>
    /// UML建模设计页
    /// 核心类
    /// 复制拷贝
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate {

        /// <summary>
        /// Handles one copy request: args.Elements lists the source elements, and args.Dicts maps
        /// each element's ID to the id whose target relations locate the original's backing data.
        /// </summary>
        private void AsynCopyMapElements(ElementArgs args) {

            foreach (var element in args.Elements) {

                // The new item is built against CurrentMapsetModel.Id, so it belongs to the
                // diagram being edited; it is added to the work before any relation targeting
                // newItem.Id is created.
                var newItem = ExtendMethodService.Transform(element, CurrentMapsetModel.Id);
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, newItem);

                // A text element whose business object has a package owner gets only a relation
                // from that business object to the copy; none of the diagram-specific branches run
                // for it.
                if (element is ITextMeta && !string.IsNullOrEmpty(element.BusinessID) &&
                    DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                        element.BusinessID, out var myPackage)) {
                    var relation = new DataRelation() {
                        SourceId = element.BusinessID,
                        TargetId = newItem.Id
                    };
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, myPackage.Id, relation);
                } else if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,
                            args.Dicts[element.ID], out var myRelations)) {
                    // Only the first relation targeting the original is used, and its SourceId is
                    // taken as the model data behind the original element.
                    var myRelation = myRelations[0];
                    #region 类图
                    // The three diagram checks form one if/else-if chain, so a failed data lookup
                    // inside this branch does not try the later branches; control goes straight to
                    // the fallback relation.
                    if (MetaDiagramExtend.IsGeneralizationFrom(CurrentMapsetModel.SchemaId,
                            UMLDiagramType.UMLClass)) {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                myRelation.SourceId, out var data)) {
                            // Counts how many owners above the data's direct owner are climbed
                            // before an Interaction is reached; 0 means the direct owner is itself
                            // the Interaction.
                            var result = 0;
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                    data.OwnerId, out var parent)) {
                                // Walks up the owner chain until an Interaction is found or the
                                // chain ends. Example: data → A (not Interaction) → B
                                // (Interaction) runs the body once, leaving parent = B and result
                                // = 1.
                                while (!CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                           CustomizationExtend.ToSchemaId("Interaction",
                                               SchemaOrigin.Default), false, false)) {
                                    // Stops at a root item (empty OwnerId) or at an owner id that
                                    // is not present in the current work.
                                    if (string.IsNullOrEmpty(parent.OwnerId) || !DataExtends.TryGetDataItem(
                                            SingleApp.Instance().CurrentWork,
                                            parent.OwnerId, out var thisParent)) {
                                        break;
                                    }
                                    parent = thisParent;
                                    result++;
                                }
                                // The loop can also exit by break, so the kind is checked again. A
                                // copy is made only when the Interaction found is not the current
                                // mapset's owner, that is, when pasting into a different
                                // interaction.
                                if (CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                        CustomizationExtend.ToSchemaId("Interaction",
                                            SchemaOrigin.Default), false, false) && parent.Id != CurrentMapsetModel.OwnerId) {
                                    var newData = CopyExtends.CopyNew(data);
                                    // When result is 0 the copy is placed directly under the
                                    // mapset's owner. Otherwise its owner is the source of the
                                    // first relation targeting newItem.AttachId. If AttachId is
                                    // empty or nothing is found, newData keeps the OwnerId that
                                    // CopyNew gave it.
                                    if (result == 0) {
                                        newData.OwnerId = CurrentMapsetModel.OwnerId;
                                    } else if (!string.IsNullOrEmpty(newItem.AttachId) && DataExtends.TryGetDataRelationByTarget(
                                                   SingleApp.Instance().CurrentWork, newItem.AttachId, out var exisList) &&
                                               DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                                   exisList[0].SourceId, out var exist)) {
                                        newData.OwnerId = exist.Id;
                                    }

                                    // The copy is committed only when the mapset's owner has a
                                    // package. Without one, nothing is stored, and control falls
                                    // through to the fallback, which links the new element to the
                                    // original data.
                                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                                            CurrentMapsetModel.OwnerId, out var package)) {
                                        DataStorageService.Instance().AddNewData(newData, package.Id);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(newData);
                                        // This relation points the new element at its own copied
                                        // data rather than at the original's.
                                        var Relation = new DataRelation() {
                                            SourceId = newData.Id,
                                            TargetId = newItem.Id
                                        };
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork,
                                            package.Id, Relation);
                                        // Skips the fallback relation so the new element is not
                                        // also linked to the original data.
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    #region 包图
                    else if (MetaDiagramExtend.IsGeneralizationFrom(CurrentMapsetModel.SchemaId,
                                 UMLDiagramType.UMLClassDiagram)) {
                        // Same pattern as the UMLClass branch, but the walk climbs to a Region
                        // container instead of an Interaction.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                myRelation.SourceId, out var data)) {
                            var result = 0;
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                    data.OwnerId, out var parent)) {
                                while (!CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                           CustomizationExtend.ToSchemaId("Region",
                                               SchemaOrigin.Default), false, false)) {
                                    if (string.IsNullOrEmpty(parent.OwnerId) || !DataExtends.TryGetDataItem(
                                            SingleApp.Instance().CurrentWork,
                                            parent.OwnerId, out var thisParent)) {
                                        break;
                                    }
                                    parent = thisParent;
                                    result++;
                                }

                                // Here the copy is made when the Region's own owner, not the
                                // Region itself, differs from the mapset's owner.
                                if (CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                        CustomizationExtend.ToSchemaId("Region",
                                            SchemaOrigin.Default), false, false) && parent.OwnerId != CurrentMapsetModel.OwnerId) {
                                    var newData = CopyExtends.CopyNew(data);
                                    if (result == 0) {
                                        // When result is 0 the owner is derived from the pasted
                                        // element through GetOwnerByElement rather than from the
                                        // mapset.
                                        newData.OwnerId = GetOwnerByElement(element);
                                    } else if (!string.IsNullOrEmpty(newItem.AttachId) && DataExtends.TryGetDataRelationByTarget(
                                                   SingleApp.Instance().CurrentWork, newItem.AttachId, out var exisList) &&
                                               DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                                   exisList[0].SourceId, out var exist)) {
                                        newData.OwnerId = exist.Id;
                                    }

                                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                                            CurrentMapsetModel.OwnerId, out var package)) {
                                        // This branch stores the copy through DataExtends.AddNew
                                        // and inserts the tree node with TreeOperate.Insert. The
                                        // other two branches use DataStorageService and the
                                        // default AddTreeNode instead.
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork,
                                            package.Id, newData);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(newData, TreeOperate.Insert);
                                        var Relation = new DataRelation() {
                                            SourceId = newData.Id,
                                            TargetId = newItem.Id
                                        };
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork,
                                            package.Id, Relation);
                                        // As in the other branches, skipping here prevents a
                                        // second relation to the original data.
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    #region 活动图
                    else if (MetaDiagramExtend.IsGeneralizationFrom(CurrentMapsetModel.SchemaId,
                                 UMLDiagramType.Activity) &&
                             DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                 myRelation.SourceId, out var data)) {
                        // The schema check and the source-data lookup share one condition, so a
                        // missing source item leads directly to the fallback relation.
                        var result = 0;
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                data.OwnerId, out var parent)) {
                            // Climbs to an Activity ancestor; result again counts the steps above
                            // the direct owner.
                            while (!CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                       CustomizationExtend.ToSchemaId("Activity",
                                           SchemaOrigin.Default), false, false)) {
                                if (string.IsNullOrEmpty(parent.OwnerId) || !DataExtends.TryGetDataItem(
                                        SingleApp.Instance().CurrentWork,
                                        parent.OwnerId,
                                        out var thisParent)) {
                                    break;
                                }
                                parent = thisParent;
                                result++;
                            }
                            // A copy is made only when the Activity found is not the owner of the
                            // current mapset.
                            if (CustomizationExtend.IsGeneralizationFrom(parent.SchemaId,
                                    CustomizationExtend.ToSchemaId("Activity",
                                        SchemaOrigin.Default), false, false) && parent.Id != CurrentMapsetModel.OwnerId) {
                                var newData = CopyExtends.CopyNew(data);
                                if (result == 0) {
                                    // A direct child of the Activity becomes a child of the
                                    // mapset's owner, mirroring the UMLClass branch.
                                    newData.OwnerId = CurrentMapsetModel.OwnerId;
                                } else {
                                    // For deeper items the owner comes from the first relation
                                    // targeting newItem.AttachId; otherwise the OwnerId from
                                    // CopyNew stays.
                                    if (!string.IsNullOrEmpty(newItem.AttachId) && DataExtends.TryGetDataRelationByTarget(
                                            SingleApp.Instance().CurrentWork, newItem.AttachId, out var exisList) &&
                                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,
                                            exisList[0].SourceId, out var exist)) {
                                        newData.OwnerId = exist.Id;
                                    }
                                }

                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                                        CurrentMapsetModel.OwnerId, out var package)) {
                                    DataStorageService.Instance().AddNewData(newData, package.Id);
                                    ProductTreeServiceProxyer.Instance().AddTreeNode(newData);
                                    var Relation = new DataRelation() {
                                        SourceId = newData.Id,
                                        TargetId = newItem.Id
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork,
                                        package.Id, Relation);
                                    // Ends this element's handling once the copy and its relation
                                    // are stored.
                                    continue;
                                }
                            }
                        }
                    }
                    #endregion

                    // Reached whenever no branch ended with continue. It links the new element to
                    // the same source data as the original and stores the relation in the package
                    // that owns that source. If no package owns it, the copy is left without a
                    // relation.
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                            myRelation.SourceId, out var package1)) {
                        var Relation = new DataRelation() {
                            SourceId = myRelation.SourceId,
                            TargetId = newItem.Id
                        };
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, package1.Id,
                            Relation);
                    }
                }
            }
        }
    }
}
