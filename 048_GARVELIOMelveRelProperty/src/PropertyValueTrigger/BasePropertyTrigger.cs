/*
 * Base class for property-value triggers. A concrete trigger supplies Key and
 * RefreshDataByPropertyValueChanged, and then calls the protected helpers here to carry a model
 * property edit through to the data store, the product tree and the diagram elements. The
 * data-store side covers ownership, relations and newly created pins, diagrams and occurrence
 * specifications. Multi-valued reference properties arrive as ';'-separated id strings, and
 * several helpers split the old and new values and diff them so they touch only the ids that were
 * added or removed. The usual order is to change the data first, then refresh tree nodes, then
 * redraw diagram elements. MessageChange checks a messageSort change against the drawn sequence
 * line; when it refuses, it shows a warning and writes the old value back.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Threading;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// 属性值触发器基类
    /// </summary>
    public abstract class BasePropertyTrigger : IPropertyTriggerService
    {
        /// <summary>
        /// Each concrete trigger supplies its own value. Nothing in this class reads it.
        /// </summary>
        public abstract string Key { get; }

        /// <summary>
        /// Reads the singleton again on every access, so it reflects the work that is current at
        /// call time. Only RefreshOwningOperation uses this shortcut; the other helpers call
        /// SingleApp.Instance().CurrentWork directly.
        /// </summary>
        protected ICurrentService CurrentWork => SingleApp.Instance().CurrentWork;

        /// <summary>
        /// 数据项属性值更改触发
        /// </summary>
        /// <param name="dataItem">数据项</param>
        /// <param name="schema">数据项属性</param>
        /// <param name="newValue">更改后属性值</param>
        /// <param name="oldValue">更改前属性值</param>
        public abstract bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue);

        /// <summary>
        /// 更改线条源
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="sourceId"></param>
        protected void ChangeLineSource(DataItem dataItem, string sourceId)
        {
            // All of the work, including the assignment of SourceId, depends on the element access
            // service resolving. If it does not resolve, the line keeps its old source and nothing
            // is refreshed.
            if (DataAccessService.GetProxy().GetService<IElementAccess>(out IElementAccess elementAccess))
            {
                // The line's own drawn elements act only as a guard. A line with no drawn elements
                // skips the redraw but still receives the new source, ownership and tree updates
                // further down.
                List<ElementItem> previousElementItems = elementAccess.GetAllElementItems(dataItem.Id);

                // If sourceId does not resolve to a data item, the redraw is skipped, yet SourceId
                // is still set to the unresolved id below.
                if (previousElementItems != null && previousElementItems.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sourceId, out DataItem sourceDataItem))
                {
                    List<ElementItem> sourceElementItems = elementAccess.GetAllElementItems(sourceDataItem.Id);

                    if (sourceElementItems != null && sourceElementItems.Count > 0)
                    {
                        foreach (var elementItem in sourceElementItems)
                        {
                            // Element items whose ElementType is empty are skipped. Each remaining
                            // element of the new source triggers one PreviousElementModify redraw
                            // of the line, with that element's id passed as the third PropertyItem
                            // argument.
                            if (elementItem.ElementType != string.Empty)
                            {
                                ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.PreviousElementModify,
                                    MapRefreshSecondType.None, new PropertyItem(null, null, elementItem.Id));
                            }
                        }
                    }
                }

                // SourceId is assigned before ownership is recomputed, because GetMountedOwnerId
                // reads the line itself and has to see the new source.
                dataItem.SourceId = sourceId;
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
                {
                    // The line's owner becomes whatever GetMountedOwnerId derives from the updated
                    // line, so moving a line's source can also move the line in the model
                    // hierarchy.
                    DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, dataItem.Id, dataItemAccess.GetMountedOwnerId(dataItem));
                }

                // The node's label is refreshed first. The location is refreshed next, because the
                // ownership change above may have moved the node to another parent.
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);

                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new DataItem[] { dataItem });
            }
        }

        /// <summary>
        /// 更改线条目标
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="targetId"></param>
        protected void ChangeLineTarget(DataItem dataItem, string targetId)
        {
            // Unlike ChangeLineSource, this returns before touching any state when the element
            // access service is unavailable. The tree steps further down therefore run only when
            // the service resolved.
            if (!DataAccessService.GetProxy().GetService<IElementAccess>(out IElementAccess elementAccess))
            {
                return;
            }

            List<ElementItem> previousElementItems = elementAccess.GetAllElementItems(dataItem.Id);

            // This mirrors the source case. Without drawn elements on the line, or with an
            // unresolved targetId, the redraw is skipped but TargetId is still set.
            if (previousElementItems != null && previousElementItems.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, targetId, out DataItem targetDataItem))
            {
                List<ElementItem> targetElementItems = elementAccess.GetAllElementItems(targetDataItem.Id);

                if (targetElementItems != null && targetElementItems.Count > 0)
                {
                    foreach (var elementItem in targetElementItems)
                    {
                        if (elementItem.ElementType != string.Empty)
                        {
                            // Each drawn element of the new target with a non-empty ElementType
                            // yields one Lead_end_change redraw of the line, keyed by that
                            // element's id.
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Lead_end_change,
                               MapRefreshSecondType.None, new PropertyItem(null, null, elementItem.Id));
                        }
                    }
                }
            }

            // The target is stored after the redraws and before the ownership check, because the
            // ownership step reads dataItem.TargetId.
            dataItem.TargetId = targetId;

            // Only lines whose schema generalizes ComponentRealization are re-owned, and their new
            // owner is the new target. Every other kind of line keeps its current owner.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "ComponentRealization".ToSchemaId()))
            {
                DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, dataItem.Id, dataItem.TargetId);
            }

            ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);

            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new DataItem[] { dataItem });
        }

        /// <summary>
        /// 更改元素名称
        /// </summary>
        /// <param name="dataItem"></param>
        protected void UpdateElementName(DataItem dataItem)
        {
            // A rename refreshes this node's tree label, the parent operation when the item is a
            // parameter, and any open requirement table or matrix. Related items follow, and the
            // equalRef copies come last.
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
            RefreshOwningOperation(dataItem);

            // 刷新需求表矩阵
            GlobalInterfaceController.Instance().TableMatrixOperate?.RefreshDatas();

            // Items related to the renamed one show its name in their own captions, so their drawn
            // elements and tree labels are rebuilt. Nothing here runs if the data-item access
            // service is unavailable.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // Items whose target is the renamed item. For each one, the items targeting it are
                // refreshed as well, which makes this side reach exactly two levels deep.
                List<DataItem> targetDatas = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id);

                if (targetDatas != null && targetDatas.Count > 0)
                {
                    foreach (var item in targetDatas)
                    {
                        ExtendMethodService.ModifyElementItem(item);

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { item });

                        // This is the second level: items whose target is the first-level item.
                        // They are refreshed the same way, and the walk goes no deeper.
                        var innerDatas = dataItemAccess.GetAssociatedDataItemByTarget(item.Id);

                        foreach (var innerdataItem in innerDatas)
                        {
                            ExtendMethodService.ModifyElementItem(innerdataItem);

                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { innerdataItem });
                        }
                    }
                }

                // Items whose source is the renamed item are refreshed one level only.
                var sourceDatas = dataItemAccess.GetAssociatedDataItemBySource(dataItem.Id);

                if (sourceDatas != null && sourceDatas.Count > 0)
                {
                    foreach (var item in sourceDatas)
                    {
                        ExtendMethodService.ModifyElementItem(item);

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { item });
                    }
                }

            }

            // The name is pushed to every equalRef copy, such as pins or copied parameters. The
            // empty value argument does not matter here, because the name branch copies
            // dataItem.Value itself.
            SyncRefreshEqualRefData(dataItem, "name", string.Empty);
        }

        /// <summary>
        /// A parameter shows in its owning operation's tree label and in the operation's line in
        /// its owner's compartment, so after a parameter's edit both are refreshed, as the
        /// isDerived trigger refreshes a feature's owner.
        /// </summary>
        protected void RefreshOwningOperation(DataItem dataItem)
        {
            // Three conditions must hold: the item generalizes Parameter, its owner resolves, and
            // that owner generalizes Operation. In any other case nothing is refreshed.
            if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Parameter.ToSchemaId())
                && CurrentWork.TryGetDataItem(dataItem.OwnerId, out DataItem operation) && operation.SchemaId.IsGeneralizationFrom(SchemaEnum.Operation.ToSchemaId()))
            {
                // The compartment redraw needs the operation's own owner, for example a class. If
                // that owner is missing, only the operation's tree label is refreshed.
                if (CurrentWork.TryGetDataItem(operation.OwnerId, out DataItem operationOwner))
                {
                    // The second refresh type is derived from the operation's schema. The
                    // operation is passed as a one-element array with OperType.modify, so only its
                    // line in the owner's compartment is rebuilt.
                    ExtendMethodService.RefreshCompartmentElement(operationOwner, ExtendMethodService.ToMapRefreshSecondType(operation.SchemaId), OperType.modify, new DataItem[] { operation });
                }
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { operation });
            }
        }

        /// <summary>
        /// 改变行为，修改图元绘图（如增删改活动图，协作图，通讯图，UC图）
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="dataId"></param>
        /// <param name="behavior"></param>
        /// <param name="prefix"></param>
        protected void ChangeBehaviorData(DataItem dataItem, string dataId, MapRefreshFirstType behavior, string prefix)
        {
            // Acts only when dataId resolves. An empty or unknown id falls through to the final
            // Remove refresh, which clears the behavior text from the drawing.
            string strValue = string.Empty;

            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem data))
            {
                strValue = data.Value;

                // The false third argument is passed to both generalization checks. Items that
                // pass either check are drawn from their body property instead of their name.
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "FunctionBehavior".ToSchemaId(), false) ||
                    CustomizationExtend.IsGeneralizationFrom(data.SchemaId, "OpaqueBehavior".ToSchemaId(), false))
                {
                    // 对于功能和不透明行为，按其主体内容绘图
                    if (ExtendMethodService.TryGetDataProperty(data, "body", out DataProperty property))
                    {
                        strValue = property.Value;
                    }
                    else
                    {
                        // A function or opaque behavior without a body property is drawn with
                        // empty text, not with its name.
                        strValue = string.Empty;
                    }
                }
                else
                {
                    strValue = data.Value;
                }

                // The caption is the localized prefix, a slash, then the text. For example, a
                // behavior named "Run" under some prefix gives "<localized prefix>/Run", while the
                // item value stays the plain text.
                ExtendMethodService.RefreshMapElement(dataItem, behavior, MapRefreshSecondType.None,
                    new List<PropertyItem> { new PropertyItem(data.Id, strValue, $"{prefix.ToLanguageString()}/{strValue}") }.ToArray());

                // After the drawing, a diagram may be created inside the behavior, with the state
                // (dataItem) as the owner context used to choose the diagram kind.
                CreateDiagramInState(data, dataItem);

                // The early return keeps the Remove refresh below for ids that did not resolve.
                return;
            }

            ExtendMethodService.RefreshMapElement(dataItem, behavior, MapRefreshSecondType.None,
                new PropertyItem(string.Empty, string.Empty, string.Empty, OperType.Remove));
        }

        /// <summary>
        /// 根据状态图创建新的状态图
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="ownerData"></param>
        protected void CreateDiagramInState(DataItem dataItem, DataItem ownerData)
        {
            // An empty schemaId at the end means no diagram is created. This happens for behaviors
            // that match no branch, and for activities or interactions whose owner context yields
            // no diagram id.
            string schemaId = string.Empty;

            // ProtocolStateMachine is tested before StateMachine. A protocol state machine
            // therefore takes its fixed id even if it would also pass the StateMachine test.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "ProtocolStateMachine".ToSchemaId()))
            {
                schemaId = "5a6459cb-07a7-4172-8180-b76e32976d2c";
            }
            else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "StateMachine".ToSchemaId()))
            {
                // For a state machine, the diagram id found from the owner's drawings is used as
                // the schema of the new diagram as-is, and it may be empty.
                schemaId = GetDiagramId(ownerData);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Activity".ToSchemaId()))
            {
                string diagramId = GetDiagramId(ownerData);

                // An empty diagram id leaves schemaId empty, so nothing is created. Otherwise the
                // first two listed ids share one result, and both the third listed id and every
                // other id map to the same default result.
                if (!string.IsNullOrEmpty(diagramId))
                {
                    switch (diagramId)
                    {
                        case "5a6459cb-07a7-4172-8180-b76e32976d2c":

                        case "b6a0d1aa-b727-432d-8621-3da17f0a5c8d":

                            schemaId = "40bd1234-59b7-4501-a08e-efa66ba3d16b";

                            break;
                        case "d42ba338-6d4d-47e3-a2ae-5bd41e039d86":

                            schemaId = "f63310fe-6e01-4095-8e30-d8af644ba312";

                            break;
                        default:

                            schemaId = "f63310fe-6e01-4095-8e30-d8af644ba312";

                            break;
                    }
                }

            }
            else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Interaction".ToSchemaId()))
            {
                // Interactions follow the same pattern as activities, with their own pair of
                // results: one for the first two listed ids, and one for every other id.
                string diagramId = GetDiagramId(ownerData);

                if (!string.IsNullOrEmpty(diagramId))
                {
                    switch (diagramId)
                    {
                        case "5a6459cb-07a7-4172-8180-b76e32976d2c":

                        case "b6a0d1aa-b727-432d-8621-3da17f0a5c8d":

                            schemaId = "539fcac6-4a6d-4a3d-aa99-22ef0d0a0e52";

                            break;
                        case "d42ba338-6d4d-47e3-a2ae-5bd41e039d86":

                            schemaId = "dd088e22-e419-49b2-876d-3cee0eb4a2e3";

                            break;
                        default:

                            schemaId = "dd088e22-e419-49b2-876d-3cee0eb4a2e3";

                            break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(schemaId))
            {
                // The new diagram is created under the behavior's id. Its name is computed from
                // the existing siblings of the same schema before it is added to the package.
                // Creation metadata is filled in afterwards, and the tree node is inserted last at
                // the top of its parent.
                DataItem datadiagram = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ((DataProperty)dataItem).Id);
                datadiagram.Value = GetIncrementName(datadiagram);
                AddNewData(datadiagram, ((DataProperty)dataItem).Id);
                FillDiagramInfo(datadiagram);
                ProductTreeServiceProxyer.Instance().AddTreeNode(datadiagram, TreeOperate.InsertTop);
            }
        }

        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="dataItem">当前数据</param>
        /// <param name="ownerId">所属结构包owner（用于新建数据时判断数据所绑定的结构包）</param>
        private void AddNewData(DataItem dataItem, string ownerId)
        {
            // The package owning ownerId decides where the new data is stored. If no package owner
            // is found, nothing is added.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out BusinessModel businessModel))
            {
                // The store gets a different shape for each data type: SET_DATA becomes a business
                // model added without a package id, a diagram becomes a MapSetModel added under
                // the package, and anything else is added directly under the package.
                if (ExtendMethodService.GetDataType(dataItem) == EnumDataType.SET_DATA)//此处集合数据直接添加的方式，与创建新的数据存在差异
                {
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ProjectExtends.TransformBusinessModel(dataItem));
                }
                else if (ExtendMethodService.GetDataType(dataItem) == EnumDataType.Diagram)
                {
                    MapSetModel mapSetModel = ProjectExtends.Transform(dataItem);
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, mapSetModel);
                }
                else
                {
                    //非结构包
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, dataItem);
                }
            }
        }

        /// <summary>
        /// 获取序列化名称
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private string GetIncrementName(DataItem dataItem)
        {
            // 初始名称为空的类型，默认为空
            if (NameCheckService.Instance().IsEmptyInitialName(dataItem.SchemaId))
            {
                // For these schemas, the initial name stays empty and no numbering is applied.
                return string.Empty;
            }

            string strName;
            string strInitialName = string.Empty;

            // The base name comes from the stereotype's caption, or else from the custom diagram
            // type's caption. If neither exists, it stays empty.
            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out CustomizationItem customization))
            {
                strInitialName = customization.Caption;
            }
            else
            {
                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out MetaDiagram metaDiagram))
                {
                    strInitialName = metaDiagram.Caption;
                }
            }

            // 若未找到所属数据，则默认为当前数据的名称（数据创建时已初始化了该名称）
            string owerId = dataItem.OwnerId;

            // If the owner does not resolve, the name already set on the item at creation is kept.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owerId, out DataItem ownerItem))
            {
                int num = 0;
                // Only siblings with the same schema id count as clashes, and numbering starts at
                // 1 after the bare caption. Example: with siblings "Diagram" and "Diagram1" of the
                // same schema, the loop tries "Diagram", then "Diagram1", then returns "Diagram2".
                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, owerId, out List<DataItem> children))
                {
                    strName = strInitialName ?? "";
                    while (children.Exists(o => o.Value == strName && o.SchemaId == dataItem.SchemaId))
                    {
                        strName = $"{strInitialName}{++num}";
                    }
                    // A built suffix is kept whole, so a count such as 10 gives "Caption10", and a
                    // name that needed no suffix is kept as it is.
                    return strName;
                }
                else
                {
                    // An owner without children cannot produce a clash, so the bare caption is
                    // returned.
                    return strInitialName ?? "";
                }
            }

            return dataItem.Value;
        }

        /// <summary>
        /// 填充图信息
        /// </summary>
        /// <param name="data">数据项</param>
        private void FillDiagramInfo(DataItem data)
        {
            #region 默认图信息

            // Creation and modification dates are both set to the current local time. Author and
            // last-modified-by both take Environment.UserName, the operating-system login name.
            // The setters' results are ignored.
            ExtendMethodService.TrySetDataPropertyValue(data, "Creation date", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));

            ExtendMethodService.TrySetDataPropertyValue(data, "Author", Environment.UserName);

            ExtendMethodService.TrySetDataPropertyValue(data, "Modification date", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));

            ExtendMethodService.TrySetDataPropertyValue(data, "Last modified by", Environment.UserName);
            #endregion
        }

        /// <summary>
        /// 获得制定活动图种类ID列表
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private string GetDiagramId(DataItem dataItem)
        {
            // 获得关系目标图元所属的数据
            List<DataItem> messageOwners = new List<DataItem>();
            // Collects the distinct diagrams that show this item, keeps their custom diagram types
            // with an Activity or StateMachine base, and returns the id of the first type whose
            // Category starts with UAF, else SysML, else UML. If none matches, it returns an empty
            // string.
            List<MetaDiagram> metaDiagrams = new List<MetaDiagram>();

            // Relations whose source is this item point to drawn elements. The owner of each such
            // element is the diagram data item that contains the drawing.
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataRelation>
                dataRelations))
            {
                foreach (DataRelation item in dataRelations)
                {
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, item.TargetId, out ElementItem
                        targetElementItem))
                    {
                        // Diagram owners are deduplicated by id, so an item drawn several times on
                        // the same diagram is counted once.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, targetElementItem.OwnerId, out DataItem data) && !messageOwners.Exists(o => o.Id == data.Id))
                        {
                            messageOwners.Add(data);
                        }
                    }
                }
            }

            foreach (var item in messageOwners)
            {
                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, item.SchemaId, out MetaDiagram metaDiagram))
                {
                    // Only activity and state-machine based diagram types are considered. An owner
                    // drawn on any other kind of diagram contributes nothing.
                    if (metaDiagram.BaseType == UMLDiagramType.Activity || metaDiagram.BaseType == UMLDiagramType.StateMachine)
                    {
                        if (!metaDiagrams.Exists(o => o.Id == metaDiagram.Id))
                        {
                            metaDiagrams.Add(metaDiagram);
                        }
                    }
                }
            }

            // The category order sets the priority. Example: if the owners give one SysML type and
            // one UML type, the SysML type's id is returned. Within a category, the first type
            // collected wins.
            var meta = metaDiagrams.FirstOrDefault(o => o.Category.StartsWith("UAF"));

            if (meta != null)
            {
                return meta.Id;
            }

            var metaSysml = metaDiagrams.FirstOrDefault(o => o.Category.StartsWith("SysML"));

            if (metaSysml != null)
            {
                return metaSysml.Id;
            }

            var metaUML = metaDiagrams.FirstOrDefault(o => o.Category.StartsWith("UML"));

            if (metaUML != null)
            {
                return metaUML.Id;
            }

            return string.Empty;
        }

        /// <summary>
        /// 延迟属性变化触发
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected void ChangeDeferrableTrigger(DataItem dataItem, string newValue, string oldValue)
        {
            // No diff is taken here. Every resolved new id is sent with OperType.New and every
            // resolved old id with OperType.Modify. Example: old "a;b" and new "b;c" send b and c
            // as New and a and b as Modify, all in one redraw.
            List<string> oldIds = new List<string>();

            List<string> newIds = new List<string>();

            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = oldValue.ToListBySplit(';').ToList();
            }

            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = newValue.ToListBySplit(';').ToList();
            }

            List<PropertyItem> propertyItems = new List<PropertyItem>();

            foreach (var item in newIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    // The caption is the trigger's name followed by a slash and the fixed deferred
                    // marker. Ids that do not resolve are dropped.
                    propertyItems.Add(new PropertyItem(((DataProperty)data).Id, ((DataProperty)data).Value, $"{((DataProperty)data).Value}/延迟", OperType.New));
                }
            }

            foreach (var item in oldIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    propertyItems.Add(new PropertyItem(((DataProperty)data).Id, ((DataProperty)data).Value, $"{((DataProperty)data).Value}/延迟", OperType.Modify));
                }
            }

            // The redraw is issued even when both lists are empty, with an empty item array.
            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Deferrable, MapRefreshSecondType.None, propertyItems.ToArray());
        }

        /// <summary>
        /// 增加或减少【源】或【目标】，增加则改变连线端点，减少则删除连线
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected void ChangeOutgoingOrIncoming(DataItem dataItem, string newValue, string oldValue, bool isSource)
        {
            List<string> oldIds = new List<string>();
            List<string> newIds = new List<string>();
            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = oldValue.ToListBySplit(';').ToList();
            }

            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = newValue.ToListBySplit(';').ToList();
            }

            // Except yields set differences without duplicates. Example: old "a;b" and new "b;c"
            // give resultAdd {c} and resultDelete {a}, while b is left untouched.
            List<string> resultAdd = newIds.Except(oldIds).ToList();

            List<string> resultDelete = oldIds.Except(newIds).ToList();

            //添加
            foreach (var item in resultAdd)
            {
                // Each added id names a line. The line's source, or its target when isSource is
                // false, is re-pointed to this item, and that call brings its own redraw,
                // ownership and tree updates. Unresolved ids are skipped.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    if (isSource)
                    {
                        ChangeLineSource(data, ((DataProperty)dataItem).Id);
                    }
                    else
                    {
                        ChangeLineTarget(data, ((DataProperty)dataItem).Id);
                    }
                }
            }

            //删除
            foreach (var item in resultDelete)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    // A removed id names a line that is deleted outright through the tree, not
                    // merely disconnected.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.Delete);
                }
            }
        }

        /// <summary>
        /// 增加或减少【所应用的活动图】
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected void ChangeFlow(DataItem dataItem, string newValue, string oldValue)
        {
            List<string> oldIds = new List<string>();

            List<string> newIds = new List<string>();

            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = oldValue.ToListBySplit(';').ToList();
            }

            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = newValue.ToListBySplit(';').ToList();
            }

            // The same set difference as above applies. Only ids that changed are redrawn, and
            // unresolved ids are skipped.
            List<string> resultAdd = newIds.Except(oldIds).ToList();

            List<string> resultDelete = oldIds.Except(newIds).ToList();

            //添加
            foreach (var item in resultAdd)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    //添加驱动指向信息流
                    ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.ActivityFlow, MapRefreshSecondType.None,
                        new PropertyItem(string.Empty, string.Empty, string.Empty));
                }
            }

            //删除
            foreach (var item in resultDelete)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    //删除驱动指向信息流
                    ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.ActivityFlow, MapRefreshSecondType.None,
                              new PropertyItem(string.Empty, string.Empty, string.Empty, OperType.Remove));
                }
            }
        }

        /// <summary>
        /// 增减信息流
        /// </summary>
        /// <param name="infoFlow"></param>
        protected void AddInformationFlow(DataItem infoFlow, string newValue, string oldValue)
        {
            List<string> oldIds;
            List<DataRelation> removedRelations = null;

            // Old ids are processed only when oldValue parses as a list of GUIDs, and the same
            // rule applies to new ids further down. No diff is taken, so an id present in both
            // values is unlinked and then linked again.
            if (!string.IsNullOrEmpty(oldValue) && oldValue.IsGuids(out oldIds))
            {
                foreach (var id in oldIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem oldDataItem))
                    {

                        // The relations targeting the flow are fetched again for each old id. Only
                        // internalRef relations whose source is that old item are removed, and
                        // relations of other kinds are kept.
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)infoFlow).Id, out List<DataRelation> dataRelations))
                        {
                            foreach (var item in dataRelations)
                            {
                                if (item.SourceId == ((DataProperty)oldDataItem).Id && item.RelationType == RelationalType.internalRef)
                                {
                                    DataExtends.TryRemoveDataRelationById(SingleApp.Instance().CurrentWork, ((DataProperty)item).Id, out removedRelations);
                                }
                            }
                        }

                        // The old item's information-flow drawing is refreshed whether or not a
                        // relation was removed.
                        ExtendMethodService.RefreshInformationFlow(oldDataItem);
                    }
                }
            }

            List<string> newIds;

            if (!string.IsNullOrEmpty(newValue) && newValue.IsGuids(out newIds))
            {
                foreach (var id in newIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem newDataItem))
                    {
                        // The link is stored as an internalRef relation from the new item to the
                        // flow. It is the kind of relation the removal step above matches.
                        DataRelation dataRelation = new DataRelation
                        {
                            SourceId = ((DataProperty)newDataItem).Id,
                            TargetId = ((DataProperty)infoFlow).Id,
                            RelationType = RelationalType.internalRef
                        };

                        // The relation is stored under the package that owns the new item. Without
                        // such a package the relation is not stored, but the drawing is still
                        // refreshed.
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,
                        ((DataProperty)newDataItem).Id, out BusinessModel businessModel))
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, ((DataProperty)businessModel).Id, dataRelation);
                        }
                        ExtendMethodService.RefreshInformationFlow(newDataItem);
                    }
                }
            }

        }

        /// <summary>
        /// 增减创建关系
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        /// <param name="schemaId"></param>
        /// <param name="isSource"></param>
        protected void AddAndRemoveRelation(DataItem dataItem, string newValue, string oldValue, string schemaId, bool isSource)
        {
            List<string> oldIds = new List<string>();

            List<string> newIds = new List<string>();

            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = oldValue.ToListBySplit(';').ToList();
            }

            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = newValue.ToListBySplit(';').ToList();
            }

            // The same set difference drives creation and deletion. Example: old "a" and new "a;b"
            // create one relation for b and delete nothing.
            List<string> resultAdd = newIds.Except(oldIds).ToList();
            List<string> resultDelete = oldIds.Except(newIds).ToList();

            //添加
            foreach (var id in resultAdd)
            {
                // When dataItem is the source, the first creation argument is dataItem's owner,
                // the second is dataItem's id and the third is the added id. Otherwise the added
                // id fills the first two arguments and dataItem's id the third.
                if (isSource)
                {
                    DataCreationService.GetService<IRelationalDataCreation>(schemaId)
                        .CreateNew(dataItem.OwnerId, ((DataProperty)dataItem).Id, id);
                }
                else
                {
                    DataCreationService.GetService<IRelationalDataCreation>(schemaId).CreateNew(id, id, ((DataProperty)dataItem).Id);
                }
            }

            //删除
            if (resultDelete.Count > 0)
            {
                List<DataItem> deleteDatas = new List<DataItem>();
                if (isSource)
                {
                    if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> dataRelations))
                    {
                        foreach (var item in dataRelations)
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(item.SchemaId, schemaId, false) && resultDelete.Contains(item.TargetId))
                            {
                                deleteDatas.Add(item);

                            }
                        }
                    }
                }
                else
                {
                    if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> dataRelations))
                    {
                        foreach (var item in dataRelations)
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(item.SchemaId, schemaId, false) && resultDelete.Contains(item.SourceId))
                            {
                                deleteDatas.Add(item);

                            }
                        }
                    }
                }

                if (deleteDatas.Count > 0)
                {
                    foreach (var item in deleteDatas)
                    {
                        // Relation items are removed by deleting their tree nodes, the same path
                        // used elsewhere in this class to delete model data.
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.Delete);
                    }
                }

            }
            
            // 创建关系，还需要刷新属性页面，以便更新关系集合属性
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(dataItem);
        }

        /// <summary>
        /// 表格矩阵刷新条件
        /// </summary>
        /// <param name="dataItem"></param>
        protected void TableMatrixRefreshCondition(DataItem dataItem, string PropertyName)
        {
            // Looks up the table or matrix form that belongs to this item. If no such form is
            // open, the null-conditional call does nothing.
            var tableMatrixForm = GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(dataItem);
            tableMatrixForm?.RefreshCondition(PropertyName);
        }

        protected void TableMatrixRefreshDatas(DataItem dataItem)
        {
            // Same lookup as above, but it reloads all rows instead of re-evaluating a single
            // named condition.
            var tableMatrixForm = GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(dataItem);
            tableMatrixForm?.RefreshDatas();
        }

        /// <summary>
        /// 增加参数
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        protected void AddParameter(DataItem dataItem, string newValue)
        {
            // Parameters are copied only when the item has no children yet. An item that already
            // owns children is left unchanged, whatever newValue holds.
            if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> children))
            {
                // newValue must parse as GUIDs, and only the first id is used, for example the
                // operation or behavior whose parameters are copied.
                if (newValue.IsGuids(out List<string> ids))
                {
                    var id = ids[0];

                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
                    {
                        List<DataItem> datas = dataItemAccess.GetChildDataItemsByGeneralSchemaId(id, MetaClassConst.Parameter.ToSchemaId());

                        // The copied parameters and relations are stored under the package of
                        // dataItem's owner. If that package or any source parameter is missing,
                        // nothing is created.
                        if (datas != null && datas.Count > 0 && DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out BusinessModel businessModel))
                        {
                            foreach (var data in datas)
                            {
                                // 创建参数信息后，建立属性连线
                                DataItem paramter = DataCreationService.GetService<INonRelationalDataCreation>(
                                    MetaClassConst.Parameter.ToSchemaId()).CreateNew(((DataProperty)dataItem).Id, string.Empty, LogicalMark.None);
                                // Each copy takes the source parameter's name and every property
                                // value, matched by schema property id.
                                paramter.Value = ((DataProperty)data).Value;

                                foreach (var property in data.DataProperties)
                                {
                                    ExtendMethodService.TrySetDataPropertyValueBy(paramter, property.SchemaId, property.Value);
                                }

                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(paramter);

                                // The equalRef relation from the source parameter to the copy is
                                // what SyncRefreshEqualRefData follows later to push name, type
                                // and direction edits onto the copy.
                                DataRelation dataRelation = new DataRelation
                                {
                                    SourceId = ((DataProperty)data).Id,
                                    TargetId = ((DataProperty)paramter).Id,
                                    RelationType = RelationalType.equalRef
                                };

                                DataExtends.AddNew(SingleApp.Instance().CurrentWork,
                                    ((DataProperty)businessModel).Id, dataRelation);
                            }

                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 改变属主
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="ownerId"></param>
        protected void ChangeOwner(DataItem dataItem, string ownerId)
        {
            // The old owner id is captured before re-owning, because the moved items and the old
            // owner's redraw below both depend on it.
            string previousOwnerId = dataItem.OwnerId;

            DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, ownerId);

            // Items with this item as source that sat under the old owner move to the new owner
            // along with it. Related items stored elsewhere stay where they are.
            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> dataItems))
            {
                foreach (var item in dataItems)
                {
                    if (((DataProperty)item).OwnerId == previousOwnerId)
                    {
                        DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, ((DataProperty)item).Id, ownerId);

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new DataItem[] { item });
                    }
                }
            }

            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new DataItem[] { dataItem });

            //更改属性行为需要刷新图元绘图对应属性值
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "EnumerationLiteral".ToSchemaId()) ||
                CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Property".ToSchemaId()) ||
                CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Operation".ToSchemaId()))
            {
                // 用于添加与图元相关的数据，值暂时不初始化
                ExtendMethodService.AddElementItem(dataItem);
            }

            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, previousOwnerId, out DataItem previousOwner))
            {
                // Compartment features (literals, properties, operations, receptions, ports) are
                // removed from the old owner's drawing through a PropertyChange with
                // OperType.Remove, keyed by the feature's id and schema.
                if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "EnumerationLiteral".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Property".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Operation".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Reception".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Port".ToSchemaId()))
                {
                    ExtendMethodService.RefreshMapElement(previousOwner, MapRefreshFirstType.PropertyChange, ExtendMethodService.ToMapRefreshSecondType(((DataProperty)dataItem).SchemaId),
                            new PropertyItem(((DataProperty)dataItem).Id, ((DataProperty)dataItem).SchemaId, string.Empty, string.Empty, OperType.Remove));
                }
                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Behavior".ToSchemaId()) &&
                    CustomizationExtend.IsGeneralizationFrom(previousOwner.SchemaId, "Class".ToSchemaId()))
                {
                    if (ExtendMethodService.TryGetDataProperty(previousOwner, "classifierBehavior", out DataProperty property))
                    {
                        ExtendMethodService.TrySetDataPropertyValue(previousOwner, "classifierBehavior", string.Empty);
                    }
                }

                // The old owner's tree node is refreshed even when its schema matched none of the
                // cases.
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(previousOwner);
            }

            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem currentOwner))
            {
                if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "EnumerationLiteral".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Property".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Operation".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Reception".ToSchemaId()) ||
                    CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Port".ToSchemaId()))
                {
                    // The same five feature kinds are added to the new owner's drawing with their
                    // name and the caption text that follows them.
                    ExtendMethodService.RefreshMapElement(currentOwner, MapRefreshFirstType.PropertyChange, ExtendMethodService.ToMapRefreshSecondType(((DataProperty)dataItem).SchemaId),
                            new PropertyItem(((DataProperty)dataItem).Id, ((DataProperty)dataItem).SchemaId, dataItem.Value, ExtendMethodService.GetCaptionOfAttachText(dataItem)));
                }
                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "Behavior".ToSchemaId()))
                {
                    // A behavior moved under a Class-derived owner goes through the
                    // classifierBehavior branch. Other owners get only the tree refresh.
                    if (CustomizationExtend.IsGeneralizationFrom(currentOwner.SchemaId, "Class".ToSchemaId()))
                    {
                        if (!ExtendMethodService.TryGetDataProperty(currentOwner, "classifierBehavior", out DataProperty property))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(currentOwner, "classifierBehavior", ((DataProperty)dataItem).Id);
                        }
                    }
                }
                else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "AbstractRequirement".ToSchemaId())
                    && CustomizationExtend.IsGeneralizationFrom(currentOwner.SchemaId, "AbstractRequirement".ToSchemaId()))
                {
                    // A requirement nested under another requirement gets a new unique number from
                    // the parent's id, which is written to its "id" property.
                    string uniqueNumberValue = ElementNumberingService.Instance().GetUniqueNumber(((DataProperty)currentOwner).Id, dataItem);
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "id", uniqueNumberValue);

                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                }

                ProductTreeServiceProxyer.Instance().ModifyTreeNode(currentOwner);
            }
        }

        /// <summary>
        /// 更改动作行为，以参数绑定集合为例
        /// </summary>
        /// <param name="action">动作</param>
        /// <param name="propertyId">参数绑定集合</param>
        protected void UpdateActionByChangeProperty(DataItem action, string propertyId)
        {
            // Pins are rebuilt from the bound collection. If the data-item access service is
            // unavailable, nothing happens, including the final caption and tree refreshes.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // 获取动作所有引脚
                List<DataItem> allPins = dataItemAccess.GetChildDataItemsByGeneralSchemaId(((DataProperty)action).Id, MetaClassConst.Pin.ToSchemaId());

                // 获取动作目标
                List<string> codes = new List<string>();
                // The action's "target" value is a pin id. That pin is kept out of the pin list
                // below, so it is neither unbound nor deleted.
                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(action, "target", out DataProperty targetProperty))
                {
                    codes.Add(targetProperty.Value);
                }

                // 目标引脚不允许删除
                List<DataItem> pins = allPins.Where(o => !codes.Contains(((DataProperty)o).Id)).ToList();

                // An empty binding keeps the non-target pins and removes their equalRef and
                // createRef relations. A non-empty binding deletes those pins and builds new ones
                // from the bound item.
                if (string.IsNullOrEmpty(propertyId))
                {
                    List<DataRelation> removedRelations = null;

                    // 删除参数引脚
                    foreach (var pin in pins)
                    {
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)pin).Id, out List<DataRelation> dataRelations))
                        {
                            foreach (var item in dataRelations)
                            {
                                if (item.RelationType == RelationalType.equalRef || item.RelationType == RelationalType.createRef)
                                {
                                    // 删除引脚绑定的参数关系
                                    DataExtends.TryRemoveDataRelationById(SingleApp.Instance().CurrentWork, ((DataProperty)item).Id, out removedRelations);
                                }
                            }
                        }
                    }

                    // 刷新图元标题，暂无好的解决方法
                    // 动作绑定集合为空，消息标题值为标题特定词
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)action).SchemaId, "CallOperationAction".ToSchemaId()))
                    {
                        // For call-operation actions, clearing the binding resets the drawn
                        // message caption through a Remove refresh.
                        ExtendMethodService.RefreshMapElement(action, MapRefreshFirstType.UpdateMessageElement, MapRefreshSecondType.None, new PropertyItem(string.Empty, string.Empty, string.Empty, OperType.Remove));
                    }
                   
                }
                else
                {
                    // 删除已经存在的子项
                    foreach (var pin in pins)
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(pin, TreeOperate.Delete);
                    }

                    // Pins are taken from Parameter-derived children of the bound item. For
                    // send-signal actions, Property-derived children, such as signal attributes,
                    // are used instead.
                    string pinSchemaId = MetaClassConst.Parameter.ToSchemaId();

                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)action).SchemaId, "SendSignalAction".ToSchemaId()))
                    {
                        pinSchemaId = MetaClassConst.Property.ToSchemaId();
                    }

                    List<DataItem> alternativeItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(propertyId, pinSchemaId);

                    // New pins are created for the alternatives and drawn on the action in a
                    // single refresh.
                    ConvertToPinsBy(alternativeItems, action);

                    // 刷新图元标题
                    // 动作绑定集合有值，消息标题值为消息绑定的参数数据模型的名称（参数名称+参数值）
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)action).SchemaId, "CallOperationAction".ToSchemaId()))
                    {
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out DataItem bindDatas);

                        // The message caption is set only when the bound id resolves. Otherwise it
                        // keeps its previous text.
                        if (bindDatas != null)
                        {
                            ExtendMethodService.RefreshMapElement(action, MapRefreshFirstType.UpdateMessageElement, MapRefreshSecondType.None, new PropertyItem(string.Empty, string.Empty, ExtendMethodService.GetCaptionOfMapElement(bindDatas), OperType.Modify));
                        }
                    }

                }

                // The action's own caption and tree label are refreshed after either branch.
                ExtendMethodService.RefreshCaptionOfMapElement(action);

                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { action });
            }
        }

        /// <summary>
        /// 参数转引脚
        /// </summary>
        /// <param name="paramters">参数数组</param>
        /// <param name="ownerItem">绑定对象</param>
        private void ConvertToPinsBy(List<DataItem> paramters, DataItem ownerItem)
        {
            // Null or empty input creates nothing and sends no redraw.
            if (paramters is null || paramters.Count == 0)
            {
                return;
            }

            string ownerId = ((DataProperty)ownerItem).Id;
            //记录新创建的引脚，用于添加图元
            List<DataItem> newPins = new List<DataItem>();

            foreach (var paramter in paramters)
            {
                // The direction defaults to "in" and the type to empty when the property is absent
                // or the property access service is unavailable.
                string direction = "in";
                string paramterType = string.Empty;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                {
                    var directProperty = propertyAccess.GetDataPropertyBy(paramter, "direction");
                    if (directProperty != null)
                    {
                        direction = directProperty.Value;
                    }

                    var typeProperty = propertyAccess.GetDataPropertyBy(paramter, "type");
                    if (typeProperty != null)
                    {
                        paramterType = typeProperty.Value;
                    }
                }

                // Pins for a parameter whose owner has no package are skipped entirely.
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ((DataProperty)paramter).OwnerId, out BusinessModel businessModel))
                {
                    // "inout" creates both an input and an output pin, "in" creates one input pin,
                    // and any other direction creates one output pin. Example: parameters in,
                    // inout and out give four pins.
                    if (direction == "inout")
                    {
                        // 输入引脚
                        DataItem inputPin = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InputPin.ToSchemaId()).CreateNew(ownerId, string.Empty, LogicalMark.ParameterChanged);
                        if (inputPin != null)
                        {
                            inputPin.Value = paramter.Value;

                            // 属性设置引脚类型为原参数类型
                            ExtendMethodService.TrySetDataPropertyValue(inputPin, "type", paramterType);

                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(inputPin);

                            // Each pin is tied to its source parameter by an equalRef relation, so
                            // later parameter edits reach it through SyncRefreshEqualRefData.
                            DataRelation dataRelation = new DataRelation
                            {
                                SourceId = paramter.Id,
                                TargetId = inputPin.Id,
                                RelationType = RelationalType.equalRef
                            };

                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, dataRelation);

                            // A pin is collected for drawing only after it was created and linked.
                            // A failed creation adds nothing.
                            newPins.Add(inputPin);
                        }

                        // 输出引脚
                        DataItem outputPin = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.OutputPin.ToSchemaId()).CreateNew(ownerId, string.Empty, LogicalMark.ParameterChanged);
                        if (outputPin != null)
                        {
                            outputPin.Value = paramter.Value;

                            ExtendMethodService.TrySetDataPropertyValue(outputPin, "type", paramterType);

                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(outputPin);

                            DataRelation dataRelation = new DataRelation
                            {
                                SourceId = paramter.Id,
                                TargetId = outputPin.Id,
                                RelationType = RelationalType.equalRef
                            };

                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, dataRelation);

                            newPins.Add(outputPin);
                        }
                    }
                    else if (direction == "in")
                    {
                        DataItem inputPin = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InputPin.ToSchemaId()).CreateNew(ownerId,
                            string.Empty, LogicalMark.ParameterChanged);
                        if (inputPin != null)
                        {
                            inputPin.Value = paramter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(inputPin, "type", paramterType);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(inputPin);
                            DataRelation dataRelation = new DataRelation
                            {
                                SourceId = paramter.Id,
                                TargetId = inputPin.Id,
                                RelationType = RelationalType.equalRef
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, dataRelation);

                            newPins.Add(inputPin);
                        }
                    }
                    else
                    {
                        // OutputPin
                        DataItem outputPin = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.OutputPin.ToSchemaId()).CreateNew(ownerId,
                            string.Empty, LogicalMark.ParameterChanged);

                        if (outputPin != null)
                        {
                            outputPin.Value = paramter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(outputPin, "type", paramterType);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(outputPin);
                            DataRelation dataRelation = new DataRelation
                            {
                                SourceId = paramter.Id,
                                TargetId = outputPin.Id,
                                RelationType = RelationalType.equalRef
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, dataRelation);

                            newPins.Add(outputPin);
                        }
                    }
                }
            }

            // 创建引脚图元
            if (newPins.Count > 0)
            {
                // All new pins are drawn in one call at the end.
                AddPinElement(ownerItem, newPins);
            }
        }

        /// <summary>
        /// 改变择一引用属性
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        /// <param name="propertyName"></param>
        protected void ChangeRelevanceProperty(DataItem dataItem, string newValue, string oldValue, string propertyName)
        {
            // Keeps a reverse reference list in step. Each added target gets this item's id
            // appended to its propertyName list, and each removed target loses it.
            List<string> oldIds = new List<string>();

            List<string> newIds = new List<string>();

            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = oldValue.ToListBySplit(';').ToList();
            }

            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = newValue.ToListBySplit(';').ToList();
            }

            List<string> resultAdd = newIds.Except(oldIds).ToList();
            List<string> resultDelete = oldIds.Except(newIds).ToList();

            foreach (var item in resultAdd)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    List<string> ids = new List<string>();
                    if (ExtendMethodService.TryGetDataProperty(data, propertyName, out DataProperty property))
                    {
                        // A missing property, or one whose value is null, starts from an empty
                        // list, so the target ends up holding only this item's id.
                        ids = property.Value?.ToListBySplit(";").ToList() ?? new List<string>();
                    }
                    // Example: if target B's property holds "A;C" and X adds B, B's property
                    // becomes "A;C;X". The id is appended without checking whether it is already
                    // there.
                    ids.Add(((DataProperty)dataItem).Id);

                    ExtendMethodService.TrySetDataPropertyValue(data, propertyName, string.Join(";", ids));
                }
            }

            foreach (var item in resultDelete)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                {
                    List<string> ids = new List<string>();
                    if (ExtendMethodService.TryGetDataProperty(data, propertyName, out DataProperty property))
                    {
                        ids = property.Value?.ToListBySplit(";").ToList() ?? new List<string>();
                    }
                    // List.Remove drops only the first occurrence of the id. Example: "A;X;C"
                    // becomes "A;C".
                    ids.Remove(((DataProperty)dataItem).Id);

                    ExtendMethodService.TrySetDataPropertyValue(data, propertyName, string.Join(";", ids));
                }
            }
        }

        /// <summary>
        /// 按方向转换值
        /// </summary>
        /// <param name="direct"></param>
        /// <returns></returns>
        protected int ConvertToByDirection(string direct)
        {
            // Maps the direction to the number used by the port drawing: in 1, out 2, inout 3, and
            // anything else, including null, 0. Zero is the same value RefreshPortDirection sends
            // to clear a port.
            return direct switch
            {
                "in" => 1,
                "out" => 2,
                "inout" => 3,
                _ => 0
            };
        }

        /// <summary>
        /// 同步刷新绘图等效数据
        /// </summary>
        /// <param name="dataItem">当前数据项</param>
        /// <param name="propertyName">属性名称</param>
        protected void SyncRefreshEqualRefData(DataItem dataItem, string propertyName, string value)
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // Targets are the equalRef copies of this item, for example pins or parameters
                // created from it. A null or empty result sends nothing.
                List<DataItem> targets = dataItemAccess.GetAssociatedDataItemBySource(((DataProperty)dataItem).Id, RelationalType.equalRef);
                if (targets?.Count > 0)
                {
                    SyncRefreshEqualRefData(dataItem, targets, propertyName, value);
                }
            }
        }

        /// <summary>
        /// 刷新等效数据
        /// </summary>
        /// <param name="datas">等效数据集</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="value">属性值</param>
        private void SyncRefreshEqualRefData(DataItem dataItem, List<DataItem> datas, string propertyName, string value)
        {
            // Copies the source's current name rather than the value argument, then rebuilds the
            // copy's element and tree label.
            void ModifyName(DataItem data)
            {
                ((DataProperty)data).Value = ((DataProperty)dataItem).Value;
                ExtendMethodService.ModifyElementItem(data);

                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { data });
            }

            // Writes the value into the property named by propertyName. It is reached only for
            // "type", so a copy's type follows the source's type.
            void ModifyType(DataItem data)
            {
                ExtendMethodService.TrySetDataPropertyValue(data, propertyName, value);

                ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
            }

            // isStream only redraws captions, and only for Pin-derived copies. Other copies are
            // left unchanged.
            void ModifyStream(DataItem data)
            {
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, MetaClassConst.Pin.ToSchemaId()))
                {
                    ExtendMethodService.RefreshCaptionOfMapElement(data);
                }
            }
            // Property names other than name, type and isStream do nothing in this loop.
            // "direction" is handled separately below.
            foreach (var data in datas)
            {
                switch (propertyName)
                {
                    case "name":

                        ModifyName(data);

                        break;
                    case "type":

                        ModifyType(data);

                        break;
                    case "isStream":

                        ModifyStream(data);

                        break;
                }
            }

            // Copies are grouped by owner so that each action is fixed once. Example: a parameter
            // changed from "in" to "out" with one InputPin on an action deletes that pin and
            // creates one OutputPin there.
            if (propertyName == "direction")
            {
                //分组
                var group = datas.GroupBy(o => o.OwnerId).ToList();
                foreach (var item in group)
                {
                    //创建和删除
                    string ownerId = item.Key;
                    List<DataItem> pins = item.ToList();

                    // "inout" only adds whichever of the two pin kinds is missing and deletes
                    // nothing. "in" and every other value first delete the opposite kind.
                    if (value == "inout")
                    {
                        //创建输入引脚
                        if (pins.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.InputPin.ToSchemaId())) == null)
                        {
                            CreatePin(dataItem, ownerId, MetaClassConst.InputPin.ToSchemaId());
                        }

                        //创建输出引脚
                        if (pins.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.OutputPin.ToSchemaId())) == null)
                        {
                            CreatePin(dataItem, ownerId, MetaClassConst.OutputPin.ToSchemaId());
                        }
                    }
                    else if (value == "in")
                    {
                        //删除输出引脚，创建输入引脚
                        List<DataItem> outputPins = pins.FindAll(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.OutputPin.ToSchemaId())).ToList();
                        if (outputPins?.Count > 0)
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNodes(outputPins, TreeOperate.Delete);
                        }

                        if (pins.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.InputPin.ToSchemaId())) == null)
                        {
                            CreatePin(dataItem, ownerId, MetaClassConst.InputPin.ToSchemaId());
                        }
                    }
                    else
                    {
                        //OutputPin
                        List<DataItem> inputPins = pins.FindAll(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.InputPin.ToSchemaId())).ToList();
                        if (inputPins?.Count > 0)
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNodes(inputPins, TreeOperate.Delete);
                        }

                        if (pins.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, MetaClassConst.OutputPin.ToSchemaId())) == null)
                        {
                            CreatePin(dataItem, ownerId, MetaClassConst.OutputPin.ToSchemaId());
                        }
                    }

                    // The owning action's element and tree node are refreshed after its pins
                    // change.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem owner))
                    {
                        ExtendMethodService.ModifyElementItem(owner);

                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(owner);
                    }
                }
            }
        }

        /// <summary>
        /// 创建引脚
        /// </summary>
        /// <param name="dataItem">参数数据项</param>
        /// <param name="ownerId">所属数据项id</param>
        /// <param name="schemaId">引脚模型</param>
        private void CreatePin(DataItem dataItem, string ownerId, string schemaId)
        {
            // The pin is created only when the parameter's owner resolves to a package. That
            // package also stores the new equalRef relation.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out BusinessModel businessModel))
            {
                string type = string.Empty;
                if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty property))
                {
                    type = property.Value;
                }

                // A null result from creation is tolerated and leaves no relation or drawing
                // behind.
                DataItem newPin = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(ownerId, string.Empty, LogicalMark.ParameterChanged);
                if (newPin != null)
                {
                    // The relation is stored before the pin receives its name and type. The pin is
                    // drawn last, and only if its owner resolves.
                    DataRelation dataRelation = new DataRelation
                    {
                        SourceId = ((DataProperty)dataItem).Id,
                        TargetId = ((DataProperty)newPin).Id,
                        RelationType = RelationalType.equalRef
                    };

                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ((DataProperty)businessModel).Id, dataRelation);

                    newPin.Value = ((DataProperty)dataItem).Value;
                    ExtendMethodService.TrySetDataPropertyValue(newPin, "type", type);
                    ExtendMethodService.ModifyElementItem(newPin);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { newPin });

                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem owner))
                    {
                        AddPinElement(owner, new List<DataItem> { newPin });
                    }
                }
            }
        }

        /// <summary>
        /// 通过多行数据，获取数据列表
        /// </summary>
        /// <param name="value"></param>
        protected List<DataItem> GetDatasByMultiline(string value)
        {
            // Null or empty input gives an empty list. Unresolved ids are dropped, and the
            // remaining items keep their order.
            List<DataItem> datas = new List<DataItem>();

            var ids = value?.ToListBySplit(";");

            if (ids != null && ids.Length > 0)
            {
                foreach (var id in ids)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem dataItem))
                    {
                        datas.Add(dataItem);
                    }
                }
            }

            return datas;
        }

        /// <summary>
        /// 设置标记值
        /// </summary>
        /// <param name="dataItem"></param>
        protected void SetTagsValue(DataItem dataItem)
        {
            // Tag text is shown only for stereotyped items whose first customization target
            // resolves to a schema.
            if (!CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out CustomizationItem customizationItem))
            {
                return;
            }

            if (!SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, customizationItem.CustomizationTarget[0],
                out SchemaDataItem schemaDataItem))
            {
                return;
            }

            // Accepted mark ids are the target schema's name and "UAFElement". Only properties in
            // the Add state that carry one of these marks are shown.
            List<string> markIds = new List<string> { schemaDataItem.Name, "UAFElement" };

            List<DataProperty> dataPropertys = new List<DataProperty>();

            foreach (var item in dataItem.DataProperties.FindAll(o => o.State == DataPropertyState.Add))
            {
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item.SchemaId, out SchemaPropertyItem schemaPropertyItem) && markIds.Contains(schemaPropertyItem.MarkId))
                {
                    dataPropertys.Add(item);
                }
            }

            // If no property qualifies, the method returns without redrawing, so any tag text
            // already drawn is kept.
            if (dataPropertys.Count == 0)
            {
                return;
            }

            string strMarkValue = string.Empty;

            const string strNewLine = ",\r\n";

            foreach (var item in dataPropertys)
            {
                string strDataValue = string.Empty;
                SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item.SchemaId, out SchemaPropertyItem schemaPropertyItem1);

                // A GUID list is shown as captions of custom diagram types or names of items, each
                // followed by '、'. Ids that resolve to neither are left out.
                if (item.Value.IsGuids(out List<string> ids))
                {
                    foreach (var id in ids)
                    {
                        if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, id, out MetaDiagram metaDiagram))
                        {
                            strDataValue += $"{metaDiagram.Caption}、";
                        }
                        else if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem data))
                        {
                            strDataValue += $"{((DataProperty)data).Value}、";
                        }
                    }

                }
                else
                {
                    strDataValue = item.Value;

                    // Empty plain values are skipped. A GUID list whose ids all fail still
                    // produces a "name=" entry.
                    if (string.IsNullOrEmpty(strDataValue))
                    {
                        continue;
                    }
                }

                var propertyName = schemaPropertyItem1?.NameAs;

                // The Chinese display name (NameAs) is used only when stereotypes are set to show
                // Chinese; otherwise the schema name is used.
                if (!LocalConfiger.Instance().IsStereotypeChinese)
                {
                    propertyName = schemaPropertyItem1?.Name;
                }

                strMarkValue += $"{propertyName}={strDataValue.TrimEnd('、')}{strNewLine}";
            }

            if (strMarkValue.Length > 0)
            {
                // Each entry ends in ",\r\n", so the last three characters are cut before the
                // braces are added. Example: entries a=1 and b=x give "{a=1,\r\nb=x}". If every
                // entry was skipped, empty text is sent, which clears the tag.
                strMarkValue = $"{{{strMarkValue[..^3]}}}";
            }

            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.TagContent, MapRefreshSecondType.None,
                    new PropertyItem(string.Empty, string.Empty, strMarkValue));
        }

        /// <summary>
        /// 根据活动条的行为设置对应绑定绑定图的活动超链接
        /// </summary>
        /// <param name="dataItem">活动图,交互图等元素</param>
        /// <param name="newValue">活动条的行为</param>
        /// <param name="oldValue">活动条的原始行为</param>
        protected void SetActiveHyperlinkByBehavior(DataItem dataItem, string newValue, string oldValue)
        {
            DataItem currentBehaviorData = null;

            // The candidate link is the first child of the new behavior whose schema is a custom
            // diagram type. If the behavior has none, the candidate is null.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, newValue, out List<DataItem> dataItems))
            {
                foreach (var item in dataItems)
                {
                    if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, ((DataProperty)item).SchemaId, out MetaDiagram _))
                    {
                        currentBehaviorData = item;
                        break;
                    }
                }
            }

            bool bDiagram = false;
            string activeHyperlink = string.Empty;
            // An existing hyperlink that resolves to an item counts as set. Its target is the
            // item's "value" property when present, otherwise the item's id.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "Active Hyperlink", out DataProperty dataProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem tempData))
                {
                    bDiagram = true;

                    if (ExtendMethodService.TryGetDataProperty(tempData, "value", out DataProperty valueProperty))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)tempData).SchemaId, "ElementTaggedValue".ToSchemaId()))
                        {
                            activeHyperlink = valueProperty.Value;
                        }
                        else
                        {
                            activeHyperlink = valueProperty.Value;
                        }
                    }
                    else
                    {
                        activeHyperlink = ((DataProperty)tempData).Id;
                    }
                }
            }

            // A link pointing to one of the old behavior's diagrams is treated as automatic and
            // gets replaced. A link to anything else stays as it is.
            if (!string.IsNullOrEmpty(activeHyperlink) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, oldValue, out List<DataItem> childs))
            {
                foreach (var item in childs)
                {
                    if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, ((DataProperty)item).SchemaId, out MetaDiagram _) && ((DataProperty)item).Id == activeHyperlink)
                    {
                        bDiagram = false;

                        break;
                    }
                }
            }

            // The link is replaced when it is unset, unresolved or automatic. It points to the new
            // behavior's diagram with its image when there is one; otherwise it is cleared and the
            // activity bar redrawn.
            if (!bDiagram)
            {
                if (currentBehaviorData != null)
                {
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "Active Hyperlink", ((DataProperty)currentBehaviorData).Id);

                    HyperlinkService.SetHyperlinkImage(currentBehaviorData, dataItem);

                    return;
                }
                else
                {
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "Active Hyperlink", string.Empty);

                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.ActivityBar, MapRefreshSecondType.None,
                     new PropertyItem(string.Empty, string.Empty, string.Empty));
                }
            }
        }

        /// <summary>
        /// 消息类型更改处理
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="messageSort"></param>
        /// <param name="oldMessageSort"></param>
        /// <returns></returns>
        protected void MessageChange(DataItem dataItem, string messageSort, string oldMessageSort)
        {
            // Used only in warning texts. Example: "createMessage" becomes "create" and
            // "deleteMessage" becomes "delete".
            string strMessageSort = messageSort.Replace("Message", string.Empty);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "messageKind", out DataProperty property))
            {
                // A lost message refuses any change of sort, and a found message refuses only a
                // change to delete. Every refusal shows a warning, restores the old sort and
                // returns before any data changes.
                if (property.Value == "lost")
                {
                    string strLostMsg = $"丢失消息不允许转换！";
                    MessageTips(dataItem, strLostMsg, oldMessageSort);
                    return;
                }
                else if (property.Value == "found" && messageSort == "deleteMessage")
                {
                    string strFoundMsg = $"对于发现消息，不允许将消息排序更改为《{strMessageSort}》。";
                    MessageTips(dataItem, strFoundMsg, oldMessageSort);

                    return;
                }
            }

            // 判断是否可以转换
            if (oldMessageSort == "reply")
            {
                ILine line = null;
                if (ExtendMethodService.TryGetMainElementItems(dataItem, out ElementItem[] elements))
                {
                    var e = ExtendMethodService.Transform(elements[0]);
                    if (e is not null)
                    {
                        line = e as ILine;
                    }

                    if (line != null)
                    {
                        IElement sourceElem = line.GetSourceElement();
                        IElement targetElem = line.GetTargetElement();

                        string strReplyMsg = string.Empty;

                        if (targetElem.ID == "Canvas")
                        {
                            strReplyMsg = $"不允许将消息排序更改为《{strMessageSort}》！";
                        }
                        else if (ExtendMethodService.TryGetDataItem(sourceElem, out DataItem sourceData))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(sourceData.SchemaId, "CombinedFragment".ToSchemaId()) ||
                                CustomizationExtend.IsGeneralizationFrom(sourceData.SchemaId, "InteractionUse".ToSchemaId()))
                            {
                                strReplyMsg = $"不允许将消息排序更改为《{strMessageSort}》！";
                            }
                        }

                        if (!string.IsNullOrEmpty(strReplyMsg))
                        {
                            MessageTips(dataItem, strReplyMsg, oldMessageSort);
                            return;
                        }
                    }
                }
            }

            ILine outLine = null;
            // The remaining drawing checks run only for create, delete and reply. Other sorts go
            // straight to the data and redraw steps.
            if (messageSort == "createMessage" || messageSort == "deleteMessage" || messageSort == "reply")
            {
                if (ExtendMethodService.TryGetMainElementItems(dataItem, out ElementItem[] elements))
                {
                    var e = ExtendMethodService.Transform(elements[0]);
                    if (e is not null)
                    {
                        outLine = e as ILine;
                    }

                    if (outLine != null)
                    {
                        // 如果
                        // 【1】连线的结束处连接的是一个嵌套活动条
                        // 【2】则不允许将消息排序更改为......。
                        var activation = outLine.End.AttachElem as global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation;
                        if (activation is not null)
                        {
                            if (activation.IsNested)
                            {
                                string strNestMsg =
                                    $"对于作为嵌套活动条的传入消息的消，不允许将消息排序更改为《{strMessageSort}》。";
                                MessageTips(dataItem, strNestMsg, oldMessageSort);
                                return;
                            }
                        }

                        // 特殊消息类型消息转换要求
                        // 传入消息的“create”消息排序必须是生命线（甚至是激活条）必须接收的第一个消息。
                        if (messageSort == "createMessage")
                        {
                            var cre = outLine as global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message;

                            if (cre is not null)
                            {
                                var target = outLine.GetTargetElement();
                                if (target is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline lifeline)
                                {
                                    if (lifeline.ExistsCreateMessage)
                                    {
                                        string strCreateMsg = $"《create》只能是生命线的第一个传入消息!";
                                        MessageTips(dataItem, strCreateMsg, oldMessageSort);

                                        return;
                                    }
                                }
                                else if (target is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation act)
                                {
                                    if (act.Lifeline.ExistsCreateMessage)
                                    {
                                        string strCreateMsg = $"《create》只能是生命线的第一个传入消息!";
                                        MessageTips(dataItem, strCreateMsg, oldMessageSort);

                                        return;
                                    }
                                }

                                // 传入消息的“create”消息排序必须是生命线（甚至是激活条）必须接收的第一个消息。
                                if (!global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.MessageExtensions.IsUppermostMessageOnTargetLifeline(cre))
                                {
                                    string strCreateMsg = $"《create》只能是生命线的第一个传入消息!";
                                    MessageTips(dataItem, strCreateMsg, oldMessageSort);
                                    return;
                                }
                            }
                        }

                        // 生命线上没有两个“delete”消息排序的消息。
                        if (messageSort == "deleteMessage")
                        {
                            // 消息发送到生命线上，思否已有delete消息？
                            var target = outLine.GetTargetElement();
                            if (target is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline lifeline)
                            {
                                if (lifeline.ExistsDeleteMessage)
                                {
                                    string strDeleteMsg = $"生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, strDeleteMsg, oldMessageSort);
                                    return;
                                }
                            }
                            else if (target is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation act)
                            {
                                if (act.Lifeline.ExistsDeleteMessage)
                                {
                                    string strDeleteMsg = $"生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, strDeleteMsg, oldMessageSort);
                                    return;
                                }
                            }
                        }

                        // 如果
                        // 【1】此消息是一个自身消息
                        // 【2】并且消息排序是“create”或“delete”
                        // 则不允许将消息排序更改为......
                        if (outLine.Start.AttachElem == outLine.End.AttachElem)
                        {
                            if (messageSort == "createMessage" || messageSort == "deleteMessage")
                            {
                                string strCreateMsg = $"不允许有《{strMessageSort}》动作的递归消息！";

                                MessageTips(dataItem, strCreateMsg, oldMessageSort);
                                return;
                            }
                        }

                        // 如果
                        // 【1】此消息是一个拐线
                        // 【2】消息排序是“delete”
                        // 则不允许将消息排序更改为《delete》
                        if (outLine is global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline.MessageToSelf)
                        {
                            if (messageSort == "deleteMessage")
                            {
                                string strCreateMsg = $"不允许有《{strMessageSort}》动作的递归消息！";

                                MessageTips(dataItem, strCreateMsg, oldMessageSort);
                                return;
                            }
                        }

                        // 回复消息
                        if (messageSort == "reply")
                        {
                            IElement sourceElem = outLine.GetSourceElement();
                            IElement targetElem = outLine.GetTargetElement();

                            string strReplyMsg = string.Empty;

                            if (sourceElem.ID == "Canvas")
                            {
                                strReplyMsg = $"不允许将消息排序更改为《reply》！";
                            }
                            else if (ExtendMethodService.TryGetDataItem(targetElem, out DataItem targetData))
                            {
                                if (CustomizationExtend.IsGeneralizationFrom(targetData.SchemaId, "CombinedFragment".ToSchemaId()) ||
                                    CustomizationExtend.IsGeneralizationFrom(targetData.SchemaId, "InteractionUse".ToSchemaId()))
                                {
                                    strReplyMsg = $"不允许将消息排序更改为《{strMessageSort}》！";
                                }
                            }

                            if (!string.IsNullOrEmpty(strReplyMsg))
                            {
                                MessageTips(dataItem, strReplyMsg, oldMessageSort);
                                return;
                            }
                        }
                    }
                }
            }

            //新的删除消息
            if (messageSort == "deleteMessage")
            {
                //删除原始MessageOccurrenceSpecification
                if (ExtendMethodService.TryGetDataProperty(dataItem, "receiveEvent", out DataProperty receiveEvent) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, receiveEvent.Value, out DataItem receiveEventData))
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEventData, TreeOperate.Delete);
                }

                //创建新的DestructionOccurrenceSpecification
                DataItem occurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.DestructionOccurrenceSpecification.ToSchemaId()).
                    CreateNew(((DataProperty)dataItem).Id, string.Empty, LogicalMark.None);

                ExtendMethodService.TrySetDataPropertyValue(dataItem, "receiveEvent", ((DataProperty)occurrenceSpecification).Id);
            }

            //删除新的DestructionOccurrenceSpecification
            if (oldMessageSort == "deleteMessage")
            {
                // Leaving delete reverses the swap, but only when the current receiving event
                // really is a destruction specification.
                if (ExtendMethodService.TryGetDataProperty(dataItem, "receiveEvent", out DataProperty receiveEvent) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, receiveEvent.Value, out DataItem receiveEventData))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)receiveEventData).SchemaId, MetaClassConst.DestructionOccurrenceSpecification.ToSchemaId()))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEventData, TreeOperate.Delete);

                        //创建原始MessageOccurrenceSpecification
                        DataItem occurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.MessageOccurrenceSpecification.ToSchemaId()).
                        CreateNew(((DataProperty)dataItem).Id, string.Empty, LogicalMark.None);

                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "receiveEvent", ((DataProperty)occurrenceSpecification).Id);
                    }
                }
            }

            // The message is redrawn as the new kind, using that kind's refresh type and template
            // id, and its tree label is updated.
            GetMessageInfo(messageSort, out MapRefreshFirstType type, out string typeId);

            var propertyItem = new PropertyItem(((DataProperty)dataItem).Id, OperType.New)
            {
                TypeID = typeId
            };

            ExtendMethodService.RefreshMapElement(dataItem, type, MapRefreshSecondType.None, propertyItem);

            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
        }

        /// <summary>
        /// 获取消息类型信息
        /// </summary>
        /// <param name="messageSort"></param>
        /// <param name="type"></param>
        /// <param name="typeId"></param>
        private void GetMessageInfo(string messageSort, out MapRefreshFirstType type, out string typeId)
        {
            // asynchCall and asynchSignal share one template id but use different refresh types.
            // Any unrecognized sort falls back to the synchCall pair.
            switch (messageSort)
            {
                case "synchCall":
                    type = MapRefreshFirstType.SynchCallMessage;
                    typeId = "10608";
                    break;

                case "asynchCall":
                    type = MapRefreshFirstType.AsynchCallMessage;
                    typeId = "10609";
                    break;

                case "asynchSignal":
                    type = MapRefreshFirstType.AsynchSignalMessage;
                    typeId = "10609";
                    break;

                case "createMessage":
                    type = MapRefreshFirstType.CreateMessage;
                    typeId = "10611";
                    break;

                case "deleteMessage":
                    type = MapRefreshFirstType.DeleteMessage;
                    typeId = "10612";
                    break;

                case "reply":
                    type = MapRefreshFirstType.ReplyMessage;
                    typeId = "10610";
                    break;

                default:
                    type = MapRefreshFirstType.SynchCallMessage;
                    typeId = "10608";
                    break;
            }
        }

        /// <summary>
        /// Shows a warning, then restores the old messageSort value.
        /// </summary>
        private void MessageTips(DataItem dataItem, string messageInfo, string oldMessageSort)
        {
            // The warning is queued on the UI thread and not awaited, so the restore below runs
            // without waiting for the user.
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                await SysMessageBox.Show(messageInfo, "提示", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning, null);
            });

            // 刷新属性值为原值
            if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, dataItem, "messageSort",
                out DataProperty messageSort))
            {
                // The old sort is written back by schema property id. Only that one property row
                // is then repainted.
                ExtendMethodService.TrySetDataPropertyValueBy(dataItem, messageSort.SchemaId, oldMessageSort);

                // 只刷新对应属性行即可
                GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(messageSort.SchemaId, dataItem);
            }
        }

        /// <summary>
        /// 获得指定类型的数据源根据数据项和类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="dataSourceType"></param>
        /// <returns></returns>
        public List<DataItem> FindRelationBySource(DataItem dataItem, string dataSourceType, bool isSpecial = false)
        {
            // Items whose source is this item are kept when their schema generalizes
            // dataSourceType, with isSpecial passed through. The result is empty when there are
            // none.
            List<DataItem> messageOwners = new List<DataItem>();

            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> dataItemsBySource))
            {
                foreach (var item in dataItemsBySource)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)item).SchemaId, dataSourceType, isSpecial, false))
                    {
                        messageOwners.Add(item);
                    }
                }
            }

            return messageOwners;
        }

        /// <summary>
        /// 获得指定类型的数据源根据数据项和类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="dataSourceType"></param>
        /// <returns></returns>
        public List<DataItem> FindRelationByTarget(DataItem dataItem, string dataSourceType, bool isSpecial = false)
        {
            // Items whose target is this item are kept when their schema generalizes
            // dataSourceType. The result is empty when there are none.
            List<DataItem> messageOwners = new List<DataItem>();

            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> dataItemsByTarget))
            {
                foreach (var item in dataItemsByTarget)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)item).SchemaId, dataSourceType, false, false))
                    {
                        messageOwners.Add(item);
                    }
                }
            }

            return messageOwners;
        }

        /// <summary>
        /// 刷新端口方向
        /// </summary>
        /// <param name="port"></param>
        public void RefreshPortDirection(DataItem port)
        {
            //先全部清空
            ExtendMethodService.RefreshMapElement(port, MapRefreshFirstType.PortsInterface, MapRefreshSecondType.None,
              new PropertyItem(string.Empty, string.Empty, "0"));


            //数据层刷新
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
            {
                // An explicit direction property wins. A direction property that is present but
                // empty leaves the port cleared, and the type is not consulted.
                var directProperty = propertyAccess.GetDataPropertyBy(port, "direction");
                if (directProperty != null)
                {
                    if (!string.IsNullOrEmpty(directProperty.Value))
                    {
                        string direction = directProperty.Value;

                        // 是否共轭端口
                        if (ExtendMethodService.TryGetDataProperty(port, "isConjugated", out DataProperty  conjugated) && bool.TryParse(conjugated.Value, out bool conj) && conj)
                        {
                            // A conjugated port swaps in and out, while inout and other values
                            // stay the same. Example: "in" with isConjugated "True" draws 2.
                            // bool.TryParse accepts either letter case.
                            if (direction == "in")
                            {
                                direction = "out";
                            }
                            else if (direction == "out")
                            {
                                direction = "in";
                            }
                        }

                        // 刷新图元
                        ExtendMethodService.RefreshMapElement(port, MapRefreshFirstType.PortsInterface, MapRefreshSecondType.None,
                             new PropertyItem(string.Empty, string.Empty, ConvertToByDirection(direction).ToString()));
                    }
                }
                else
                {
                    // Without a direction property, the direction is taken from the port's type,
                    // but only if that type is Block-derived.
                    if (ExtendMethodService.TryGetDataProperty(port, "type", out DataProperty propertyType) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyType.Value, out DataItem block)
                        && CustomizationExtend.IsGeneralizationFrom(((DataProperty)block).SchemaId, "Block".ToSchemaId()))
                    {
                        string newDirection = propertyAccess.GetPortDirectionByType(((DataProperty)block).Id);

                        string tempDirection = newDirection;
                        // 是否共轭端口
                        if (ExtendMethodService.TryGetDataProperty(port, "isConjugated", out DataProperty conjugated)
                            && bool.TryParse(conjugated.Value, out bool conj) && conj)
                        {
                            if (newDirection == "in")
                            {
                                tempDirection = "out";
                            }
                            else if (newDirection == "out")
                            {
                                tempDirection = "in";
                            }
                        }

                        // An empty derived direction sends nothing further, so the port stays at
                        // the cleared value.
                        if (!string.IsNullOrEmpty(tempDirection))
                        {
                            ExtendMethodService.RefreshMapElement(port, MapRefreshFirstType.PortsInterface, MapRefreshSecondType.None,
                                new PropertyItem(string.Empty, string.Empty, ConvertToByDirection(tempDirection).ToString()));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 增加引脚图元
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="children"></param>
        public void AddPinElement(DataItem dataItem, List<DataItem> children)
        {
            if (children != null && children.Count > 0)
            {
                List<PropertyItem> propertyItems = new List<PropertyItem>();

                // Each pin becomes one drawing entry. Its template id comes from the cached schema
                // mapping, or else from the symbol style of the stereotype's first target.
                foreach (var item in children)
                {
                    string typeId = string.Empty;
                    string keyValue = string.Empty;
                    // Only stereotyped pins get a template id. Pins without a customization get
                    // none and are skipped below.
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, ((DataProperty)item).SchemaId, out CustomizationItem custom))
                    {
                        if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(((DataProperty)item).SchemaId, out string value))
                        {
                            typeId = value;
                        }
                        else
                        {
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, ((DataProperty)item).SchemaId, out CustomizationItem custmmm))
                            {
                                var symbol = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == custmmm.CustomizationTarget[0]);
                                if (symbol != null)
                                {
                                    typeId = symbol.MapTemplate.MapType;
                                }
                            }
                        }
                    }

                    // The key marks the pin's side: "2" for OutputPin-derived pins and "1" for all
                    // others.
                    if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)item).SchemaId, MetaClassConst.OutputPin.ToSchemaId()))
                    {
                        keyValue = "2";
                    }
                    else
                    {
                        keyValue = "1";
                    }

                    if (!string.IsNullOrEmpty(typeId))
                    {
                        propertyItems.Add(new PropertyItem(((DataProperty)item).Id, keyValue, string.Empty, ((DataProperty)item).Value) { TypeID = typeId });
                    }
                }

                // A single redraw is sent for all qualifying pins. It may carry an empty array
                // when none qualify.
                ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.PinAndAction, MapRefreshSecondType.None, propertyItems.ToArray());
            }
        }

        #region 扩展方法的简写（ExtendMethodService 的扩展方法经 using static 不能以简单名调用）
        protected static void RefreshMapElement(DataItem dataItem, MapRefreshFirstType firstType, MapRefreshSecondType secondType, params PropertyItem[] propertyItems) => ExtendMethodService.RefreshMapElement(dataItem, firstType, secondType, propertyItems);
        protected static void RefreshCaptionOfMapElement(DataItem dataItem) => ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
        protected static bool TryGetDataProperty(DataItem dataItem, string proNameAs, out DataProperty dataProperty) => ExtendMethodService.TryGetDataProperty(dataItem, proNameAs, out dataProperty);
        protected static bool TrySetDataPropertyValue(DataItem dataItem, string proName, string value) => ExtendMethodService.TrySetDataPropertyValue(dataItem, proName, value);
        protected static bool TrySetDataPropertyValueBy(DataItem dataItem, string schemaPropertyId, string value) => ExtendMethodService.TrySetDataPropertyValueBy(dataItem, schemaPropertyId, value);
        protected static string GetTextOfTaggedValue(DataProperty dataProperty) => ExtendMethodService.GetTextOfTaggedValue(dataProperty);
        protected static void ShowConstraint(DataItem dataItem, DataItem constraintTarget) => ExtendMethodService.ShowConstraint(dataItem, constraintTarget);
        protected static void RefreshConstraint(DataItem dataItem, OperType operType, string exceptId = "") => ExtendMethodService.RefreshConstraint(dataItem, operType, exceptId);
        #endregion

        /// <summary>
        /// 活动分区的 represents 改变：图上分区的标题随之刷新
        /// </summary>
        protected void RepresentsOfActivityPartitionByPropertyChanged(DataItem dataItem, string newValue, string oldValue)
        {
            // Redraws only when the value actually changed and the item is
            // ActivityPartition-derived.
            if (newValue != oldValue && dataItem.SchemaId.IsGeneralizationFrom(MetaClassConst.ActivityPartition.ToSchemaId()))
            {
                RefreshCaptionOfMapElement(dataItem);
            }
        }
    }
}
