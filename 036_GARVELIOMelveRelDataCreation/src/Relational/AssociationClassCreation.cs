/*
 * Creates an association-class element from a toolbar action, builds the end elements on both
 * sides of the association together with matching members inside the association class, and later
 * writes the end names and multiplicities onto the diagram line. CreateNewByToolbutton creates and
 * registers the item, then calls SpecialProcessingAfterCreation, which adds the ends and links
 * each to the association through "createRef" relations in the package owner's model.
 * SpecialProcessingAfterToolbuttonCreation reads back the relations tagged "lineStart" and
 * "lineEnd" to refresh the line texts. That post-processing therefore finds nothing unless the
 * creation step has already stored those tagged relations. All three methods work on the shared
 * SingleApp.Instance().CurrentWork.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// AssociationClass（关联类）创建
    /// 创建关联后，依次创建结束端、开始端元素，并在关联类中创建对应的Property或ParticipantProperty
    /// </summary>
    public class AssociationClassCreation : RelationalDataCreation
    {
        /// <summary>
        /// Builds the association class in a fixed order: create, attach stereotypes, name, fill
        /// defaults, register in the model and tree, then create the ends. It returns the
        /// registered item.
        /// </summary>
        public override DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            var data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, this.SchemaId, ownerId);
            data.SourceId = sourceId;
            data.TargetId = targetId;
            // The ownerId passed in is only provisional. The owner computed here replaces it and
            // is the one AddNewData uses below.
            data.OwnerId = GetMountedOwnerId(data);
            // A null array skips both attaching stereotypes and switching the schema. The Length
            // check stops an empty array from failing at index 0.
            if (additionalSters != null)
            {
                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(data, additionalSters);
                // Only the first extra stereotype can change SchemaId. When its customization item
                // is found, the item's Id becomes the schema, so naming and the later end-element
                // lookups use that schema.
                if (additionalSters.Length > 0 && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, additionalSters[0], out CustomizationItem stereotypeitem))
                {
                    data.SchemaId = stereotypeitem.Id;
                }
            }
            // The name is computed after any schema switch, so it is derived from the item in its
            // final form.
            data.Value = GetIncrementName(data);
            FillDefaultPropertyBy(data, toolBarButton);
            // The item is registered under the recomputed OwnerId before its tree node is added
            // and before any ends are created beneath it.
            AddNewData(data, data.OwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.AddNode);
            // IsAllowFocused is turned off while the ends and members are added as tree nodes and
            // is turned back on once they are done.
            TreeViewState.IsAllowFocused = false;
            SpecialProcessingAfterCreation(data);
            TreeViewState.IsAllowFocused = true;
            return data;
        }

        /// <summary>
        /// Does nothing unless the source, the target and the customization access service all
        /// resolve. It then runs two mirrored halves: the end side, typed by the target, and the
        /// start side, typed by the source. Each half creates one end element and one member inside
        /// the association class.
        /// </summary>
        public override void SpecialProcessingAfterCreation(DataItem dataItem)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem sourceData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem targetData) &&
                DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess))
            {
                string endSchemaId = string.Empty;
                string pkgownerId = string.Empty;
                // When the source is a UseCase or Actor, or derives from one, the association
                // itself owns the end element and the end schema is looked up from the
                // association's schema. Otherwise the source owns it and the lookup uses the
                // source's schema. In both cases the lookup is paired with the target's schema.
                if (sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase")) || sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Actor")))
                {
                    pkgownerId = dataItem.Id;
                    endSchemaId = customizationAccess.GetCreateEndElementByAssociation(dataItem.SchemaId, targetData.SchemaId, false);
                }
                else
                {
                    pkgownerId = sourceData.Id;
                    endSchemaId = customizationAccess.GetCreateEndElementByAssociation(sourceData.SchemaId, targetData.SchemaId, false);
                }

                // An empty schema id means this pairing has no end element, so no end, member or
                // relation is created for the target side.
                if (!string.IsNullOrEmpty(endSchemaId))
                {
                    DataItem child = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, endSchemaId, pkgownerId);
                    if (child != null)
                    {
                        AddNewData(child, pkgownerId);

                        // The end takes the target's name only when the target's schema is not
                        // built-in. In this half the name is set after AddNewData; the start half
                        // sets it before.
                        if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, targetData.SchemaId) != SchemaOrigin.BuildIn)
                        {
                            child.Value = targetData.Value;
                        }
                        // The end is typed by the target and gets aggregation "none", isNavigable
                        // "True" and multiplicity "1".
                        ExtendMethodService.TrySetDataPropertyValue(child, "type", targetData.Id);
                        ExtendMethodService.TrySetDataPropertyValue(child, "aggregation", "none");
                        ExtendMethodService.TrySetDataPropertyValue(child, "isNavigable", bool.TrueString);
                        ExtendMethodService.TrySetDataPropertyValue(child, "multiplicity", "1");
                        // The relation is stored only when a package owner is found. Its "lineEnd"
                        // Value is what SpecialProcessingAfterToolbuttonCreation searches for, so
                        // without a package owner the end text on the diagram is not refreshed.
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out BusinessModel model))
                        {
                            var dataRelation = new DataRelation
                            {
                                SourceId = dataItem.Id,
                                TargetId = child.Id,
                                RelationType = "createRef",
                                Value = "lineEnd"
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                        }
                        ProductTreeServiceProxyer.Instance().AddTreeNode(child, TreeOperate.UpdateAll);
                        // Runs after the tree node is updated and applies the same multiplicity
                        // "1" that was written as a property above.
                        SetPropertyByMultiplicity(child, "1");
                        // An association class derived from Block gets a ParticipantProperty whose
                        // "end" points at the end element just created. Any other association
                        // class gets a private Property typed by the target.
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block")))
                        {
                            DataItem participantChild = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ParticipantProperty"), dataItem.Id);
                            if (participantChild != null)
                            {
                                AddNewData(participantChild, dataItem.Id);

                                // This checks the participant's own schema, unlike the end element
                                // above, which checks the target's schema.
                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, participantChild.SchemaId) != SchemaOrigin.BuildIn)
                                {
                                    participantChild.Value = targetData.Value;
                                }
                                ExtendMethodService.TrySetDataPropertyValue(participantChild, "type", targetData.Id);
                                ExtendMethodService.TrySetDataPropertyValue(participantChild, "end", child.Id);
                                // The model variable is reused. This relation carries no Value, so
                                // the "lineStart" and "lineEnd" queries never return it.
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out model))
                                {
                                    var dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = participantChild.Id,
                                        RelationType = "createRef"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                                }
                                ProductTreeServiceProxyer.Instance().AddTreeNode(participantChild, TreeOperate.UpdateAll);
                            }
                        }
                        else
                        {
                            // child is reassigned here, so the end element is no longer referenced
                            // after this point in the half.
                            child = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("Property"), dataItem.Id);
                            if (child != null)
                            {
                                AddNewData(child, dataItem.Id);

                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, child.SchemaId) != SchemaOrigin.BuildIn)
                                {
                                    child.Value = targetData.Value;
                                }

                                // The member is typed by the target, the same as the end element,
                                // but it gets visibility "private" and no multiplicity.
                                ExtendMethodService.TrySetDataPropertyValue(child, "type", targetData.Id);
                                ExtendMethodService.TrySetDataPropertyValue(child, "visibility", "private");
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out model))
                                {
                                    var dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = child.Id,
                                        RelationType = "createRef"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                                }
                                ProductTreeServiceProxyer.Instance().AddTreeNode(child, TreeOperate.UpdateAll);
                            }
                        }
                    }
                }


                // The start half mirrors the end half with the roles swapped. It checks whether
                // the target is a UseCase or Actor, gives ownership to the target otherwise, and
                // pairs the lookup with the source's schema.
                string startSchemaId = string.Empty;
                pkgownerId = string.Empty;
                if (targetData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase")) || targetData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Actor")))
                {
                    pkgownerId = dataItem.Id;
                    startSchemaId = customizationAccess.GetCreateEndElementByAssociation(dataItem.SchemaId, sourceData.SchemaId, false);
                }
                else
                {
                    pkgownerId = targetData.Id;
                    startSchemaId = customizationAccess.GetCreateEndElementByAssociation(targetData.SchemaId, sourceData.SchemaId, false);
                }

                // As with the end half, an empty schema id skips every creation on the source
                // side.
                if (!string.IsNullOrEmpty(startSchemaId))
                {
                    DataItem child = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, startSchemaId, pkgownerId);
                    if (child != null)
                    {
                        // The name condition checks the source's schema, and the value is assigned
                        // before the element is registered.
                        if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, sourceData.SchemaId) != SchemaOrigin.BuildIn)
                        {
                            child.Value = sourceData.Value;
                        }

                        AddNewData(child, pkgownerId);
                        // The start end is typed by the source and gets the same aggregation,
                        // navigability and multiplicity defaults as the end side.
                        ExtendMethodService.TrySetDataPropertyValue(child, "type", sourceData.Id);
                        ExtendMethodService.TrySetDataPropertyValue(child, "aggregation", "none");
                        ExtendMethodService.TrySetDataPropertyValue(child, "isNavigable", bool.TrueString);
                        ExtendMethodService.TrySetDataPropertyValue(child, "multiplicity", "1");
                        // Tagged "lineStart" so that the diagram refresh can tell this end from
                        // the "lineEnd" one. Like the end side, it needs a package owner.
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out BusinessModel model))
                        {
                            var dataRelation = new DataRelation
                            {
                                SourceId = dataItem.Id,
                                TargetId = child.Id,
                                RelationType = "createRef",
                                Value = "lineStart"
                            };

                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                        }
                        ProductTreeServiceProxyer.Instance().AddTreeNode(child, TreeOperate.UpdateAll);
                        SetPropertyByMultiplicity(child, "1");

                        // The same Block test decides between a ParticipantProperty linked through
                        // "end" and a private Property, this time typed by the source.
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block")))
                        {
                            DataItem participantChild = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ParticipantProperty"), dataItem.Id);
                            if (participantChild != null)
                            {
                                AddNewData(participantChild, dataItem.Id);

                                // As on the end side, this checks the participant's own schema,
                                // not the source's.
                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, participantChild.SchemaId) != SchemaOrigin.BuildIn)
                                {
                                    participantChild.Value = sourceData.Value;
                                }

                                ExtendMethodService.TrySetDataPropertyValue(participantChild, "type", sourceData.Id);
                                ExtendMethodService.TrySetDataPropertyValue(participantChild, "end", child.Id);
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out model))
                                {
                                    var dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = participantChild.Id,
                                        RelationType = "createRef"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                                }
                                ProductTreeServiceProxyer.Instance().AddTreeNode(participantChild, TreeOperate.UpdateAll);
                            }
                        }
                        else
                        {
                            // child is reassigned again, so the start element reference is dropped
                            // once the Property is created.
                            child = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("Property"), dataItem.Id);
                            if (child != null)
                            {
                                AddNewData(child, dataItem.Id);

                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, child.SchemaId) != SchemaOrigin.BuildIn)
                                {
                                    child.Value = sourceData.Value;
                                }

                                ExtendMethodService.TrySetDataPropertyValue(child, "type", sourceData.Id);
                                ExtendMethodService.TrySetDataPropertyValue(child, "visibility", "private");
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out model))
                                {
                                    var dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = child.Id,
                                        RelationType = "createRef"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, model.Id, dataRelation);
                                }
                                ProductTreeServiceProxyer.Instance().AddTreeNode(child, TreeOperate.UpdateAll);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理Association的多重性显示在图上
        /// </summary>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem? data, IElement line, IElement source, IElement target)
        {
            // A null item means nothing was created, so there is nothing to draw.
            if (data == null) return;

            //如果是扩展关联，起始端多重性，结束端多重性不进行创建；用例规范化的结果
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension"))) return;

            // If the data-item access service is unavailable, the line keeps its current texts.
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess diaccesser))
            {
                // Only the first related item is used. If several "lineStart" relations exist, the
                // rest are ignored.
                List<DataItem> lineStartdataList = diaccesser.GetAssociatedDataItemBySource(data.Id, "createRef", "lineStart");
                if (lineStartdataList != null && lineStartdataList.Count > 0)
                {
                    DataItem lineStartData = lineStartdataList[0];
                    // The start end's Value is shown as the participant text at the line's start.
                    // The PropertyItem gets an empty first argument and the same value twice.
                    ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.创建连线起始端文本,
                        MapRefreshSecondType.参与者文本, new PropertyItem("", lineStartData.Value, lineStartData.Value));
                    if (ExtendMethodService.TryGetDataProperty(lineStartData, "multiplicity", out DataProperty multiplicityProperty))
                    {
                        string multiplicity = string.Empty;
                        // "Unspecified" is shown as empty text. Any other value, such as the "1"
                        // set during creation, is shown as it is.
                        if (multiplicityProperty.Value != "Unspecified")
                        {
                            multiplicity = multiplicityProperty.Value;
                        }
                        ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.创建连线起始端文本,
                            MapRefreshSecondType.多重性, new PropertyItem("", multiplicity, multiplicity));
                    }
                }

                // This mirrors the start side, using the "lineEnd" relation to fill the texts at
                // the line's end.
                List<DataItem> lineEnddataList = diaccesser.GetAssociatedDataItemBySource(data.Id, "createRef", "lineEnd");
                if (lineEnddataList != null && lineEnddataList.Count > 0)
                {
                    DataItem lineEndData = lineEnddataList[0];
                    ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.创建连线结束端文本,
                        MapRefreshSecondType.参与者文本, new PropertyItem("", lineEndData.Value, lineEndData.Value));
                    if (ExtendMethodService.TryGetDataProperty(lineEndData, "multiplicity", out DataProperty multiplicityProperty))
                    {
                        string multiply = string.Empty;
                        // The same rule applies here: "Unspecified" becomes an empty string, so no
                        // multiplicity label appears at this end.
                        if (multiplicityProperty.Value != "Unspecified")
                        {
                            multiply = multiplicityProperty.Value;
                        }
                        ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.创建连线结束端文本,
                            MapRefreshSecondType.多重性, new PropertyItem("", multiply, multiply));
                    }
                }
            }
        }
    }
}
