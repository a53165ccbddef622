/*
 * Decides whether a canvas shape may be re-attached to another container, asks the user to confirm
 * when that would move the element's ownership, re-homes a part's data under a newly created
 * block, and turns stereotype ids into display labels. Canvas_AllowAttachIDChanged reads
 * CurrentCanvas, CurrentMapsetModel, DiagramObject and Global.AttachIDChangedNotice, and returns
 * false to veto the change. Canvas_GetStereotypeConversion branches on the isCreatingByCommand,
 * tempDragSchemaId and CurrentCreatingInfo members and on the language setting.
 * MovePartToPartChangeData changes model data, then refreshes the product tree so it shows the new
 * location, icon and name.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Word;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel, GARVELIO.MelveRel.Interface.IDiagramOperate
    {
        /// <summary>
        /// Checks run in a fixed order: read-only canvas, pending tree edits, the notice setting,
        /// then schema-specific confirmation prompts. Any answer other than Yes returns false;
        /// every other path ends in true.
        /// </summary>
        private bool Canvas_AllowAttachIDChanged(IShape arg1, string oldAttachaId, string NewAttachId)
        {
            if (this.CurrentCanvas.PermissionType == PermissionType.OnlyRead)
            {
                return false;
            }

            // Only shapes that carry a data item are checked; if that item's tree node is not
            // Unmodified, the re-attach is refused before any prompt.
            if (arg1.TryGetDataItem(out DataItem data) && ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(data.Id) != DataItemState.Unmodified)
            {
                return false;
            }

            // With the setting at 0 every change is allowed silently; at 1, only package-view
            // diagrams go on to the checks below; any other value runs all of them.
            if (Global.AttachIDChangedNotice == 0)
            {
                return true;
            }
            else if (Global.AttachIDChangedNotice == 1)
            {
                if (this.DiagramObject.BaseType != UMLDiagramType.PACKAGE_VIEW) { return true; }
            }

            // 归属发生变化
            if (!string.IsNullOrEmpty(NewAttachId))
            {
                // The container is the source of the first relation whose target is the new attach
                // id. If any of the three lookups fails, nothing is asked and the method falls
                // through to true.
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(NewAttachId, out var newAttachRela) 
                    && arg1.TryGetDataItem(out DataItem sData)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(newAttachRela[0].SourceId, out DataItem attachData))
                {
                    // 活动分区
                    if (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("ActivityPartition"))
                        || CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("InterruptibleActivityRegion")))
                    {
                        // For partitions and interruptible regions, the prompt appears only when
                        // the element's owner differs from the current mapset's owner.
                        if (sData.OwnerId != CurrentMapsetModel.OwnerId)
                        {
                            if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                            {
                                return false;
                            }
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("Property")))
                    {
                        // A Property container prompts when its "type" property points to an item
                        // derived from Class.
                        if (ExtendMethodService.TryGetDataProperty(attachData, "type", out DataProperty dataProperty)
                            && SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem invariance)
                            && CustomizationExtend.IsGeneralizationFrom(invariance.SchemaId, CustomizationExtend.ToSchemaId("Class")))
                        {
                            if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                            {
                                return false;
                            }
                        }
                        else if ((CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("PartProperty")) && CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("Property")))
                            || (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("ReferenceProperty")) && CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("ReferenceProperty")))
                            || (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("ConstraintProperty")) && CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("ConstraintProperty")))
                            || (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("objectiveFunction")) && CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("objectiveFunction"))))
                        {
                            // The container/element pairs are PartProperty with Property, and
                            // like-with-like for ReferenceProperty, ConstraintProperty and
                            // objectiveFunction; other pairs in a Property container pass
                            // silently.
                            if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                            {
                                return false;
                            }
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("Node")))
                    {
                        // Node containers prompt only for Artifact or Interface elements, and only
                        // when the owners differ; other element kinds pass without a prompt.
                        if (CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("Artifact"))
                            || CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("Interface")))
                        {
                            if (sData.OwnerId != CurrentMapsetModel.OwnerId)
                            {
                                if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("UseCase")))
                    {
                        // This branch tests the element, not the container, and is reached only
                        // when none of the container tests above matched: a UseCase dropped into a
                        // Class-derived container.
                        if (CustomizationExtend.IsGeneralizationFrom(attachData.SchemaId, CustomizationExtend.ToSchemaId("Class")))
                        {
                            if (sData.OwnerId != CurrentMapsetModel.OwnerId)
                            {
                                if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else if (!CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("Diagram")))
                    {
                        // Any remaining non-Diagram element prompts whatever the owners are;
                        // Diagram elements pass at once.
                        if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }                
            }
            else
            {
                // An empty new id means the shape is being detached, so the old container is found
                // the same way through the old attach id.
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(oldAttachaId, out var oldAttachaRela)
                    && arg1.TryGetDataItem(out DataItem sDataItem) && SingleApp.Instance().CurrentWork.TryGetDataItem(oldAttachaRela[0].SourceId, out DataItem oldAttach))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(sDataItem.SchemaId, CustomizationExtend.ToSchemaId("Diagram")))
                    {
                        return true;
                    }

                    // Confirmation is asked only when TryChangeOwnerByAttach succeeds and reports
                    // an id other than the old container's id.
                    if (TryChangeOwnerByAttach(sDataItem, oldAttach, out string changeId))
                    {
                        if (oldAttach.Id != changeId)
                        {
                            if (SyncQuestion("归属将发生变化，是否继续？", SysMessageBoxButtons.YesNo) != SysDialogResult.Yes)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Reached by every path that was not vetoed, including failed lookups.
            return true;
        }

        /// <summary>
        /// Creates a new type for the property attachData and moves sData into it. Elements derived
        /// from ConstraintProperty or objectiveFunction get a ConstraintBlock; all others get a
        /// Block.
        /// </summary>
        private void MovePartToPartChangeData(DataItem sData, DataItem attachData)
        {
            var schemaId = CustomizationExtend.ToSchemaId("Block");
            if (CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("ConstraintProperty"))
                || CustomizationExtend.IsGeneralizationFrom(sData.SchemaId, CustomizationExtend.ToSchemaId("objectiveFunction")))
            {
                schemaId = CustomizationExtend.ToSchemaId("ConstraintBlock");
            }

            // The new type is placed one level above the property's owner. For example, a property
            // owned by block B inside package P gives a type created in P. If B cannot be found,
            // the property's own owner is used.
            var ownerId = attachData.OwnerId;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(attachData.OwnerId, out var parentData))
            {
                ownerId = parentData.OwnerId;
            }

            // The creation service is chosen by schema id, and the new item takes the property's
            // Value as its name argument.
            var data = DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
                .CreateNew(ownerId, attachData.Value);
            // The tree node is moved only when the ownership change reports success.
            if (SingleApp.Instance().CurrentWork.SetDataItemOwnership(sData.Id, data.Id))
            {
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(sData);
            }

            // The property's "type" is pointed at the new item whether or not the move above
            // succeeded.
            attachData.TrySetDataPropertyValue("type", data.Id);

            // Only a ConstraintBlock type makes the property take the ConstraintProperty
            // stereotype and get its tree icon refreshed.
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ConstraintBlock")))
            { 
                List<string> stereotypeIds = new List<string>();
                stereotypeIds.Add(CustomizationExtend.ToStereotypeId("ConstraintProperty"));

                SingleApp.Instance().CurrentWork.TryApplyNewStereotype(attachData, stereotypeIds.ToArray());
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(attachData);
            }

            // The name refresh runs on every path, after the type and stereotype changes.
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(attachData);
        }

        /// <summary>
        /// Maps each stereotype in arg to the label shown on the element. An empty arg gives an
        /// empty array, and entries whose lookups fail add nothing, so the result can be shorter
        /// than arg.
        /// </summary>
        private string[] Canvas_GetStereotypeConversion(IElement ele, string[] arg)
        {
            List<string> results = new List<string>();
            foreach (var c in arg)
            {
                if (!isCreatingByCommand)
                {
                    if (LocalConfiger.Instance().IsStereotypeChinese)
                    {
                        // While a creation is active, the label comes from the term matching the
                        // creation's first customization target, not from c. So two stereotypes in
                        // arg give two copies of the same term.Chinese.
                        if (CurrentCreatingInfo.IsValid())
                        {
                            var term = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Id == CurrentCreatingInfo.Customization.CustomizationTarget[0]);
                            if (term != null)
                            {
                                results.Add(term.Chinese);
                            }
                            else
                            {
                                // Without a matching term, the schema name of c is used when c
                                // resolves to a schema.
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(c, out var item))
                                {
                                    results.Add(item.NameAs);
                                }
                                else
                                {
                                    // Otherwise the creation's target schema decides.
                                    // AssociationClass with "block" and toolbar map type "10000"
                                    // get fixed captions. Any other non-empty c gets the target's
                                    // NameAs, and an empty c adds nothing.
                                    if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(CurrentCreatingInfo.Customization.CustomizationTarget[0], out var target))
                                    {
                                        if (target.Name == "AssociationClass" && c == "block")
                                        {
                                            results.Add("模块");
                                        }
                                        else if (CurrentCreatingInfo.ToolBarButton.MapType == "10000")
                                        {
                                            results.Add("元类");
                                        }
                                        else if (!string.IsNullOrEmpty(c))
                                        {
                                            results.Add(target.NameAs);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no active creation, an existing element shows its customization
                            // caption; an element without a data item falls back to the schema
                            // name of c.
                            if (ExtendMethodService.TryGetDataItem(ele, out DataItem data))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(data.SchemaId, out CustomizationItem customization))
                                {
                                    results.Add(customization.Caption);
                                }
                            }
                            else
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(c, out var item))
                                {
                                    results.Add(item.NameAs);
                                }
                            }
                        }
                    }
                    else
                    {
                        // When labels are not Chinese outside command creation, the input array
                        // comes back unchanged on the first pass, before anything is added.
                        return arg;
                    }
                }
                else
                {
                    if (LocalConfiger.Instance().IsStereotypeChinese)
                    {
                        // In command creation, a label is produced only for a non-empty c when the
                        // dragged schema id resolves to a customization item.
                        if (!string.IsNullOrEmpty(c) && !string.IsNullOrEmpty(this.tempDragSchemaId) &&
                            SingleApp.Instance().CurrentWork.TryGetCustomizationItem(this.tempDragSchemaId, out var customization))
                        {
                            // The null-conditional makes a missing Customization yield a null id,
                            // which matches no term.
                            var term = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Id == CurrentCreatingInfo.Customization?.CustomizationTarget[0]);
                            if (term != null)
                            {
                                results.Add(term.Chinese);
                            }
                            else
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(customization.CustomizationTarget[0], out var item))
                                {
                                    // This returns a one-element array at once, dropping labels
                                    // already collected and the remaining entries of arg.
                                    return new string[] { item.NameAs };
                                }
                            }
                        }
                    }
                    else
                    {
                        // In command creation without Chinese labels, each stereotype passes
                        // through as given.
                        results.Add(c);
                    }
                }
            }

            return results.ToArray();
        }
    }
}
