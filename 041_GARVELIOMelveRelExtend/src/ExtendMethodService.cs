/*
 * Extension methods that copy business models and data items, convert them into serializable
 * packages and tree nodes, and push a newly added element into the diagrams that show it. The copy
 * methods differ in identity handling: Clone gives the item and every property fresh Guids and a
 * new sort index, ShallowCopy keeps the ids unless a new one is given, and DeepCopy reuses
 * ShallowCopy for its property list. ParseToNode turns an item's State value and its "isAbstract"
 * property into tree node style flags. AddElementItem depends on the service stored by
 * InitProjectService for one of its lookups, so that call should come first.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// 项目服务
    /// </summary>
    public static partial class ExtendMethodService
    {    
        /// <summary>
        /// 初始化项目服务
        /// </summary>
        /// <param name="service"></param>
        public static void InitProjectService(ICurrentService service)
        {
            // Stores the service in the shared static field that the other methods of this partial
            // class read, such as the owner lookup in AddElementItem.
            currentService = service;
        }

        /// <summary>
        /// 克隆数据项
        /// </summary>
        /// <param name="business"></param>
        /// <returns></returns>
        public static BusinessModel Clone(this BusinessModel business)
        {
            // Only the identity changes here: every scalar field is copied, but DataModels and
            // MapModels are not set, so the clone starts without them.
            BusinessModel cloneItem = new BusinessModel()
            {
                Id = Guid.NewGuid().ToString(),
                OwnerId = business.OwnerId,
                SchemaId = business.SchemaId,
                Value = business.Value,
                Version = business.Version,
                SortIndex = business.SortIndex,
                DataProperties = new List<DataProperty>(),
                State = business.State
            };
            // Each property gets a new Guid and an OwnerId pointing at the clone's new Id, so the
            // copy never shares property ids with the source.
            foreach (var item in business.DataProperties)
            {
                cloneItem.DataProperties.Add(new DataProperty()
                {
                    SchemaId = item.SchemaId,
                    Version = item.Version,
                    Id = Guid.NewGuid().ToString(),
                    Value = item.Value,
                    OwnerId = cloneItem.Id,
                    SortIndex = item.SortIndex
                });
            }
            // The bool result is ignored, so whatever index comes back through the out parameter
            // replaces the SortIndex copied above.
            DataExtends.TryGetIncrementIndex(SingleApp.Instance().CurrentWork, out int sortindex);
            cloneItem.SortIndex = sortindex;
            return cloneItem;
        }
        /// <summary>
        /// 浅拷贝数据项
        /// </summary>
        /// <param name="business"></param>
        /// <returns></returns>
        public static BusinessModel ShallowCopy(this BusinessModel business, string newId = "")
        {
            // An empty or null newId keeps the source Id; for example ShallowCopy("abc") yields Id
            // "abc", and ShallowCopy() keeps the original. DataModels and MapModels are left
            // unset.
            BusinessModel cloneItem = new BusinessModel()
            {
                Id = string.IsNullOrEmpty(newId) ? business.Id : newId,
                OwnerId = business.OwnerId,
                SchemaId = business.SchemaId,
                Value = business.Value,
                Version = business.Version,
                SortIndex = business.SortIndex,
                DataProperties = new List<DataProperty>(),
                State = business.State
            };
            // Property Ids are kept, but OwnerId follows cloneItem.Id, so with a newId the
            // properties are re-parented to that id.
            foreach (var item in business.DataProperties)
            {
                cloneItem.DataProperties.Add(new DataProperty()
                {
                    SchemaId = item.SchemaId,
                    Version = item.Version,
                    Id = item.Id,
                    Value = item.Value,
                    OwnerId = cloneItem.Id,
                    SortIndex = item.SortIndex
                });
            }
            return cloneItem;
        }
        /// <summary>
        /// 深拷贝数据项
        /// </summary>
        /// <param name="business"></param>
        /// <returns></returns>
        public static BusinessModel DeepCopy(this BusinessModel business)
        {
            // The new model gets its own copies of the DataProperties, DataModels and MapModels
            // lists, and its own copies of the properties, so changes to them do not show in the
            // source.
            BusinessModel cloneItem = new BusinessModel()
            {
                Id = business.Id,
                OwnerId = business.OwnerId,
                SchemaId = business.SchemaId,
                Value = business.Value,
                Version = business.Version,
                SortIndex = business.SortIndex,
                DataProperties = business.ShallowCopy().DataProperties,
                DataModels = business.DataModels?.ToDictionary(p => p.Key, p => p.Value),
                MapModels = business.MapModels?.ToDictionary(p => p.Key, p => p.Value),
                State = business.State
            };
            // The dictionaries are new, but their values are the same objects as in the source.
            return cloneItem;
        }

        /// <summary>
        /// 浅拷贝,不克隆附属数据项
        /// </summary>
        /// <param name="business"></param>
        /// <returns></returns>
        public static SerializablePackage TransformSerializable(this BusinessModel business)
        {
            // Only the model's own fields and properties go into the package; relation fields are
            // left empty and DataModels and MapModels are not carried over.
            SerializablePackage package = new SerializablePackage()
            {
                Id = business.Id,
                OwnerId = business.OwnerId,
                SchemaId = business.SchemaId,
                Version = business.Version,
                Value = business.Value,
                SourceId = string.Empty,
                TargetId = string.Empty,
                RelationType = string.Empty,
                SortIndex = business.SortIndex,
                DataProperties = new List<SerializableDataProperty>()
            };
            // Each property keeps its own OwnerId rather than the package Id, and its SortIndex is
            // not carried.
            foreach (var item in business.DataProperties)
            {
                package.DataProperties.Add(new SerializableDataProperty()
                {
                    Id = item.Id,
                    OwnerId = item.OwnerId,
                    SchemaId = item.SchemaId,
                    Version = item.Version,
                    Value = item.Value
                });
            }

            return package;
        }
    
        /// <summary>
        /// 转换成树节点
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static MTreeNodeEntity ParseToNode(this DataItem model, string pid)
        {
            try
            {
                // The raw Value is always replaced below, by the relation caption for
                // relationships or by the node caption for everything else.
                string nodeValue = model.Value;
                if (model.GetDataType() == EnumDataType.Relationship)
                {
                    nodeValue = GetRelationNodeCaption(model);
                }
                else
                {
                    nodeValue = GetCaptionOfNode(model);
                }
                // The node gets a fresh Guid, so its Id never equals the item's id; the item id is
                // kept in DataId.
                var node = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Pid = pid,
                    OwnerId = model.OwnerId,
                    DataId = model.Id,
                    Name = nodeValue,
                    KindID = model.SchemaId,
                    State = model.State,
                    Index = model.SortIndex
                };
                // Only this branch assigns Style outright; the later checks OR flags onto it. The
                // checks compare State for equality, so one item matches at most one of them, e.g.
                // State 64 gives Bold plus LocalSource when a "proxyLocalPath" property exists.
                if (model.State == 1 ||
                    model.State == 4 ||
                    model.State == 8)
                {
                    node.Style = TreeNodeStyle.Bold;
                }
                if (model.State == 2)
                {
                    node.Style |= TreeNodeStyle.StrikeThrough;
                }
                if (model.State == 64)
                {
                    node.Style |= TreeNodeStyle.Bold;
                    if (TryGetDataProperty(model, "proxyLocalPath", out _))
                    {
                        node.Style |= TreeNodeStyle.LocalSource;
                    }
                }
                if (model.State == 128)
                {
                    node.Style |= TreeNodeStyle.Bold;
                    node.Style |= TreeNodeStyle.Redefine;
                }
                // The flag is added only when the property exists and parses as a boolean;
                // bool.TryParse ignores case, so "True" and "true" both set Abstract, while "yes"
                // or an empty value leave the style unchanged.
                if (TryGetDataProperty(model, "isAbstract", out DataProperty isAbstractProp) && bool.TryParse(isAbstractProp.Value, out bool isAbstract))
                {
                    if (isAbstract)
                    {
                        node.Style |= TreeNodeStyle.Abstract;
                    }
                }
                // Copies the final style into TempStyle as well, so both fields start with the
                // same flags.
                node.TempStyle = node.Style;
                return node;
            }
            catch (Exception)
            {
                // Any exception while building captions or reading properties yields null, so
                // callers must check for a null node.
                return null;
            }
        }
        /// <summary>
        /// 转换成树节点
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static MTreeNodeEntity ParseToNode(this DataItem model)
        {
            try
            {
                // Unlike the overload above, this one uses the raw Value as the name, leaves Pid
                // empty and sets no style flags.
                string nodeValue = model.Value;
                var node = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Pid = "",
                    OwnerId = model.OwnerId,
                    DataId = model.Id,
                    Name = nodeValue,
                    KindID = model.SchemaId,
                    State = model.State,
                    Index = model.SortIndex
                };
                return node;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the BusinessModel overload, this one carries SourceId and TargetId, though
        /// RelationType stays empty.
        /// </summary>
        public static SerializableDataItem TransformSerializable(this DataItem dataItem)
        {
            SerializableDataItem cloneItem = new SerializableDataItem()
            {
                Id = dataItem.Id,
                OwnerId = dataItem.OwnerId,
                SchemaId = dataItem.SchemaId,
                Version = dataItem.Version,
                Value = dataItem.Value,
                SourceId = string.Empty,
                TargetId = string.Empty,
                RelationType = string.Empty,
                SortIndex = dataItem.SortIndex,
                DataProperties = new List<SerializableDataProperty>(),
            };
            // These overwrite the empty strings set in the initializer.
            cloneItem.SourceId = dataItem.SourceId;
            cloneItem.TargetId = dataItem.TargetId; ;
            foreach (var item in dataItem.DataProperties)
            {
                cloneItem.DataProperties.Add(new SerializableDataProperty()
                {
                    Id = item.Id,
                    OwnerId = item.OwnerId,
                    SchemaId = item.SchemaId,
                    Version = item.Version,
                    Value = item.Value
                });
            }

            return cloneItem;
        }



        /// <summary>
        /// The branches form an else-if chain, so only the first match runs; an item attached to a
        /// UML map is handled by the first branch even if its schema would match a later one.
        /// </summary>
        public static void AddElementItem(this DataItem dataItem)
        {
            if (TryGetAttachMapDataByUML(dataItem, out DataItem mapData))
            {
                RefreshCompartmentElement(mapData, ToMapRefreshSecondType(dataItem.SchemaId), OperType.Add, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionOperand"), false, false))
            {
                // This branch looks the owner up through currentService (the current work unless
                // InitProjectService set another). The later branches use the current work directly.
                if (DataExtends.TryGetDataItem(currentService, dataItem.OwnerId, out DataItem owner))
                {
                    // When the owning combined fragment is of type "Alternatives", the new region
                    // is labelled "else"; for any other type the label stays empty.
                    string nextSeqId = string.Empty;
                    if (GetCombinedFragmentType(owner) == "Alternatives")
                    {
                        nextSeqId = "else";
                    }
                    RefreshMapElement(owner, MapRefreshFirstType.Seq_Region,
                        MapRefreshSecondType.None,
                        new PropertyItem(dataItem.Id, nextSeqId, nextSeqId, OperType.Insert));
                }
            }
            else if (TryGetAttachMapDataByBusinessRelation(dataItem, out DataItem sourceData))
            {
                // When no first-level refresh type can be found for the item, nothing is
                // refreshed, even though a source item was found.
                if (TryGetMapRefreshFirstType(dataItem, out var type))
                {
                    RefreshMapElement(sourceData, type,
                        MapRefreshSecondType.None,
                        new PropertyItem(dataItem.Id, dataItem.Value, GetCaptionOfAttachText(dataItem)));
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue"), false, false))
            {
                // The branch acts only when the owner is found, is a Constraint, and the data
                // access service can be resolved; if any of these fails, nothing happens.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem owner) && owner.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false, false) &&
                    DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                {
                    List<DataItem> stateInvariants = new List<DataItem>();

                    // Collects the items that reference the Constraint as their target; a null or
                    // empty result leaves the list empty and no refresh runs.
                    var ownerItems = dataItemAccess.GetAssociatedDataItemByTarget(owner.Id, "");
                    if (ownerItems?.Count > 0)
                    {
                        foreach (var item in ownerItems)
                        {
                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateInvariant"), false, false))
                            {
                                stateInvariants.Add(item);
                            }
                        }
                    }
                    // Every StateInvariant found is refreshed with the same fixed arguments.
                    foreach (var item in stateInvariants)
                    {
                        RefreshMapElement(item, MapRefreshFirstType.Seq_StateInvariant,
                            MapRefreshSecondType.None,
                            new PropertyItem("", "", "1"));
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false))
            {
                // A legend item refreshes its owner with the item's Value as both value and
                // caption, along with a fixed TypeID.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem owner))
                {
                    RefreshMapElement(owner, MapRefreshFirstType.AddLegendItem,
                        MapRefreshSecondType.None,
                        new PropertyItem(dataItem.Id, dataItem.Value, dataItem.Value)
                        { TypeID = "10694" });
                }
            }
        }
    }
}
