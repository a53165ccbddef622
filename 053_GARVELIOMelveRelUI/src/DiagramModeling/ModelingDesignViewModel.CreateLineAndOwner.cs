/*
 * Decides how relationship lines and newly drawn shapes on the current diagram canvas tie back to
 * model data. CreateLineElementByDragNode draws a line for a relationship item that has been
 * dragged in: it joins elements already on CurrentCanvas, records a DataRelation from the item to
 * each new element under the mapset's package owner, and adds a legend entry.
 * IsAllowCreateByDragOrCopy decides beforehand whether a dragged or copied item may be placed.
 * GetOwnerByElement chooses which data item owns a new shape, using its attach target, the diagram
 * type and CurrentCreatingInfo. The methods share isCreatingByCommand, tempDragSchemaId,
 * CurrentCanvas and CurrentMapsetModel.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Collections;
using Avalonia;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UI.Models;
using MelveRel.DiagramMap.Svg;
using MelveRel.AppFrame.Core;
using System.IO.Packaging;
using System.Xml.Serialization;
using System.Windows;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using System.Text.Json;
using MelveRel.Modelib.Common;
using MelveRel.Collaboration.Model;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// For both the source and the target item, the line endpoint is the first of that item's
        /// element items already present on CurrentCanvas. If an item is not found or none of its
        /// elements is drawn, the endpoint id stays an empty string and is passed on as is.
        /// </summary>
        private void CreateLineElementByDragNode(DataItem lineData)
        {
            string sourceidstr = string.Empty;
            string targetidstr = string.Empty;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, lineData.SourceId, out var sourceData) &&
             sourceData.TryGetAllElementItems(out var elementItems))
            {
                foreach (var item in elementItems)
                {
                    if (CurrentCanvas.GetElement(item.Id) is not null)
                    {
                        sourceidstr = item.Id;
                        break;
                    }
                }
            }
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, lineData.TargetId, out var targetData) &&
              targetData.TryGetAllElementItems(out var elementItems1))
            {
                foreach (var item in elementItems1)
                {
                    if (CurrentCanvas.GetElement(item.Id) is not null)
                    {
                        targetidstr = item.Id;
                        break;
                    }
                }
            }
            // The flag is raised before the canvas call and lowered only after the relations,
            // legend entries and element items have been updated.
            isCreatingByCommand = true;
            string name = string.Empty;
            // Items that IsGeneralizedFromAssociationClass accepts always get the fixed map type
            // "10398". Every other item gets its map type from GetMapTypeBySchemaId on its own
            // schema id.
            if (DataExtends.IsGeneralizedFromAssociationClass(SingleApp.Instance().CurrentWork, lineData))
            {
                name = "10398";
            }
            else
            {
                name = GetMapTypeBySchemaId(lineData.SchemaId);
            }
            // The schema id is stored before CreateLineElement runs, so it already holds this
            // item's schema during that call.
            this.tempDragSchemaId = lineData.SchemaId;
            // Each line gets a fresh Guid string as its id, and the item's Value is passed for
            // both text arguments of the creating parameter.
            IElement[] array = CurrentCanvas.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), lineData.Value, lineData.Value, name, sourceidstr, targetidstr));
            if (array.Length != 0)
            {
                IElement[] array2 = array;
                foreach (IElement element in array2)
                {
                    // Only returned elements with a non-empty TypeID are linked. The relation is
                    // added only when a package owner of the mapset is found, but the legend entry
                    // is added either way.
                    if (!string.IsNullOrEmpty(element.TypeID))
                    {
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out var owner))
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, new DataRelation
                            {
                                SourceId = lineData.Id,
                                TargetId = element.ID
                            });
                        }
                        LegendService.Instance().AddData(lineData, CurrentMapsetModel, element);
                    }
                }
                // Called once after the loop, and only when the canvas returned at least one
                // element.
                lineData.ModifyElementItem();
            }
            isCreatingByCommand = false;
        }
        /// <summary>
        /// Relationships may be placed only if none of their own elements is on the canvas yet and
        /// both ends already have a drawn element. For example, a relationship whose source is
        /// drawn but whose target is not returns false. Properties are checked on deployment and
        /// object diagrams only, and every other item, or the same kinds on other diagram types,
        /// returns true.
        /// </summary>
        private bool IsAllowCreateByDragOrCopy(DataItem data)
        {
            if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, data.SchemaId))
            {
                if (data.TryGetAllElementItems(out var elementItems))
                {

                    foreach (var item in elementItems)
                    {
                        //如果当前关系已经在画布中，则不允许重复添加
                        if (CurrentCanvas.GetElement(item.Id) is not null)
                        {
                            return false;
                        }
                    }
                }
                //判断关系或关联类中是否至少存在一个已绘制的Shape，如果存在则允许创建
                bool hasExist = false;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.SourceId, out var sourceData) &&
                                sourceData.TryGetAllElementItems(out var elementItems1))
                {
                    foreach (var item in elementItems1)
                    {
                        if (CurrentCanvas.GetElement(item.Id) is not null)
                        {
                            hasExist = true;
                            break;
                        }
                    }
                }
                if (hasExist)
                {
                    hasExist = false;
                }
                else
                {
                    return false;
                }
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.TargetId, out var targetData) &&
                  targetData.TryGetAllElementItems(out var elementItems2))
                {
                    foreach (var item in elementItems2)
                    {
                        if (CurrentCanvas.GetElement(item.Id) is not null)
                        {
                            hasExist = true;
                            break;
                        }
                    }
                }
                if (!hasExist)
                {
                    return false;
                }
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
            {
                if (DiagramObject.BaseType == UMLDiagramType.DEPLOYMENT_DIAGRAM)
                {
                    if (data.OwnerId != CurrentMapsetModel.OwnerId && !IsBelongTo(data.Id, CurrentMapsetModel.OwnerId))
                    {
                        return false;
                    }
                    if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, data.Id, out var dataRelations))
                    {
                        foreach (var relation in dataRelations)
                        {
                            if (CurrentCanvas.GetElement(relation.TargetId) is not null)
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (DiagramObject.BaseType == UMLDiagramType.OBJECT_DIAGRAM)
                {
                    if (DiagramObject.Name == "User Interface Modeling Diagram")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }

            }
            return true;
        }
        /// <summary>
        /// Returns true only when the data item access service can be obtained and the items that
        /// classId inherits by generalization include one whose Id equals propertyId. If the
        /// service is not available, the result is false.
        /// </summary>
        private bool IsBelongTo(string propertyId, string classId)
        {
            if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy()
                       .GetService<IDataItemAccess>(out var dataItemAccess) &&
                dataItemAccess.GetInheritedDataItemsByGeneralization(classId).Exists(o => o.Id == propertyId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Elements that are not shapes, and shapes with one of the three listed TypeIDs, always go
        /// to the mapset's owner. A shape attached to "Canvas" does too. For a shape attached to
        /// something else, the owner comes from the first relation that targets the attach id,
        /// adjusted by the source item's schema against the type being created. A shape with no
        /// attach id is placed by the state machine rules below or falls back to the mapset's
        /// owner.
        /// </summary>
        private string GetOwnerByElement(IElement ele)
        {
            if (ele is IShape shape)
            {
                if (ele.TypeID == "2415" || ele.TypeID == "2434" || ele.TypeID == "2435")
                {
                    return CurrentMapsetModel.OwnerId;
                }
                if (!string.IsNullOrEmpty(shape.AttachID))
                {
                    if (shape.AttachID == "Canvas")
                    {
                        return CurrentMapsetModel.OwnerId;
                    }
                    // When the parent shape has TypeID "2300", the relation is looked up by the
                    // parent's attach id instead. If that lookup fails, control falls through to
                    // the final return of the mapset's owner.
                    if (shape.Parent.TypeID == "2300")
                    {
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,
                                    (shape.Parent as IShape).AttachID, out var parentRelation))
                        {
                            // A null SourceId in the first relation falls back to the mapset's
                            // owner.
                            return parentRelation[0].SourceId ?? CurrentMapsetModel.OwnerId;
                        }
                    }
                    else
                    {
                        var relations = new List<DataRelation>();
                        DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,
                                                shape.AttachID, out relations);
                        if (relations is not null && relations.Count > 0)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relations[0].SourceId,
                              out var sourceItem))
                            {
                                // Inside an activity partition or interruptible region, only new
                                // ActivityPartition types stay under the container through the
                                // final return. Everything else moves to the mapset's owner. For
                                // example, dropping an action into a partition gives the diagram
                                // owner, while a nested partition gets the partition's id.
                                if (sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityPartition")) ||
                                 sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InterruptibleActivityRegion")))
                                {
                                    if (!CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityPartition")))
                                    {
                                        return CurrentMapsetModel.OwnerId;
                                    }
                                }
                                else if (sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Frame")))
                                {
                                    return sourceItem.Id;
                                }
                                else if (sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Component")))
                                {
                                    if (CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Text")))
                                    {
                                        return sourceItem.Id;
                                    }
                                    else if (!CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                                    {
                                        return CurrentMapsetModel.OwnerId;
                                    }

                                }
                                else if (sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Node")))
                                {
                                    if (CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Artifact")) ||
                                      CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase")))
                                    {

                                        return CurrentMapsetModel.OwnerId;
                                    }
                                }
                                else if (sourceItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                                {
                                    if (CurrentCreatingInfo.Customization.Id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase")))
                                    {
                                        return CurrentMapsetModel.OwnerId;
                                    }
                                }
                            }
                            // Reached when no schema rule returned earlier, or when the source
                            // item could not be found. The owner is then the first relation's
                            // source, or the mapset's owner if that source is null.
                            return relations[0].SourceId ?? CurrentMapsetModel.OwnerId;
                        }
                    }

                }
                else if (DiagramObject.BaseType == UMLDiagramType.BEHAVIOR_STATE_MACHINE || DiagramObject.BaseType == UMLDiagramType.STATE_MACHINE || DiagramObject.BaseType == UMLDiagramType.StateMachine)
                {
                    //EntryPoint和ExitPoint节点默认到根节点上
                    if (ExtendMethodService.TryGetDataItem(ele, out var dataItem))
                    {
                        string type = ExtendMethodService.GetPseudostateType(dataItem);
                        if (type == "EntryPoint" || type == "ExitPoint")
                        {
                            return CurrentMapsetModel.OwnerId;
                        }
                    }
                    //其他常规节点，默认生成到区域上
                    if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy()
                                     .GetService<IDataItemAccess>(out var dataItemAccess))
                    {
                        // Other nodes go to the first Region child of the mapset's owner. If there
                        // is no region, or the service is unavailable, the final return gives the
                        // mapset's owner.
                        var regionNodes = dataItemAccess.GetChildDataBySchemaId(CurrentMapsetModel.OwnerId,
                          CustomizationExtend.ToSchemaId("Region"));
                        if (regionNodes is not null && regionNodes.Count > 0)
                        {
                            return regionNodes[0].Id;
                        }
                    }
                }

            }
            return CurrentMapsetModel.OwnerId;
        }
        /// <summary>
        /// For shapes with TypeID "10597", returns true only when the canvas already holds another
        /// shape of that TypeID, with a different ID and the same AttachID. Other element types,
        /// and a "10597" element that is not a shape, end with false.
        /// </summary>
        private bool IsAllowCreateInCreatingEvent(IElement mapElement)
        {
            if (mapElement.TypeID == "10597")
            {
                if (mapElement is IShape shape)
                {
                    var shapeElements = CurrentCanvas.GetAllElement(false);
                    if (shapeElements != null && shapeElements.Count > 0)
                    {
                        foreach (var item in shapeElements
                            .Where(o => o.TypeID == "10597").ToList())
                        {
                            if (item is IShape shape1)
                            {
                                if (shape1.ID != shape.ID && shape1.AttachID == shape.AttachID)
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                GetSchemaIdByElement(mapElement);
            }
            return false;
        }
        /// <summary>
        /// The element's own data item schema comes first. If the element has none, the
        /// customization id of a valid CurrentCreatingInfo is used, and otherwise the result is an
        /// empty string.
        /// </summary>
        private string GetSchemaIdByElement(IElement ele)
        {
            string schemaid = string.Empty;
            if (ele.TryGetDataItem(out var item1))
            {
                schemaid = item1.SchemaId;
            }
            else if (CurrentCreatingInfo.IsValid())
            {
                schemaid = CurrentCreatingInfo.Customization.Id;

            }
            return schemaid;
        }
    }
}
