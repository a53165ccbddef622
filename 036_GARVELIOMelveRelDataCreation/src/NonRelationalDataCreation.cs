/*
 * Creates non-relational model items in the current project, such as diagram elements and their
 * pins, and keeps the product tree and diagram maps in step. Each public creation entry point
 * builds an instance for the concrete class's SchemaId through CurrentWork, names it, fills
 * default properties, and stores it with AddNewData. All of them except the XMI path also add a
 * tree node. Toolbar creation can also run a JSON cascade rule that creates a linked item and may
 * add pins to call actions of that item's owner. Pin creation turns the parameters of a behavior,
 * operation or signal into InputPin or OutputPin items under an action, links each one to its
 * source by an "equalRef" relation, and draws them through AddPin.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using Avalonia.Threading;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// SchemaId, GetIncrementName, FillDefaultPropertyBy and AddNewData are used here without being
    /// declared, so they come from the DataCreation base. Each subclass decides which schema its
    /// creation methods build.
    /// </summary>
    public abstract class NonRelationalDataCreation : DataCreation, INonRelationalDataCreation
    {
        /// <summary>
        /// The open project's data, read from SingleApp each time.
        /// </summary>
        protected ICurrentService CurrentWork => SingleApp.Instance().CurrentWork;

        /// <summary>
        /// Builds an instance of SchemaId under ownerId, names it, fills defaults, stores it, then
        /// shows it in the product tree. The logicType argument is not read in this body.
        /// </summary>
        public virtual DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Independent)
        {
            var ownerItem = CurrentWork.CreateInstance(SchemaId, ownerId);
            // The requested name goes through GetIncrementName, so the stored Value may differ
            // from the name passed in.
            ownerItem.Value = GetIncrementName(ownerItem, name);
           
            FillDefaultPropertyBy(ownerItem);
            AddNewData(ownerItem, ownerId);
            // The tree node is added only after AddNewData, so the tree only shows an item that
            // has already been stored.
            ProductTreeServiceProxyer.Instance().AddTreeNode(ownerItem, TreeOperate.AddNew);
            return ownerItem;
        }

        /// <summary>
        /// xmi模型数据创建
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public virtual DataItem CreateXmiNew(string ownerId, string dataId = "", string name = "")
        {
            // Passing dataId lets the caller give the new instance a chosen id rather than a
            // generated one.
            var ownerItem = CurrentWork.CreateInstance(SchemaId, ownerId, dataId);

            // The name is stored exactly as given, with no increment step, so an empty name stays
            // empty.
            ownerItem.Value = name;
           

            FillDefaultPropertyBy(ownerItem);
            AddNewData(ownerItem, ownerId);
            // No tree node is added on this path, unlike CreateNew and CreateNewByToolbutton.
            return ownerItem;
        }

        /// <summary>
        /// Same flow as CreateNew, but it also attaches extra stereotypes, fills defaults from the
        /// toolbar button, and runs the button's cascade rule if it has one.
        /// </summary>
        public virtual DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            var ownerItem = CurrentWork.CreateInstance(SchemaId, ownerId);
            ownerItem.Value = GetIncrementName(ownerItem);
            // Stereotypes are attached only when at least one extra string is passed; a null or
            // empty array skips the call.
            if (additionalSters != null && additionalSters.Length > 0)
            {
                CurrentWork.TryAttachExtraStereotypes(ownerItem, additionalSters);
            }
            // The toolbar button is handed to the fill step so its settings can shape the
            // defaults.
            FillDefaultPropertyBy(ownerItem, toolBarButton);
            AddNewData(ownerItem, ownerId);
            // The cascade runs after AddNewData, so the rule can mount under this item's Id and
            // write properties onto a stored item. The cascaded item's tree node is therefore
            // added before this item's own node.
            if (!string.IsNullOrEmpty(toolBarButton.CascadeCreateRule))
            {
                ExecuteCascadeCreate(toolBarButton.CascadeCreateRule, ownerItem);
            }
            ProductTreeServiceProxyer.Instance().AddTreeNode(ownerItem, TreeOperate.AddNew);
            return ownerItem;
        }

        /// <summary>
        /// An empty hook for subclasses to extend after toolbar creation; nothing in this class
        /// calls it.
        /// </summary>
        public virtual void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {

        }

        /// <summary>
        /// An empty hook for subclasses to extend after general creation; nothing in this class
        /// calls it.
        /// </summary>
        public virtual void SpecialProcessingAfterGeneralCreation(DataItem data)
        {

        }

        /// <summary>
        /// Turns the pin items in children into PropertyItems and asks the map to refresh the
        /// connectors of dataItem's aggregation element with them. If children is null or empty,
        /// nothing happens.
        /// </summary>
        protected void AddPin(DataItem dataItem, List<DataItem> children)
        {
            if (children != null && children.Count > 0)
            {
                List<PropertyItem> pins = new List<PropertyItem>();
                foreach (var item in children)
                {
                    string mapType = string.Empty;
                    string pinType = string.Empty;
                    // The map type is looked up only for children whose schema has a customization
                    // item; any other child keeps an empty mapType and is skipped below.
                    if (CurrentWork.TryGetCustomizationItem(item.SchemaId, out CustomizationItem id))
                    {
                        //找到映射类型
                        if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(item.SchemaId, out string mapType1))
                        {
                            mapType = mapType1;
                        }
                        else
                        {
                            if (CurrentWork.TryGetCustomizationItem(item.SchemaId, out var custom))
                            {
                                // The fallback uses the first CustomizationTarget of the
                                // customization as a SymbolStylesItem id and takes that style's
                                // map template type.
                                SymbolStylesItem symbolStylesItem = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == custom.CustomizationTarget[0]);
                                if (symbolStylesItem != null)
                                {
                                    mapType = symbolStylesItem.MapTemplate.MapType;
                                }
                            }
                        }
                    }

                    // Pins derived from OutputPin are marked "2"; every other pin, including
                    // InputPin, is marked "1".
                    if (CustomizationExtend.IsGeneralizationFrom(item.SchemaId, CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.rosetta), false, false))
                    {
                        pinType = "2";
                    }
                    else
                    {
                        pinType = "1";
                    }

                    //添加管脚
                    if (!string.IsNullOrEmpty(mapType))
                    {
                        pins.Add(new PropertyItem(item.Id, pinType, "", item.Value) { TypeID = mapType });
                    }
                }

                // This runs whenever children was non-empty, even when no pin got a map type, and
                // then passes an empty array.
                ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.RefreshAggregationElementConnectors, MapRefreshSecondType.NONE, pins.ToArray());
            }
        }

        /// <summary>
        ///  更新行为端点相关图元效果：（创建行为端点或者修改行为端点引用的行为后触发）
        ///  1.为行为端点的行为自动生成管脚
        /// 2.修改行为端点的显示效果
        /// </summary>
        /// <param name="action">行为端点的实例</param>
        protected void UpdateActionByChangeProperty(DataItem action, string propertyId, LogicalMark logicType = LogicalMark.Independent)
        {
            // Rebuilds an action's pins from the parameters of the element it references
            // (propertyId), refreshes a CallOperationAction's caption, and renames the action's
            // tree node. If the item access service is unavailable, the whole update is skipped.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                var parameterSchemaId = CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.rosetta);
                // Signals carry their data as Property children instead of Parameter children, so
                // the child schema switches for SendSignalAction.
                if (CustomizationExtend.IsGeneralizationFrom(action.SchemaId, CustomizationExtend.ToSchemaId("SendSignalAction", SchemaOrigin.rosetta), false, false))
                {
                    parameterSchemaId = CustomizationExtend.ToSchemaId("Property", SchemaOrigin.rosetta);
                }
                // Children of propertyId are collected by general schema, so subtypes of Parameter
                // or Property count as well.
                var parameters = access.GetChildDataItemsByGeneralSchemaId(propertyId, parameterSchemaId, false, false);
                // The pins are created under action; they are drawn on the map only when logicType
                // is NonRelation.
                ConvertToPinsBy(parameters, action, logicType);

                if (CustomizationExtend.IsGeneralizationFrom(action.SchemaId, CustomizationExtend.ToSchemaId("CallOperationAction", SchemaOrigin.rosetta), false, false))
                {
                    // The action shows the caption of the operation it calls, so its map element's
                    // visual and stored properties are refreshed with that caption.
                    if (CurrentWork.TryGetDataItem(propertyId, out var operation_role))
                    {
                        // The refresh is queued on the UI thread without being awaited, so it may
                        // run after the tree-node rename below.
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            ExtendMethodService.RefreshMapElement(action, MapRefreshFirstType.RefreshVisual | MapRefreshFirstType.RefreshDBProperyOfElement, MapRefreshSecondType.NONE, new PropertyItem("", "", ExtendMethodService.GetCaptionOfMapElement(operation_role), OperType.NONE));
                        });
                    }
                }

                //自动更新管脚后，更新树节点的文案
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { action });
            }
        }

        /// <summary>
        /// 执行级联创建
        /// </summary>
        /// <param name="rule">级联规则，json格式</param>
        /// <param name="data">当前创建的实例</param>
        private void ExecuteCascadeCreate(string rule, DataItem data)
        {
            // Parses the cascade rule, creates one item of the rule's schema at the chosen mount
            // level, copies mapped properties onto data, and adds pins when the new item is a
            // Parameter.
            try
            {
                CascadeCreateRule createRule = JsonConvert.DeserializeObject<CascadeCreateRule>(rule);
                // Nothing is created if the JSON parses to null or no customization matches
                // CascadeSchemaId.
                if (createRule != null && CurrentWork.TryGetCustomizationItemBy(createRule.CascadeSchemaId, out var cascadeCustom))
                {
                    // MountLevel 0 mounts under the grandparent, 2 under data itself, and any
                    // other value under data's owner. For example, if data is owned by A and A by
                    // B, level 0 gives B, level 2 gives data.Id, and level 1 gives A. If A cannot
                    // be found, level 0 falls back to A's id.
                    string mountId = data.OwnerId;
                    if (createRule.MountLevel == 0)
                    {
                        //挂载状态--保存实例挂载祖父级节点
                        if (CurrentWork.TryGetDataItem(data.OwnerId, out var parentItem))
                            mountId = parentItem.OwnerId;
                    }
                    else if (createRule.MountLevel == 2)
                    {
                        mountId = data.Id;
                    }

                    //级联创建
                    var cascadeItem = CurrentWork.CreateInstance(cascadeCustom.Id, mountId);
                    // The cascaded item goes through the same name, fill, store and tree steps as
                    // the item that triggered it.
                    if (cascadeItem != null)
                    {
                        cascadeItem.Value = GetIncrementName(cascadeItem);

                        FillDefaultPropertyBy(cascadeItem);

                        AddNewData(cascadeItem, mountId);

                        ProductTreeServiceProxyer.Instance().AddTreeNode(cascadeItem, TreeOperate.AddNew);
                        // Each mapping writes a property onto the triggering item, not the
                        // cascaded one. For example, {"ref": ""} sets data's "ref" to
                        // cascadeItem.Id, while {"ref": "x"} sets it to "x".
                        if (createRule.MappingProperties != null)
                        {
                            foreach (var mapping in createRule.MappingProperties)
                            {
                                CurrentWork.TrySetDataProperty(data, mapping.Key, string.IsNullOrEmpty(mapping.Value) ? cascadeItem.Id : mapping.Value);
                            }
                        }

                        //自动在父级图元上自动生成管脚
                        if (CustomizationExtend.IsGeneralizationFrom(cascadeItem.SchemaId, CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.rosetta), false, false))
                        {
                            // Pins are made for the call actions of the Parameter's owner, which
                            // is the item at mountId.
                            if (CurrentWork.TryGetDataItem(cascadeItem.OwnerId, out var parentItem))
                            {
                                CreatePin(cascadeItem, parentItem);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, whether in JSON parsing or in creation, is logged here and not
                // rethrown, so the toolbar creation goes on to add its tree node.
                Log.Error("级联创建规则解析异常", ex);
            }
        }

        /// <summary>
        /// Creates pins under ownerItem for each parameter according to its direction and links
        /// each pin back to its parameter. Pins are drawn on the map only for
        /// LogicalMark.NonRelation.
        /// </summary>
        private void ConvertToPinsBy(List<DataItem> paramters, DataItem ownerItem, LogicalMark type)
        {
            if (paramters == null || paramters.Count == 0)
            {
                return;
            }

            // All pins are owned by ownerItem, the action, while the relations live in each
            // parameter's package.
            string businessItemId = ownerItem.Id;

            List<DataItem> dataItems = new List<DataItem>();
            foreach (var parameter in paramters)
            {
                // A parameter with no "direction" property counts as "in", and one with no "type"
                // gets an empty type.
                var direction = "in";
                var dataType = string.Empty;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propertyAccess))
                {
                    var data_Property = propertyAccess.GetDataPropertyBy(parameter, "direction");
                    if (data_Property != null)
                    {
                        direction = data_Property.Value;
                    }

                    var data_Type = propertyAccess.GetDataPropertyBy(parameter, "type");
                    if (data_Type != null)
                    {
                        dataType = data_Type.Value;
                    }
                }
                // A parameter whose owner has no package owner is skipped, because its relations
                // would have nowhere to be stored.
                if (CurrentWork.TryGetPackageOwner(parameter.OwnerId, out var packageOwner))
                {
                    if (direction == "inout")
                    {
                        // The pin is made through the creator registered for the InputPin schema,
                        // so that creator's own CreateNew logic applies. Its incremented name is
                        // then replaced by the parameter's name.
                        var inParameter = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.rosetta)).CreateNew(businessItemId, "", type);
                        if (inParameter != null)
                        {
                            inParameter.Value = parameter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(inParameter, "type", dataType);
                            // The tree node is updated because Value changed after CreateNew had
                            // already added the node.
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(inParameter);
                            DataRelation equalRefRelationship = new DataRelation()
                            {
                                SourceId = parameter.Id,
                                TargetId = inParameter.Id,
                                RelationType = "equalRef",
                            };
                            // The relation runs from the parameter to the pin, so an "inout"
                            // parameter ends up with two relations and two pins.
                            CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                            dataItems.Add(inParameter);
                        }
                        var outParameter = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.rosetta)).CreateNew(businessItemId, "", type);
                        if (outParameter != null)
                        {
                            outParameter.Value = parameter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(outParameter, "type", dataType);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(outParameter);
                            DataRelation equalRefRelationship = new DataRelation()
                            {
                                SourceId = parameter.Id,
                                TargetId = outParameter.Id,
                                RelationType = "equalRef",
                            };
                            CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                            dataItems.Add(outParameter);
                        }
                    }
                    else if (direction == "in")
                    {
                        var inParameter = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.rosetta)).CreateNew(businessItemId, "", type);
                        if (inParameter != null)
                        {
                            inParameter.Value = parameter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(inParameter, "type", dataType);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(inParameter);
                            DataRelation equalRefRelationship = new DataRelation()
                            {
                                SourceId = parameter.Id,
                                TargetId = inParameter.Id,
                                RelationType = "equalRef",
                            };
                            CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                            dataItems.Add(inParameter);
                        }
                    }
                    else
                    {
                        // Any direction other than "inout" or "in", such as "out" or "return",
                        // produces a single OutputPin.
                        var outParameter = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.rosetta)).CreateNew(businessItemId, "", type);
                        if (outParameter != null)
                        {
                            outParameter.Value = parameter.Value;
                            ExtendMethodService.TrySetDataPropertyValue(outParameter, "type", dataType);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(outParameter);
                            DataRelation equalRefRelationship = new DataRelation()
                            {
                                SourceId = parameter.Id,
                                TargetId = outParameter.Id,
                                RelationType = "equalRef",
                            };
                            CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                            dataItems.Add(outParameter);
                        }
                    }
                }
            }



            // Only the pins actually created are sent; if none were created, no map refresh
            // happens.
            if (type == LogicalMark.NonRelation && dataItems.Count > 0)
                AddPin(ownerItem, dataItems);
        }

        /// <summary>
        /// Returns the items associated with dataItem as target whose schema generalizes from
        /// schemaId. It returns null, not an empty list, when the access service is unavailable.
        /// </summary>
        protected List<DataItem> GetRelevanceItems(DataItem dataItem, string schemaId)
        {
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                return null;
            }
            return access.GetAssociatedDataItemByTarget(dataItem.Id).FindAll(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, schemaId, false, false));
        }

        /// <summary>
        /// Adds pins for data to every call action that references parentData, optionally skipping
        /// excludeItem, and draws them on each action.
        /// </summary>
        protected void CreatePin(DataItem data, DataItem parentData, DataItem excludeItem = null)
        {
            // The parent kind decides which actions can reference it: Behavior maps to
            // CallBehaviorAction, Operation to CallOperationAction, and Signal to
            // SendSignalAction. Any other parent creates no pins.
            var parentType = string.Empty;
            if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Behavior", SchemaOrigin.rosetta), false, false))
            {
                parentType = CustomizationExtend.ToSchemaId("CallBehaviorAction", SchemaOrigin.rosetta);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Operation", SchemaOrigin.rosetta), false, false))
            {
                parentType = CustomizationExtend.ToSchemaId("CallOperationAction", SchemaOrigin.rosetta);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Signal", SchemaOrigin.rosetta), false, false))
            {
                parentType = CustomizationExtend.ToSchemaId("SendSignalAction", SchemaOrigin.rosetta);
            }
            if (!string.IsNullOrEmpty(parentType))
            {
                var items = GetRelevanceItems(parentData, parentType);
                // A null result means the access service is unavailable, which is different from
                // having no referencing actions.
                if (items == null)
                {
                    return;
                }

                if (excludeItem != null)
                {
                    // This lets a caller leave out an action, for example one already being
                    // handled elsewhere.
                    items.RemoveAll(o => o.Id == excludeItem.Id);
                }

                if (items.Count > 0)
                {
                    // Direction and type are read once from data, since every action gets the same
                    // pin shape.
                    var direction = "in";
                    var dataType = string.Empty;
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propertyAccess))
                    {
                        var data_Property = propertyAccess.GetDataPropertyBy(data, "direction");
                        if (data_Property != null)
                        {
                            direction = data_Property.Value;
                        }

                        var data_Type = propertyAccess.GetDataPropertyBy(data, "type");
                        if (data_Type != null)
                        {
                            dataType = data_Type.Value;
                        }
                    }
                    foreach (var item in items)
                    {
                        // The package lookup uses data.OwnerId, so it gives the same answer for
                        // every action; with no package owner, no pins are made at all.
                        if (CurrentWork.TryGetPackageOwner(data.OwnerId, out var packageOwner))
                        {
                            if (direction == "inout")
                            {
                                List<DataItem> newItems = new List<DataItem>();
                                // Unlike ConvertToPinsBy, pins here go through this class's own
                                // CreateData, owned by each action.
                                var inParameter = CreateData(CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.rosetta), item.Id);
                                if (inParameter != null)
                                {
                                    inParameter.Value = data.Value;
                                    ExtendMethodService.TrySetDataPropertyValue(inParameter, "type", dataType);
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(inParameter);
                                    DataRelation equalRefRelationship = new DataRelation()
                                    {
                                        SourceId = data.Id,
                                        TargetId = inParameter.Id,
                                        RelationType = "equalRef",
                                    };
                                    CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                                    newItems.Add(inParameter);
                                }
                                var outParameter = CreateData(CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.rosetta), item.Id);
                                if (outParameter != null)
                                {
                                    outParameter.Value = data.Value;
                                    ExtendMethodService.TrySetDataPropertyValue(outParameter, "type", dataType);
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(outParameter);
                                    DataRelation equalRefRelationship = new DataRelation()
                                    {
                                        SourceId = data.Id,
                                        TargetId = outParameter.Id,
                                        RelationType = "equalRef",
                                    };
                                    CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                                    newItems.Add(outParameter);
                                }
                                // For "inout", both pins are collected and drawn with one AddPin
                                // call.
                                if (newItems.Count > 0)
                                {
                                    AddPin(item, newItems);
                                }
                            }
                            else if (direction == "in")
                            {
                                var inParameter = CreateData(CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.rosetta), item.Id);
                                if (inParameter != null)
                                {
                                    inParameter.Value = data.Value;
                                    ExtendMethodService.TrySetDataPropertyValue(inParameter, "type", dataType);
                                    // Single pins are drawn before their tree update and relation;
                                    // AddPin runs here whatever the LogicalMark, unlike in
                                    // ConvertToPinsBy.
                                    AddPin(item, new() { inParameter });
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(inParameter);
                                    DataRelation equalRefRelationship = new DataRelation()
                                    {
                                        SourceId = data.Id,
                                        TargetId = inParameter.Id,
                                        RelationType = "equalRef",
                                    };
                                    CurrentWork.AddNew(packageOwner.Id, equalRefRelationship); 
                                }
                            }
                            else
                            {
                                var outParameter = CreateData(CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.rosetta), item.Id);
                                if (outParameter != null)
                                {
                                    outParameter.Value = data.Value;
                                    ExtendMethodService.TrySetDataPropertyValue(outParameter, "type", dataType);
                                    AddPin(item, new() { outParameter });
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(outParameter);
                                    DataRelation equalRefRelationship = new DataRelation()
                                    {
                                        SourceId = data.Id,
                                        TargetId = outParameter.Id,
                                        RelationType = "equalRef",
                                    };
                                    CurrentWork.AddNew(packageOwner.Id, equalRefRelationship);
                                }
                            }
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as CreateNew, but for any schemaId and always with an incremented default
        /// name. It is used to make pins under actions.
        /// </summary>
        private DataItem CreateData(string schemaId, string ownerId)
        {
            var ownerItem = CurrentWork.CreateInstance(schemaId, ownerId);
            ownerItem.Value = GetIncrementName(ownerItem, "");
            
            FillDefaultPropertyBy(ownerItem);
            AddNewData(ownerItem, ownerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(ownerItem, TreeOperate.AddNew);
            return ownerItem;
        }

        /// <summary>
        /// Finds the container that owns events for ownerId by checking ownerId and its ancestors.
        /// The order is first an Activity, then a StateMachine, then an Interaction, and then the
        /// package owner.
        /// </summary>
        public string GetEventOwnerId(string ownerId)
        {
            // ownerId itself is returned when it cannot be found or no container matches.
            string id = ownerId;

            if (CurrentWork.TryGetDataItem(ownerId, out var item))
            {
                // Each kind is searched along the whole ancestry before the next kind is tried.
                // For example, a StateMachine nested inside an Activity still resolves to the
                // Activity.
                if (trygetOwnerId(item, CustomizationExtend.ToSchemaId("Activity", SchemaOrigin.rosetta), out string id1))
                {
                    return id1;
                }
                else if (trygetOwnerId(item, CustomizationExtend.ToSchemaId("StateMachine", SchemaOrigin.rosetta), out string id2))
                {
                    return id2;
                }
                else if (trygetOwnerId(item, CustomizationExtend.ToSchemaId("Interaction", SchemaOrigin.rosetta), out string id3))
                {
                    return id3;
                }
                else if (CurrentWork.TryGetPackageOwner(ownerId, out var package))
                {
                    return package.Id;
                }
            }

            return id;
        }

        /// <summary>
        /// Walks from data up through OwnerId until it reaches an item whose schema generalizes
        /// from schemaId. data itself is checked first. On success it returns true and that item's
        /// Id.
        /// </summary>
        private bool trygetOwnerId(DataItem data, string schemaId,out string id)
        {
            // On failure, id keeps data's own Id, and the caller ignores it.
            id = data.Id;
            var flag = false;
            var can = false;
            var current=  data;
            // The walk ends only when a match is found or an owner lookup fails.
            while (!CustomizationExtend.IsGeneralizationFrom(current.SchemaId, schemaId, false, false))
            {
                if(CurrentWork.TryGetDataItem(current.OwnerId,out var p))
                {
                    current = p;
                    continue;
                }

                // A failed owner lookup means the top was reached without a match.
                can = true;
                break;
            }
            // can being false means the loop stopped on a match, so this test then always passes.
            if (!can && CustomizationExtend.IsGeneralizationFrom(current.SchemaId, schemaId, false, false))
            {
                flag = true;
                id = current.Id;
            }
            return flag;
        }
    }
}
