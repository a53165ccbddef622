/*
 * Registers newly placed diagram elements in the current work and links each one to model data.
 * For each element, AsynCreateMapElements picks a branch from its type ID, its business ID and the
 * pending tempValueInCreating value. Depending on the branch, it refreshes the element's image or
 * reference properties, adds a DataRelation under the package owner, reassigns ownership, records
 * annotations, or calls CreateDataInstanceBy to build new data from CurrentCreatingInfo.
 * AddAnnotatedElement keeps a semicolon-joined list of annotated ids on a comment item. The shared
 * fields tempValueInCreating, isCreatingByCommand, CurrentCreatingInfo and
 * EnableExecutionSpecification steer which branch runs.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel: BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Handles every element in the batch in order and returns the dataItem value left at the
        /// end. Each branch that resolves data overwrites that value, so the result comes from the
        /// last element that set one, or is null. The value also carries over between iterations,
        /// so the association-class branch can act on data resolved for an earlier element.
        /// </summary>
        private DataItem AsynCreateMapElements(IElement[] elements, MapSetModel CurrentMapsetModel, Diagram CurrentCanvas)
        {
            DataItem dataItem = null;
            foreach (IElement ele in elements)
            {
                // Read-only text is marked before Transform and AddNew, so the flag is already set
                // when the map element is registered.
                if (ele is ITextMeta meta && !IsAllowEditForText(ele))
                {
                    meta.AllowToEdit = false;
                }
                // ele2 is the registered map element built from ele under the map set's id. Some
                // branches use ele2.Id in relations and others use ele.ID.
                ElementItem ele2 = ExtendMethodService.Transform(ele, CurrentMapsetModel.Id);
                SetElementDefaultMark(ele2);
                SingleApp.Instance().CurrentWork.AddNew(ele2);
                // An element with neither a type ID nor a business ID is still registered, but
                // gets no model link.
                if (string.IsNullOrEmpty(ele.TypeID) && string.IsNullOrEmpty(ele.BusinessID))
                {
                    continue;
                }
                // This branch runs only while a creation value is pending and the element has a
                // type ID. The business-ID branch below is reached only when one of these is
                // empty.
                if (!string.IsNullOrEmpty(tempValueInCreating) && !string.IsNullOrEmpty(ele.TypeID))
                {
                    if (ele.TypeID == "10624")
                    {
                        if (!string.IsNullOrEmpty(tempValueInCreating))
                        {
                            // For type "10624", the pending value itself becomes the image
                            // property, and the element's stereotype is then shown as a caption.
                            ele.RefreshMapElement(MapRefreshFirstType.Image, MapRefreshSecondType.None, new[]
                            {
                                new PropertyItem("", "", tempValueInCreating)
                            });
                            CurrentCanvas.UpdateValue(ele, ele.Stereotype, "VisibleStyle", StereotypeVisibleStyle.Caption);
                        }
                    }
                    else if (ele.TypeID == "10625")
                    {
                        // For type "10625", the pending value is read as a data item id. Nothing
                        // happens if no such item exists.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(tempValueInCreating, out var data16))
                        {
                            dataItem = data16;
                            // The icon comes from the custom diagram that matches the data item's
                            // schema. The relation (data item to map element) is only added when
                            // the map set has a package owner.
                            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(data16.SchemaId, out var mi))
                            {
                                ele.RefreshMapElement(MapRefreshFirstType.Image, MapRefreshSecondType.None, new[]
                                {
                                    new PropertyItem("", "", ProductImageService.Instance().GetSvgPathBy(mi.SVGIcon))
                                });
                                CurrentCanvas.TriggerTextChanged(ele, data16.Value);
                                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(CurrentMapsetModel.Id, out var bm31))
                                {
                                    DataRelation wt3 = new DataRelation
                                    {
                                        SourceId = tempValueInCreating,
                                        TargetId = ele2.Id
                                    };
                                    SingleApp.Instance().CurrentWork.AddNew(bm31.Id, wt3);
                                }
                            }
                            if (ele is IShape s23)
                            {
                                CurrentCanvas.UpdateValue(s23, s23.Stereotype, "VisibleStyle", StereotypeVisibleStyle.Icon);
                            }
                            // The reference id is set even when no custom diagram was found. The
                            // reference kind is "1" for datatype items and "2" for every other
                            // kind.
                            ele.RefreshMapElement(MapRefreshFirstType.ReferenceDataId, MapRefreshSecondType.None, new[]
                            {
                                new PropertyItem("", "", tempValueInCreating)
                            });
                            if (data16.GetDataType() == GARVELIO.MelveRel.CommonClass.EnumDataType.datatype)
                            {
                                ele.RefreshMapElement(MapRefreshFirstType.ReferenceDataKind, MapRefreshSecondType.None, new[]
                                {
                                    new PropertyItem("", "", "1")
                                });
                            }
                            else
                            {
                                ele.RefreshMapElement(MapRefreshFirstType.ReferenceDataKind, MapRefreshSecondType.None, new[]
                                {
                                    new PropertyItem("", "", "2")
                                });
                            }
                        }
                    }
                    else if (ele.TypeID == "10663")
                    {
                        // For type "10663", the relation runs the other way: the map element is
                        // the source and the data item is the target.
                        if (!string.IsNullOrEmpty(tempValueInCreating) && SingleApp.Instance().CurrentWork.TryGetDataItem(tempValueInCreating, out var data15))
                        {
                            SetContentShape(ele, data15);
                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(CurrentMapsetModel.Id, out var bm32))
                            {
                                DataRelation wt4 = new DataRelation
                                {
                                    SourceId = ele2.Id,
                                    TargetId = tempValueInCreating
                                };
                                SingleApp.Instance().CurrentWork.AddNew(bm32.Id, wt4);
                            }
                        }
                    }
                    else if (SingleApp.Instance().CurrentWork.TryGetDataItem(tempValueInCreating, out var data14))
                    {
                        dataItem = data14;
                        CurrentCanvas.TriggerTextChanged(ele, data14.Value);
                        if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(CurrentMapsetModel.Id, out var bm33))
                        {
                            DataRelation wt5 = new DataRelation
                            {
                                SourceId = tempValueInCreating,
                                TargetId = ele2.Id
                            };
                            SingleApp.Instance().CurrentWork.AddNew(bm33.Id, wt5);
                        }
                        // Save state "0" is set only for items whose tree node is still in the Add
                        // state.
                        if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(data14.Id) == DataItemState.Add)
                        {
                            ele.RefreshMapElement(MapRefreshFirstType.SaveState, MapRefreshSecondType.None, new[]
                            {
                                new PropertyItem("", "", "0")
                            });
                        }
                        // This compares against the exact string "True", so a value like "true"
                        // does not mark the element abstract.
                        if (ExtendMethodService.TryGetDataProperty(data14, "isAbstract", out var prop) && prop.Value == "True")
                        {
                            ele.RefreshMapElement(MapRefreshFirstType.Abstract, MapRefreshSecondType.None, new[]
                            {
                                new PropertyItem("", "", "1")
                            });
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(ele.BusinessID))
                {
                    // Here the package owner is looked up from the data item's own id, not from
                    // the map set. DisplayInnerStructure runs only when that owner exists.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(ele.BusinessID, out var dataItemOfMapElement8))
                    {
                        dataItem = dataItemOfMapElement8;
                        if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(dataItemOfMapElement8.Id, out var bm11))
                        {
                            DataRelation wt2 = new DataRelation
                            {
                                SourceId = dataItemOfMapElement8.Id,
                                TargetId = ele.ID
                            };
                            SingleApp.Instance().CurrentWork.AddNew(bm11.Id, wt2);
                            DisplayInnerStructure(dataItemOfMapElement8, ele);
                        }
                    }
                }
                else if (ele.TypeID == "10629")
                {
                    // For a type "10629" line, the model items behind both ends must resolve;
                    // otherwise nothing changes.
                    if (ele is ILine containmentLine)
                    {
                        IElement sourceElement = containmentLine.GetSourceElement();
                        IElement targetElement = containmentLine.GetTargetElement();
                        if (ExtendMethodService.TryGetDataItem(sourceElement, out var sourceData) && ExtendMethodService.TryGetDataItem(targetElement, out var targetData))
                        {
                            bool isAbstractChild = false;
                            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                            {
                                // Checks whether the source is among the target's children that
                                // are generalized from AbstractRequirement. If the lookup service
                                // is unavailable, isAbstractChild stays false.
                                List<DataItem> abstractChildren = dataItemAccess.GetChildDataItemsByGeneralSchemaId(targetData.Id, CustomizationExtend.ToSchemaId("AbstractRequirement"), false, false);
                                if (abstractChildren?.Count > 0)
                                {
                                    isAbstractChild = abstractChildren.Exists(o => o.Id == sourceData.Id);
                                }
                            }
                            // Ownership is set only when the source is not such an abstract child
                            // and the target is not already owned by the source. This avoids
                            // reassigning a relationship that already exists.
                            if (!isAbstractChild && targetData.OwnerId != sourceData.Id)
                            {
                                SingleApp.Instance().CurrentWork.SetDataItemOwnership(sourceData.Id, targetData.Id);
                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { sourceData });
                                // A source generalized from AbstractRequirement gets a new "id"
                                // value, numbered uniquely under the target, and its tree node is
                                // updated.
                                if (CustomizationExtend.IsGeneralizationFrom(sourceData.SchemaId, CustomizationExtend.ToSchemaId("AbstractRequirement"), false, false))
                                {
                                    SetDataProperty(sourceData, "id", ElementNumberingService.Instance().GetUniqueNumber(targetData.Id, null));
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(sourceData);
                                }
                            }
                            // Removes every other "10629" line that starts at the same source and
                            // has a target, so the source keeps only this newly drawn one. This
                            // runs even when ownership was left unchanged.
                            foreach (ILine otherLine in sourceElement.GetLines())
                            {
                                if (otherLine.ID != containmentLine.ID && otherLine.TypeID == "10629" && otherLine.GetSourceElement() == sourceElement && otherLine.GetTargetElement() != null)
                                {
                                    CurrentCanvas.RemoveElement(new IElement[] { otherLine });
                                }
                            }
                        }
                    }
                }
                else if (ele.TypeID == "10622")
                {
                    if (ele is ILine annotationLine)
                    {
                        IElement sourceShape = annotationLine.GetSourceElement();
                        IElement targetShape = annotationLine.GetTargetElement();
                        if (ExtendMethodService.TryGetDataItem(sourceShape, out var sourceItem) && ExtendMethodService.TryGetDataItem(targetShape, out var targetItem))
                        {
                            // For a type "10622" line, whichever end is generalized from Comment
                            // becomes the comment. The source is tested first, so if both ends are
                            // comments the source wins.
                            if (CustomizationExtend.IsGeneralizationFrom(sourceItem.SchemaId, CustomizationExtend.ToSchemaId("Comment"), false, false))
                            {
                                AddAnnotatedElement(sourceItem, targetItem);
                            }
                            else if (CustomizationExtend.IsGeneralizationFrom(targetItem.SchemaId, CustomizationExtend.ToSchemaId("Comment"), false, false))
                            {
                                AddAnnotatedElement(targetItem, sourceItem);
                            }
                        }
                    }
                }
                else if (dataItem != null && SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(dataItem))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(dataItem.Id, out var bm34))
                    {
                        DataRelation wt = new DataRelation
                        {
                            SourceId = dataItem.Id,
                            TargetId = ele.ID
                        };
                        SingleApp.Instance().CurrentWork.AddNew(bm34.Id, wt);
                    }
                    if (ele is IShape)
                    {
                        // Text, association-class handling and the legend entry apply only to
                        // shapes. A relation is still added for other element kinds.
                        CurrentCanvas.SetElementText(ele, dataItem.Value, dataItem.Value);
                        SpecialProcessForAssociationClass(ele, dataItem);
                        LegendService.Instance().AddData(dataItem, CurrentMapsetModel, ele);
                    }
                }
                else if (!isCreatingByCommand && CurrentCreatingInfo.IsValid())
                {
                    dataItem = CreateDataInstanceBy(ele);
                }
            }
            return dataItem;
        }

        /// <summary>
        /// Adds annotated's id to the comment's annotatedElement list. Example: an existing value
        /// "A" plus id "B" gives "A;B"; with no such property the value is just "B". Ids that are
        /// already in the list are not filtered out.
        /// </summary>
        private void AddAnnotatedElement(DataItem comment, DataItem annotated)
        {
            string annotatedElements;
            if (ExtendMethodService.TryGetDataProperty(comment, "annotatedElement", out var annotatedProperty))
            {
                annotatedElements = annotatedProperty.Value + ";" + annotated.Id;
            }
            else
            {
                annotatedElements = annotated.Id;
            }
            ExtendMethodService.TrySetDataPropertyValue(comment, "annotatedElement", annotatedElements);
            // When the comment is an ElementGroup, the same joined id list is also written to its
            // "member" and "orderedMember" properties where they exist, and each property row is
            // refreshed.
            if (CustomizationExtend.IsGeneralizationFrom(comment.SchemaId, CustomizationExtend.ToSchemaId("ElementGroup"), false, false))
            {
                foreach (string memberName in new[] { "member", "orderedMember" })
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(comment, memberName, out var memberProperty, false))
                    {
                        ExtendMethodService.TrySetDataPropertyValueBy(comment, memberProperty.SchemaId, annotatedElements);
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(memberProperty.SchemaId, comment);
                    }
                }
            }
        }

        /// <summary>
        /// Creates model data for an element drawn with the current tool and binds it to the
        /// element. Returns null when nothing is created. This method uses the view model's
        /// CurrentCanvas and CurrentMapsetModel members, not the arguments passed to
        /// AsynCreateMapElements.
        /// </summary>
        private DataItem CreateDataInstanceBy(IElement ele)
        {
            if (ele.BaseTypeID == null)
            {
                return null;
            }
            // Types "2415", "2434" and "2435" create no data unless EnableExecutionSpecification
            // is on.
            if ((ele.TypeID == "2415" || ele.TypeID == "2434" || ele.TypeID == "2435") && !EnableExecutionSpecification)
            {
                return null;
            }
            if (ele.TypeID == "10695")
            {
                return null;
            }
            // The element's icon id is set to the customization id before any creation happens, so
            // it stays set even if no data is created.
            ele.IconID = CurrentCreatingInfo.Customization.Id;
            DataItem res = null;
            string customizationOwnerBy = GetOwnerByElement(ele);
            // Only the first customization target decides between relational and non-relational
            // creation.
            if (SingleApp.Instance().CurrentWork.IsRelationShip(CurrentCreatingInfo.Customization.CustomizationTarget[0]))
            {
                // A relationship needs a line whose two ends are both attached to elements that
                // have model items. In any other case res stays null.
                if (ele is ILine line && ExtendMethodService.TryGetDataItem(line.Start.AttachElem, out var sourceData) && ExtendMethodService.TryGetDataItem(line.End.AttachElem, out var targetData))
                {
                    res = DataCreationService.GetService<IRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).CreateNewByToolbutton(customizationOwnerBy, sourceData.Id, targetData.Id, CurrentCreatingInfo.ToolBarButton, CurrentCreatingInfo.AdditionalStereotypes);
                }
            }
            else if (ele.TypeID == "10656")
            {
                if (ele is ILine line2)
                {
                    // As in the relationship branch, both ends need model items; otherwise res
                    // stays null.
                    if (ExtendMethodService.TryGetDataItem(line2.Start.AttachElem, out var data27) && ExtendMethodService.TryGetDataItem(line2.End.AttachElem, out var data28))
                    {
                        res = DataCreationService.GetService<IRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).CreateNewByToolbutton(customizationOwnerBy, data27.Id, data28.Id, CurrentCreatingInfo.ToolBarButton, CurrentCreatingInfo.AdditionalStereotypes);
                    }
                }
            }
            else
            {
                res = DataCreationService.GetService<INonRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).CreateNewByToolbutton(customizationOwnerBy, CurrentCreatingInfo.ToolBarButton, CurrentCreatingInfo.AdditionalStereotypes);
            }

            if (res != null)
            {
                // When creation succeeds, the element shows the new item's value and caption, is
                // linked under the item's package owner, and is reported to validation as an
                // addition.
                CurrentCanvas.SetElementText(ele, res.Value, res.GetCaptionOfMapElement());
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(res.Id, out var metaElement))
                {
                    DataRelation element = new DataRelation
                    {
                        SourceId = res.Id,
                        TargetId = ele.ID
                    };
                    SingleApp.Instance().CurrentWork.AddNew(metaElement.Id, element);
                }
                GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(res.Id, DataOperate.Add);
            }
            // Post-processing runs even when res is null, and receives that null.
            if (CurrentCreatingInfo.Customization != null)
            {
                if (SingleApp.Instance().CurrentWork.IsRelationShip(CurrentCreatingInfo.Customization?.CustomizationTarget[0]))
                {
                    if (ele is ILine line3)
                    {
                        // ObjectFlow results clear the canvas Tag before the relational
                        // post-processing runs.
                        if (res != null && CustomizationExtend.IsGeneralizationFrom(res.SchemaId, CustomizationExtend.ToSchemaId("ObjectFlow"), false, false))
                        {
                            CurrentCanvas.Tag = null;
                        }
                        // Tree focusing is turned off while the relational post-processing runs,
                        // and turned back on when it returns.
                        TreeViewState.IsAllowFocused = false;
                        DataCreationService.GetService<IRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).SpecialProcessingAfterToolbuttonCreation(res, ele, line3.Start.AttachElem, line3.End.AttachElem);
                        TreeViewState.IsAllowFocused = true;
                    }
                }
                else
                {
                    // For types "10352", "10688", "10687" and "10689", the canvas Tag is cleared
                    // before the non-relational post-processing runs.
                    if (ele.TypeID == "10352" || ele.TypeID == "10688" || ele.TypeID == "10687" || ele.TypeID == "10689")
                    {
                        CurrentCanvas.Tag = null;
                    }
                    DataCreationService.GetService<INonRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).SpecialProcessingAfterToolbuttonCreation(res, ele);
                }
            }

            // The legend entry is added with res whatever it is, including when res is null.
            LegendService.Instance().AddData(res, CurrentMapsetModel, ele);
            return res;
        }
    }
}
