/*
 * Builds a diagram for one stored map set and keeps the stored data and that diagram in step.
 * InitData finds the map set and its custom diagram, then creates the canvas with undo off. It
 * hooks the canvas events and the app-wide data-item actions, then turns each stored element model
 * into a canvas element. Canvas edits and deletions are written back to element items and tree
 * nodes, and canvas commands are queued for the whole-command service. Data-item changes or
 * removals raised through SingleApp refresh or remove the matching canvas elements. Every handler
 * except the empty creation one does nothing while a whole command is running.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using Diagram = MelveRel.DiagramMap.Core.Views.Diagram;
using Serilog;
using GARVELIO.MelveRel.CommonClass;
using ICommand = MelveRel.DiagramMap.Core.Interface.ICommand;
using LegendService = GARVELIO.MelveRel.DataService.LegendService;
using MelveRel.DiagramMap.Core;
using System.Text.Json.Nodes;
using System.Text.Json;

namespace GARVELIO.MelveRel.Command.WholeCommand
{
    public partial class SimpleCanvas
    {
        /// <summary>
        /// Created by InitData through InitDrawingArea; it stays null when the map set or its
        /// custom diagram is not found.
        /// </summary>
        public Diagram CurrentCanvas { get; set; } = null;
        /// <summary>
        /// Set by InitData once the map set id is found, and kept even if the custom diagram lookup
        /// then fails.
        /// </summary>
        public MapSetModel CurrentMapsetModel { get; private set; }

        /// <summary>
        /// The custom diagram matched to the map set's SchemaId; the as cast leaves it null for any
        /// other type.
        /// </summary>
        DiagramObject DiagramObject { get; set; } = null;

        /// <summary>
        /// These fields hold the delegates that IDataItemModifyAction adds to the static SingleApp
        /// actions.
        /// </summary>
        private Action<DataItem, ElementItem[], DataRelation[], BusinessModel> _RefreshRemoveDataItemAction;
        private Action<DataItem> _RefreshDataItemAction;
        public SimpleCanvas()
        {
            CurrentCanvas = null;
            CurrentMapsetModel = null;
            DiagramObject = null;
        }

        /// <summary>
        /// The map set must be found first, because its SchemaId selects the custom diagram; if
        /// either lookup fails, the method returns before any canvas is built.
        /// </summary>
        public void InitData(string id)
        {
            if (SingleApp.Instance().CurrentWork.TryGetMapSet(id, out var mapsetModel))
            {
                CurrentMapsetModel = mapsetModel;
            }
            else
            {
                return;
            }
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(CurrentMapsetModel.SchemaId, out var metaDiagram))
            {
                DiagramObject = metaDiagram as DiagramObject;
            }
            else
            {
                return;
            }
            // IsOpening is true only while the canvas is created and filled, and it is reset after
            // Transform.
            HideOpenDiagramService.Instance().IsOpening = true;
            InitDrawingArea();
            Transform(CurrentCanvas, CurrentMapsetModel);
            HideOpenDiagramService.Instance().IsOpening = false;
        }
        private void InitDrawingArea()
        {
            CurrentCanvas = new Diagram();
            // The canvas takes the map set's id as its DiagramID, which Transform copies onto
            // elements when isClone is set.
            CurrentCanvas.DiagramID = CurrentMapsetModel.Id;
            // Undo/redo and alignment are off on this canvas, and its diagram settings are
            // imported from the map set's MapSetInfo.
            CurrentCanvas.SupportRedoUndo = false;
            CurrentCanvas.AllowAlign = false;
            CurrentCanvas.ImportDiagramConfig(CurrentMapsetModel.MapSetInfo);
            // Canvas events and data-item actions are hooked before Transform adds the stored
            // elements.
            InitionCanvasEvent(CurrentCanvas);
            IDataItemModifyAction();
        }
        private void InitionCanvasEvent(Diagram canvas)
        {
            canvas.CreatedElement += Canvas_CreatedElement;
            canvas.ModifiedElement += Canvas_ModifiedElement;
            canvas.DeletedElement += Canvas_DeletedElement;
            canvas.CommandTrigger += Canvas_CommandTrigger;
        }

        private void Canvas_CreatedElement(ElementArgs obj)
        {
          
        }

        /// <summary>
        /// Ignored while a whole command runs. Otherwise each changed element's stored item takes
        /// the element's name, text, attachment and marks, as on an open diagram.
        /// </summary>
        private void Canvas_ModifiedElement(ElementArgs obj)
        {
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            foreach (IElement element in obj.Elements)
            {
                if (SingleApp.Instance().CurrentWork.TryGetElementItem(element.ID, out ElementItem elementItem))
                {
                    // The clone keeps the item's values from before the overwrite, so
                    // RefreshModifyElementAction receives both the updated item and its old state.
                    var clone = elementItem.Clone();
                    elementItem.Name = element.Name;
                    elementItem.Caption = element.Text;
                    // AttachId becomes null for elements that are not shapes.
                    elementItem.AttachId = (element as IShape)?.AttachID;
                    elementItem.ElementInfo = element.GetMark(false);
                    SingleApp.RefreshModifyElementAction?.Invoke(CurrentMapsetModel, elementItem, clone);
                }
            }
            // The canvas table field and the map set's data property both get the same
            // year/month/day 24-hour timestamp, even when no element matched a stored item.
            CurrentCanvas.SetTableFieldValue("ModifyDate", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            this.CurrentMapsetModel.TrySetDataPropertyValue("Modification date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        private void Canvas_DeletedElement(ElementArgs obj)
        {
           
            // While a whole command runs, canvas deletions leave the stored items untouched.
            if (WholeCommandService.Instance().IsDoing) return;
            foreach (var ele in obj.Elements)
            {
                // Special handling runs before each element's stored item is removed by its id.
                SpecialProcessByRemoveElement(ele);
                SingleApp.Instance().CurrentWork.TryRemoveElementItem(ele.ID, out var removes, false);
            }

        }

        private void Canvas_CommandTrigger(ICommand obj)
        {
            // Canvas commands are queued in MapCommands only outside a whole command.
            if (!WholeCommandService.Instance().IsDoing)
            {
                WholeCommandService.Instance().MapCommands.Add(obj);
            }
        }

        private void IDataItemModifyAction()
        {
            _RefreshDataItemAction = RefreshModifiedDataItem;
            _RefreshRemoveDataItemAction = RefreshRemovedDataItem;
            SingleApp.RefreshModifyDataItemAction += _RefreshDataItemAction;
            SingleApp.RefreshRemoveDataItemAction += _RefreshRemoveDataItemAction;
        }

        /// <summary>
        /// 移除图元的特殊处理
        /// </summary>
        /// <param name="ele"></param>
        private void SpecialProcessByRemoveElement(IElement ele)
        {
            // An element with no data item gets no special handling, including no legend removal.
            if (ExtendMethodService.TryGetDataItem(ele, out DataItem data))
            {
                // Data whose schema derives from any listed kind has its tree node deleted with
                // TreeOperate.Skip; an InteractionFragment counts only when it does not also
                // derive from Interaction.
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Vertex")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Region")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityEdge")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityNode")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityGroup")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Variable")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExceptionHandler")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Clause")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline")) ||
                    (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionFragment")) && !data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interaction"))) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationConstraint")) ||
                    data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeConstraint"))
                    )
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.Skip);
                }
                else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association")))
                {//关系类型的关系连接线删除特殊处理,删除图元的同时，对应删除DataRelation，如果相关图元有ownerRelation,那么对应ownerRelation也需要刷新
                    // Extension lines, and lines with missing data at either end or with no
                    // relations from their data, return from the whole method, so the legend step
                    // below is skipped for them too.
                    if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension")))
                    { return; }
                    if (ele is ILine line)
                    {
                        // Both end elements are needed, because their data items are what each
                        // related target's owner is compared with.
                        var ele1 = line.GetSourceElement();
                        var ele2 = line.GetTargetElement();
                        if (!ExtendMethodService.TryGetDataItem(ele1, out var data1) || !ExtendMethodService.TryGetDataItem(ele2, out var data2))
                        { return; }
                        if (!SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out var dataRelations))
                        { return; }
                        foreach (var dataRelation in dataRelations)
                        {
                            // Only createRef relations from the line's data are followed to the
                            // data item they target.
                            if (dataRelation.RelationType != "createRef")
                            { continue; }
                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataRelation.TargetId, out var target))
                            { continue; }

                            // The target is refreshed on whichever end owns it. For example, a
                            // target owned by the source end's data refreshes ele1's owner
                            // relation with the target's id, value and caption. A target owned by
                            // neither end is skipped.
                            if (target.OwnerId == data1.Id)
                            {
                                ElementItem eleItem1 = null;
                                ExtendMethodService.TryGetElementItem(ele1, out eleItem1);
                                ExtendMethodService.RefreshMapElement(ele1, MapRefreshFirstType.OwnerRelation, ExtendMethodService.ToMapRefreshSecondType(target.SchemaId),
                                                              new PropertyItem(target.Id, target.Value, ExtendMethodService.GetCaptionOfAttachText(target, "", eleItem1)));
                            }
                            else if (target.OwnerId == data2.Id)
                            {
                                ElementItem eleItem2 = null;
                                ExtendMethodService.TryGetElementItem(ele2, out eleItem2);
                                ExtendMethodService.RefreshMapElement(ele2, MapRefreshFirstType.OwnerRelation, ExtendMethodService.ToMapRefreshSecondType(target.SchemaId),
                                                          new PropertyItem(target.Id, target.Value, ExtendMethodService.GetCaptionOfAttachText(target, "", eleItem2)));
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
                //删除图例
                if (ele.TypeID == "10692")
                {
                    DataService.LegendService.Instance().RemoveLegend(data, CurrentMapsetModel, ele);
                }
            }
        }

        /// <summary>
        /// Turns every element model of the map set into a canvas element and adds them all in one
        /// AddElements call. isClone stamps each element with this diagram's id, and InitData calls
        /// the method without it.
        /// </summary>
        private void Transform(Diagram diagram, MapSetModel mapSetModel, bool isClone = false)
        {
            List<IElement> elements = new List<IElement>();
            foreach (var item in mapSetModel.ElementModels.Values)
            {
                try
                {
                    // Models with no element type whose stored info holds the HTML-escaped gray
                    // font colour are changed to DimGray, and the change is written back to the
                    // model itself.
                    if (item.ElementType == null && item.ElementInfo.Contains("FontColor&quot;:&quot;Gray"))
                    {
                        item.ElementInfo = item.ElementInfo.Replace("FontColor&quot;:&quot;Gray", "FontColor&quot;:&quot;DimGray");
                    }
                    var ele = CustomizationCache.CreateElement(item.ElementType, item.ElementInfo);
                    // Models that produce no element are skipped.
                    if (ele == null)
                    {
                        continue;
                    }
                    else
                    {
                        if (isClone)
                        {
                            ele.DiagramID = diagram.DiagramID;
                        }
                        elements.Add(ele);
                    }
                }
                catch (Exception ex)
                {
                    // A model that throws is logged and skipped, so the other models are still
                    // added.
                    Log.Error(ex, "图元转换异常");
                    continue;
                }

            }

            diagram.AddElements(elements.ToArray());
        }
        /// <summary>
        /// For each relation whose source is the changed data, the target canvas element is
        /// refreshed; a target with no element on this canvas is skipped.
        /// </summary>
        void RefreshModifiedDataItem(DataItem data)
        {
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out var tars))
            {
                foreach (var tar in tars)
                {
                    var element = CurrentCanvas.GetElement(tar.TargetId);
                    if (element == null)
                    {
                        continue;
                    }
                    // A text element is not refreshed itself; instead, the element it is attached
                    // to is refreshed as attached text with the data's id, value and caption.
                    if (element is ITextMeta textMeta)
                    {
                        var element1 = CurrentCanvas.GetElement(textMeta.AttachID);
                        if (element1 != null)
                        {
                            ElementItem eleItem1 = null;
                            ExtendMethodService.TryGetElementItem(element1, out eleItem1);
                            ExtendMethodService.RefreshMapElement(element1, MapRefreshFirstType.AttachText, ExtendMethodService.ToMapRefreshSecondType(data.SchemaId), new PropertyItem(data.Id, data.Value, ExtendMethodService.GetCaptionOfAttachText(data, "", eleItem1)));
                        }
                    }
                    else
                    {
                        ElementItem eleItem = null;
                        ExtendMethodService.TryGetElementItem(element, out eleItem);
                        // An OpaqueAction shows its caption (its name or its body, as its NameDisplayMode
                        // says) as its body text, as the NameDisplayMode style row refreshes it.
                        if (element is OpaqueAction)
                        {
                            ExtendMethodService.RefreshCaptionOfMapElement(element, MapRefreshFirstType.OPAQUE_EXPRESSION_BODY);
                        }
                        else
                        {
                            // Other elements recompute their caption.
                            ExtendMethodService.RefreshCaptionOfMapElement(element);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes from this canvas every element whose id is the target of one of the given
        /// relations, in one RemoveElement call, and only when at least one such element is found.
        /// </summary>
        void RefreshRemovedDataItem(DataItem data, ElementItem[] eles, DataRelation[] rels, BusinessModel pkg)
        {
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }

            List<IElement> removeEle = new List<IElement>();
            foreach (var rel in rels)
            {
                var ele = CurrentCanvas.GetElement(rel.TargetId);
                if (ele != null)
                {
                    removeEle.Add(ele);
                }
            }
            if (removeEle.Count > 0)
            {
                CurrentCanvas.RemoveElement(removeEle.ToArray());
            }
        }

    }
}
