/*
 * Draws on the current canvas the relation lines that the model data says should meet a given
 * element, inside one transaction command set that is ended at each return. The work runs in four
 * passes over the element's data item: relation items it is the source of, relation items it is
 * the target of, items it owns, and its owner. The two relation passes pick a line type from the
 * relation item's schema and find the canvas shapes of the other end. They filter those shapes by
 * attach references, skip pairs already joined by a recorded line, then create lines and record
 * each one as a DataRelation. The owner passes draw type "10629" lines between shapes whose attach
 * ids match. The isCreatingByCommand and tempDragSchemaId fields are set while lines are created,
 * and isCreatingByCommand is reset to false at each return.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// When map has no data item, only an empty transaction is begun and ended. Where attach
    /// references exist, the casts ((IAttach)map as IShape) need map to implement IAttach, or the
    /// cast throws.
    /// </summary>
    private void DisplayRelations(IElement map)
    {
        // Begun before any check, so the EndTransactionCommandSet at the end or in an early return
        // has a set to close; every line created below falls into this one set.
        WholeCommandService.Instance().BeginTransactionCommandSet($"显示关系");

    if (map.TryGetDataItem(out DataItem dataItem))
        {
            // Snapshot of the lines on map, used by both relation passes to find lines already
            // drawn; lines created in the outgoing pass are not added to it.
            var lines = map.GetLines();
            // Ids of relation data items that produced at least one line in this call. A relation
            // item whose source and target are both this item is met in both passes, and the
            // incoming pass checks this list so it is drawn once. The list is only checked at the
            // top of each outer loop, so one relation item can still get lines to several shapes
            // of its other end.
            var handledRelationIdList = new List<string>();
            // Outgoing pass: relation data items whose source is this item.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out var sourceDataItems))
            {
                foreach (var sourceDataItem in sourceDataItems)
                {
                    //避免多次处理同一个Relation
                    if (handledRelationIdList.Contains(sourceDataItem.Id)) continue;
                    string attachID = string.Empty;
                    // Attach references of the relation item: a sourceAttach entry must agree with
                    // what map's own attach id points to, and a targetAttach entry is kept to
                    // filter the target shapes later.
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(sourceDataItem.Id, out var dataRelationsS))
                    {
                        var dataRelationS = dataRelationsS.Find(o => o.RelationType == "attachedRef" && o.Value == "sourceAttach");
                        // Only the first relation that targets map's attach id is compared; if
                        // map's attach id has no such relation, the sourceAttach check is passed.
                        if (dataRelationS != null && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((IAttach)map as IShape).AttachID, out var dataRelationsT))
                        {
                            if (dataRelationsT[0].SourceId != dataRelationS.TargetId) continue;
                        }
                        var dataRelationT = dataRelationsS.Find(o => o.RelationType == "attachedRef" && o.Value == "targetAttach");
                        // attachID stays empty when there is no targetAttach reference, which
                        // turns off the attachID-based filters on target shapes below.
                        if (dataRelationT != null) attachID = dataRelationT.TargetId;
                    }


                    // Line type is chosen in order: association-class relations first, then
                    // instance specifications with both ends set, then the schema mapping; an
                    // instance specification missing an end falls back to the mapping like any
                    // other schema.
                    string elementType = string.Empty;
                    if (SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(sourceDataItem))
                    {
                        elementType = "10398";
                    }
                    else if (sourceDataItem.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
                    {
                        //元素关联
                        if (!string.IsNullOrEmpty(sourceDataItem.SourceId) && !string.IsNullOrEmpty(sourceDataItem.TargetId))
                        {
                            elementType = "10656";

                        }
                        else
                        {
                            elementType = GetMapTypeBySchemaId(sourceDataItem.SchemaId);
                        }
                    } 
                    else
                    {
                        elementType = GetMapTypeBySchemaId(sourceDataItem.SchemaId);
                    }
                    // Relations from the relation item to its existing diagram lines, used to tell
                    // whether a matching line on the canvas already belongs to it; it may stay
                    // null, which the check below allows for.
                    SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(sourceDataItem.Id, out var relationMaps);
                    // An unmapped schema stops the whole method rather than skipping the item: the
                    // transaction is closed and the flag reset here, and the remaining items, the
                    // incoming pass and the owner passes are not run.
                    if(string.IsNullOrEmpty(elementType))
                    {
                        WholeCommandService.Instance().EndTransactionCommandSet();
                        isCreatingByCommand = false;
                        return;
                    }

                    // The relation item's TargetId names the data item at the other end; if it
                    // can't be found, no line is drawn for this relation item.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(sourceDataItem.TargetId, out var targetDataItem))
                    {
                        // The canvas elements that this target data item is linked to through its
                        // own relations are its shapes; only ones with a TypeID count, so there
                        // may be several candidate shapes or none.
                        var elements = CurrentCanvas.GetAllElement().ToList();
                        var targetMaps = new List<IElement>();
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(targetDataItem.Id, out var relationsS))
                        {
                            foreach (var relation in relationsS)
                            {
                                var targetMap = elements.Find(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID));
                                if (targetMap != null)
                                {
                                    targetMaps.Add(targetMap);
                                }
                            }
                        }
                        foreach (var targetMap in targetMaps)
                        {
                            // Attach filter when both ends are typed shapes: the ends must share a
                            // valid attach id, unless either end is a port, map has no valid
                            // attach id, or the relation has no targetAttach reference.
                            if (map is IShape shapesource && map.TypeID != "")
                            {
                                if (targetMap is IShape shapetarget && targetMap.TypeID != "")
                                {
                                    var currentMapAttachId = GetVaildAttachId(((IAttach)shapesource).AttachID);
                                    var graphMapAttachId = GetVaildAttachId(((IAttach)shapetarget).AttachID);
                                    if (!string.IsNullOrEmpty(currentMapAttachId) && !string.IsNullOrEmpty(attachID) && currentMapAttachId != graphMapAttachId && shapesource is not IPort && shapetarget is not IPort) continue;
                                }
                            }
                            // The target shape's attach id must point back to the kept
                            // targetAttach end, judged by the first relation that targets it;
                            // shapes with no such relation pass.
                            if (!string.IsNullOrEmpty(attachID) && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((IAttach)targetMap as IShape).AttachID, out var dataRelations))
                            {
                                if (attachID != dataRelations[0].SourceId) continue;
                            }
                            // Lines of the chosen type already running from map to this shape. If
                            // any of them is linked from the relation item, the pair is already
                            // shown and skipped; an unlinked line of the same type does not stop a
                            // new one.
                            var maps = lines.FindAll(o => o.GetSourceElement()?.ID == map.ID && o.GetTargetElement()?.ID == targetMap.ID && o.TypeID == elementType);
                            if (maps.Count > 0 && relationMaps != null)
                            {
                                if (maps.Exists(o => relationMaps.Exists(a => a.TargetId == o.ID)))
                                {
                                    continue;
                                }
                            }
                            // Connector relations also need IsMeetConnectorRule to accept this
                            // source and target pair; other schemas go straight to creation.
                            if (!sourceDataItem.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()) || IsMeetConnectorRule(sourceDataItem, map, targetMap))
                            {
                                // Set before the canvas creates the line and only reset when the
                                // method returns, so the flag and tempDragSchemaId stay set for
                                // the rest of this call.
                                isCreatingByCommand = true;
                                tempDragSchemaId = sourceDataItem.SchemaId;
                                // The relation item's Value is passed as both text arguments, and
                                // a fresh Guid becomes the line id. The result can hold several
                                // elements; an empty array leaves the relation item unhandled, so
                                // the incoming pass may still try it.
                                var eles = CurrentCanvas.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), sourceDataItem.Value, sourceDataItem.Value, elementType, map.ID, targetMap.ID));
                                if (eles.Length > 0)
                                {
                                    handledRelationIdList.Add(sourceDataItem.Id);
                                    foreach (var ele in eles)
                                    {
                                        if (!string.IsNullOrEmpty(ele.TypeID))
                                        {
                                            // Each typed created element is recorded as a
                                            // DataRelation from the relation item, stored in the
                                            // package that owns the current mapset; this is the
                                            // link the duplicate check above finds on a later
                                            // call. When no owner is found, the line stays on the
                                            // canvas unrecorded.
                                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(((DataProperty)CurrentMapsetModel).Id, out var mapset))
                                            {
                                                DataRelation relation = new DataRelation() { SourceId = sourceDataItem.Id, TargetId = ele.ID };
                                                SingleApp.Instance().CurrentWork.AddNew(mapset.Id, relation);
                                            }
                                            SpecialProcessByDisplayRelation(ele, sourceDataItem);
                                        }
                                    }
                                    sourceDataItem.ModifyElementItem();
                                    // Carries an existing validation result over to the first
                                    // created element only, stored as severity plus one; for
                                    // example, a severity whose enum value is 0 is written as "1".
                                    if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(sourceDataItem.Id, out global::MelveRel.AppFrame.Interface.SeverityKind severity))
                                    {

                                        var graphElement = eles[0];
                                        MapRefreshFirstType ref31 = MapRefreshFirstType.MapPropertyRecordUpdate;
                                        MapRefreshSecondType ref41 = MapRefreshSecondType.PropertyValueUpdate;
                                        PropertyItem[] item3 = new PropertyItem[] { new PropertyItem(GenealogyNameString.ValidateResultID, "", ((int)severity + 1).ToString()) };
                                        ExtendMethodService.RefreshMapElement(graphElement, ref31, ref41, item3);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Incoming pass: mirror of the outgoing one for relation items whose target is this
            // item, drawing lines from the other end's shapes into map.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out var targetDataItems))
            {
                foreach (var targetDataItem in targetDataItems)
                {
                    //避免多次处理同一个Relation
                    if (handledRelationIdList.Contains(targetDataItem.Id)) continue;
                    string attachID = string.Empty;
                    // The roles of the attach references are swapped here: targetAttach must agree
                    // with map's attach id, and sourceAttach is kept to filter the candidate
                    // source shapes.
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(targetDataItem.Id, out var dataRelationsS))
                    {
                        var dataRelationT = dataRelationsS.Find(o => o.RelationType == "attachedRef" && o.Value == "targetAttach");
                        if (dataRelationT != null && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((IAttach)map as IShape).AttachID, out var dataRelationsT))
                        {
                            if (dataRelationsT[0].SourceId != dataRelationT.TargetId) continue;
                        }
                        var dataRelationS = dataRelationsS.Find(o => o.RelationType == "attachedRef" && o.Value == "sourceAttach");
                        if (dataRelationS != null) attachID = dataRelationS.TargetId;
                    }

                    // Same line type selection as in the outgoing pass.
                    string elementType = string.Empty;
                    if (SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(targetDataItem))
                    {
                        elementType = "10398";
                    }
                    else if (targetDataItem.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
                    {
                        //元素关联
                        if (!string.IsNullOrEmpty(targetDataItem.SourceId) && !string.IsNullOrEmpty(targetDataItem.TargetId))
                        {
                            elementType = "10656";

                        }
                        else
                        {
                            elementType = GetMapTypeBySchemaId(targetDataItem.SchemaId);
                        }
                    }
                    else
                    {
                        elementType = GetMapTypeBySchemaId(targetDataItem.SchemaId);
                    }

                    SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(targetDataItem.Id, out var relationMaps);
                    // Same early exit as in the outgoing pass, which also skips the owner passes.
                    if (string.IsNullOrEmpty(elementType))
                    {
                        WholeCommandService.Instance().EndTransactionCommandSet();
                        isCreatingByCommand = false;
                        return;
                    }

                    // The relation item's SourceId gives the data item at the other end, whose
                    // typed shapes on the canvas become the candidate line sources.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(targetDataItem.SourceId, out var sourceDataItem))
                    {
                        var elements = CurrentCanvas.GetAllElement().ToList();
                        var sourceMaps = new List<IElement>();
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(sourceDataItem.Id, out var relationsS))
                        {
                            foreach (var relation in relationsS)
                            {
                                var sourceMap = elements.Find(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID));
                                if (sourceMap != null)
                                {
                                    sourceMaps.Add(sourceMap);
                                }
                            }
                        }

                        foreach (var sourceMap in sourceMaps)
                        {
                            // Unlike the outgoing pass, the ends are skipped whenever their valid
                            // attach ids differ and neither is a port, even when one id is empty
                            // or the relation has no attach reference.
                            if (map is IShape shapesource && map.TypeID != "")
                            {
                                if (sourceMap is IShape shapetarget && sourceMap.TypeID != "")
                                {
                                    var currentMapAttachId = GetVaildAttachId(((IAttach)shapetarget).AttachID);
                                    var graphMapAttachId = GetVaildAttachId(((IAttach)shapesource).AttachID);
                                    if (currentMapAttachId != graphMapAttachId && shapesource is not IPort && shapetarget is not IPort) continue;
                                }
                            }
                            // In the incoming pass the kept attach reference is tested against the
                            // candidate source shape's attach id.
                            if (!string.IsNullOrEmpty(attachID) && SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(((IAttach)sourceMap as IShape).AttachID, out var dataRelations))
                            {
                                if (attachID != dataRelations[0].SourceId) continue;
                            }
                            // Existing lines run from the candidate shape into map; the same
                            // linked-line check as in the outgoing pass decides whether to skip.
                            var maps = lines.FindAll(o => o.GetSourceElement()?.ID == sourceMap.ID && o.GetTargetElement()?.ID == map.ID && o.TypeID == elementType);
                            if (maps.Count > 0 && relationMaps != null)
                            {
                                if (maps.Exists(o => relationMaps.Exists(a => a.TargetId == o.ID)))
                                {
                                    continue;
                                }
                            }
                            if (!targetDataItem.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()) || IsMeetConnectorRule(targetDataItem, sourceMap, map))
                            {
                                isCreatingByCommand = true;
                                tempDragSchemaId = targetDataItem.SchemaId;
                                // The line goes from sourceMap to map, so it keeps the relation's
                                // direction on the canvas.
                                var eles = CurrentCanvas.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), targetDataItem.Value, targetDataItem.Value, elementType, sourceMap.ID, map.ID));
                                if (eles.Length > 0)
                                {
                                    handledRelationIdList.Add(targetDataItem.Id);
                                    foreach (var ele in eles)
                                    {
                                        if (!string.IsNullOrEmpty(ele.TypeID))
                                        {
                                            // Recorded the same way as outgoing lines, so the next
                                            // call finds them through relationMaps.
                                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(((DataProperty)CurrentMapsetModel).Id, out var mapset))
                                            {
                                                DataRelation relation = new DataRelation() { SourceId = targetDataItem.Id, TargetId = ele.ID };
                                                SingleApp.Instance().CurrentWork.AddNew(mapset.Id, relation);
                                            }
                                            SpecialProcessByDisplayRelation(ele, targetDataItem);
                                        }
                                    }
                                    targetDataItem.ModifyElementItem();
                                    // Same validation carry-over, onto the first created element.
                                    if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(targetDataItem.Id, out global::MelveRel.AppFrame.Interface.SeverityKind severity))
                                    {
                                        var graphElement = eles[0];
                                        MapRefreshFirstType ref34 = MapRefreshFirstType.MapPropertyRecordUpdate;
                                        MapRefreshSecondType ref44 = MapRefreshSecondType.PropertyValueUpdate;
                                        PropertyItem[] item4 = new PropertyItem[] { new PropertyItem(GenealogyNameString.ValidateResultID, "", ((int)severity + 1).ToString()) };
                                        ExtendMethodService.RefreshMapElement(graphElement, ref34, ref44, item4);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //处理数据项的复合级显示问题
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var dataChildren))
            {
                // Lines are read again so the child pass sees the lines created by the relation
                // passes.
                lines = map.GetLines();

                // Child pass: for each item owned by this one, a type "10629" line is drawn from
                // the child's shapes into map.
                foreach (var dataChild in dataChildren)
                {
                    //处理数据项为源的复合
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataChild.Id, out var dataRelations))
                    {
                        foreach (var relation in dataRelations)
                        {
                            // Candidates are typed canvas elements the child is linked to,
                            // excluding BaseTypeID "7"; only the first matching element per
                            // relation is used.
                            var sourceMap = CurrentCanvas.GetAllElement().FirstOrDefault(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID) && o.BaseTypeID!= "7");
                            if (sourceMap != null)
                            {
                                // The outer check looks only for a "10629" line. The inner check
                                // before creation requires that no line of any type runs in either
                                // direction between the two, so any existing connection blocks it.
                                if (!lines.Exists(o => o.GetSourceElement().ID == sourceMap.ID && o.GetTargetElement()?.ID == map.ID && o.TypeID=="10629"))
                                {
                                    if (map is IShape shapesource)
                                    {
                                        // Both shapes must share the same raw attach id; unlike
                                        // the relation passes, there is no port exception.
                                        if (sourceMap is IShape shapetarget && shapesource.AttachID != shapetarget.AttachID)  continue;
                                    }
                                    if (!lines.Exists(m => m.GetSourceElement()?.ID == sourceMap.ID && m.GetTargetElement()?.ID == map.ID) && !lines.Exists(p => p.GetSourceElement()?.ID == map.ID && p.GetTargetElement()?.ID == sourceMap.ID))
                                    {
                                        // Drawn with empty text and not recorded as a
                                        // DataRelation, so only the checks against the canvas
                                        // lines keep repeated calls from drawing it twice.
                                        CurrentCanvas.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), "", "", "10629", sourceMap.ID, map.ID));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Parent pass: when this item has an owner, a type "10629" line is drawn from map to
            // each of the owner's typed shapes.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var parentData))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(parentData.Id, out var dataRelations))
                { 
                    foreach (var relation in dataRelations)
                    {
                        var targetMap = CurrentCanvas.GetAllElement().FirstOrDefault(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID) && o.BaseTypeID != "7");
                        if (targetMap != null)
                        {
                            // Only a "10629" line from map to that shape blocks creation; lines of
                            // other types or in the reverse direction do not. The lines list comes
                            // from the second read when the item has children, otherwise from the
                            // snapshot taken at the start.
                            if (!lines.Exists(o => o.GetSourceElement().ID == map.ID && o.GetTargetElement()?.ID == targetMap.ID && o.TypeID == "10629"))
                            {
                                if (map is IShape shapesource)
                                {
                                    // The same raw attach id match as in the child pass, with no
                                    // port exception.
                                    if (targetMap is IShape shapetarget && shapesource.AttachID != shapetarget.AttachID) continue;
                                }
                                CurrentCanvas.CreateLineElement(new LineCreatingParam(Guid.NewGuid().ToString(), "", "", "10629", map.ID, targetMap.ID));
                            }
                        }
                    }
                }
            }
        }
        // Closes the transaction opened at the start. It is reached when map has no data item or
        // when all passes finish; the flag is cleared here as at both early returns.
        WholeCommandService.Instance().EndTransactionCommandSet();
        isCreatingByCommand = false;
    }
}
