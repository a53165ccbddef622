/*
 * Converts serializable data items, element items and map-set models into their runtime types. It
 * sorts data items into an EnumDataType by schema category and picks the image key a model-tree
 * node shows. It also keeps dictionaries that group DataItem, MapSetModel and DataRelation lists
 * under a package id. The TryAddUpdate overloads find the owning package through the shared static
 * currentService. GetImageKey and GetDataType read SingleApp.Instance().CurrentWork again on each
 * call. The TryRemove and IsContain helpers match entries only by Id, scanning every list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        #region 模型库方法扩展
        /// <summary>
        /// Set once, when the static class is first initialized, and never reassigned here. The
        /// TryAddUpdate overloads use this reference for owner lookups, so they keep the work
        /// object present at that moment even if CurrentWork later changes.
        /// </summary>
        internal static ICurrentService currentService = SingleApp.Instance().CurrentWork;

        /// <summary>
        /// Builds a new object with its own DataProperty list, so adding or removing properties on
        /// the result leaves the serializable item's list alone. A null DataProperties collection
        /// makes the foreach throw.
        /// </summary>
        public static DataItem Transform(this SerializableDataItem dataItem)
        {
            // Anything that generalizes from the Package schema becomes a BusinessModel, returned
            // through the DataItem return type. That branch does not copy SourceId or TargetId. In
            // both branches each DataProperty gets only Id, OwnerId, SchemaId, Version and Value;
            // State and SortIndex are not carried over.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package")))
            {
                BusinessModel businessModel = new BusinessModel
                {
                    Id = dataItem.Id,
                    OwnerId = dataItem.OwnerId,
                    SchemaId = dataItem.SchemaId,
                    Version = dataItem.Version,
                    Value = dataItem.Value,
                    SortIndex = dataItem.SortIndex,
                    DataProperties = new List<DataProperty>(),
                };
                foreach (var dp in dataItem.DataProperties)
                {
                    businessModel.DataProperties.Add(new DataProperty
                    {
                        Id = dp.Id,
                        OwnerId = dp.OwnerId,
                        SchemaId = dp.SchemaId,
                        Version = dp.Version,
                        Value = dp.Value,
                    });
                }
                return businessModel;
            }
            else
            {
                // Non-package items, relation-like data included, keep SourceId and TargetId.
                DataItem returnValue = new DataItem
                {
                    Id = dataItem.Id,
                    OwnerId = dataItem.OwnerId,
                    SchemaId = dataItem.SchemaId,
                    Version = dataItem.Version,
                    Value = dataItem.Value,
                    SortIndex = dataItem.SortIndex,
                    SourceId = dataItem.SourceId,
                    TargetId = dataItem.TargetId,
                    DataProperties = new List<DataProperty>(),
                };
                foreach (var dp in dataItem.DataProperties)
                {
                    returnValue.DataProperties.Add(new DataProperty
                    {
                        Id = dp.Id,
                        OwnerId = dp.OwnerId,
                        SchemaId = dp.SchemaId,
                        Version = dp.Version,
                        Value = dp.Value,
                    });
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Makes a flat copy with RelationType and no property list. Unlike Transform, it does no
        /// schema check, so the caller decides that the item is a relation.
        /// </summary>
        public static DataRelation TransformRelation(this SerializableDataItem dataItem)
        {
            return new DataRelation
            {
                Id = dataItem.Id,
                OwnerId = dataItem.OwnerId,
                SchemaId = dataItem.SchemaId,
                Version = dataItem.Version,
                Value = dataItem.Value,
                SortIndex = dataItem.SortIndex,
                SourceId = dataItem.SourceId,
                TargetId = dataItem.TargetId,
                RelationType = dataItem.RelationType,
            };
        }

        /// <summary>
        /// 获取数据类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        public static EnumDataType GetDataType(this SerializableDataItem dataItem)
        {
            // A null item gives 暂无 instead of throwing, so callers may pass an item from a failed
            // lookup.
            if (dataItem == null)
            {
                return EnumDataType.暂无;
            }
            // Only the DSM_DataItem category is split further. A Package-derived schema there
            // gives 模型, any other gives 数据; every other category maps directly to one enum value.
            var dataCategory = DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, dataItem.SchemaId);
            if (dataCategory == DataCategory.DSM_DataItem)
            {
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package")))
                {
                    return EnumDataType.模型;
                }
                else
                {
                    return EnumDataType.数据;
                }
            }
            else if (dataCategory == DataCategory.DSM_Relation)
            {
                return EnumDataType.连接;
            }
            else if (dataCategory == DataCategory.DSM_NodeRef)
            {
                return EnumDataType.图元;
            }
            else if (dataCategory == DataCategory.DSM_TagdValue)
            {
                return EnumDataType.标记值;
            }
            else if (dataCategory == DataCategory.DSM_Diagram)
            {
                return EnumDataType.图形;
            }
            else if (dataCategory == DataCategory.DSM_CanvasObject)
            {
                return EnumDataType.画布对象;
            }
            else if (dataCategory == DataCategory.DSM_Viewport)
            {
                return EnumDataType.视口;
            }
            else
            {
                // Any category not listed above, including one the lookup cannot place, falls back
                // to 暂无.
                return EnumDataType.暂无;
            }
        }

        /// <summary>
        /// Copies scalar fields and rebuilds Mark as a fresh dictionary.
        /// </summary>
        public static ElementItem Transform(this SerializableElementItem elementItem)
        {
            ElementItem elementItemTrans = new ElementItem
            {
                Id = elementItem.Id,
                Name = elementItem.Name,
                OwnerId = elementItem.OwnerId,
                AttachId = elementItem.AttachId,
                DependId = elementItem.DependId,
                ElementType = elementItem.ElementType,
                BaseType = elementItem.BaseType,
                BusinessId = elementItem.BusinessId,
                Version = elementItem.Version,
                Caption = elementItem.Caption,
                ElementInfo = elementItem.ElementInfo,
                Mark = new Dictionary<string, string>(),
            };
            // For duplicate keys in the source Mark, the first entry is kept and later ones are
            // skipped, so no exception is raised. The MapSetModel overload below keeps the last
            // one instead.
            foreach (var dic in elementItem.Mark)
            {
                if (!elementItemTrans.Mark.ContainsKey(dic.key))
                {
                    elementItemTrans.Mark.Add(dic.key, dic.Value);
                }
            }
            return elementItemTrans;
        }

        /// <summary>
        /// Unlike the DataItem Transform, each DataProperty here also keeps State and SortIndex.
        /// Element models are converted one by one through the ElementItem Transform.
        /// </summary>
        public static MapSetModel Transform(this SerializableMapsetModel mapsetModel)
        {
            MapSetModel mapSetModel = new MapSetModel
            {
                Id = mapsetModel.Id,
                OwnerId = mapsetModel.OwnerId,
                SchemaId = mapsetModel.SchemaId,
                Version = mapsetModel.Version,
                Value = mapsetModel.Value,
                SortIndex = mapsetModel.SortIndex,
                MapSetInfo = mapsetModel.MapSetInfo,
                State = mapsetModel.State,
                ElementModels = new Dictionary<string, ElementItem>(),
                DataProperties = new List<DataProperty>(),
                Mark = new Dictionary<string, string>(),
            };
            foreach (var dp in mapsetModel.DataProperties)
            {
                mapSetModel.DataProperties.Add(new DataProperty
                {
                    Id = dp.Id,
                    OwnerId = dp.OwnerId,
                    SchemaId = dp.SchemaId,
                    Version = dp.Version,
                    Value = dp.Value,
                    State = dp.State,
                    SortIndex = dp.SortIndex,
                });
            }
            foreach (var dp in mapsetModel.ElementModels)
            {
                // Dictionary.Add throws ArgumentException if two element models share an
                // ElementId.
                mapSetModel.ElementModels.Add(dp.ElementId, dp.ElementItem.Transform());
            }
            foreach (var dic in mapsetModel.Mark)
            {
                // Uses the indexer, so a repeated Mark key overwrites the earlier value: the last
                // entry wins.
                mapSetModel.Mark[dic.key] = dic.Value;
            }
            return mapSetModel;
        }
        #endregion

        #region 模型树模型图
        #region 模型树
        /// <summary>
        /// Returns schemaId itself unless a branch below finds a more specific key. The branches
        /// are tried in order and only the first matching schema family is checked. If that branch
        /// cannot load the data item or its test fails, the method returns the plain schemaId. A
        /// null or empty schemaId is returned unchanged.
        /// </summary>
        public static string GetImageKey(this string schemaId, string dataId)
        {
            if (!string.IsNullOrEmpty(schemaId))
            {
                if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem))
                    {
                        var type = dataItem.GetMessageType();
                        // SynchCall and AsynchCall share "CallMessage" and AsynchSignal becomes
                        // "SendMessage". Any other message type string, null included, is returned
                        // as the key unchanged.
                        switch (type)
                        {
                            case "SynchCall":
                            case "AsynchCall":
                                return "CallMessage";
                            case "AsynchSignal":
                                return "SendMessage";
                            default:
                                return type;
                        }
                    }
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State"), false, true))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem))
                    {
                        return dataItem.GetStateTypeString();
                    }
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pseudostate")))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem))
                    {
                        return dataItem.GetPseudostateType();
                    }
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem))
                    {
                        // An instance specification gets "Link" only when both SourceId and
                        // TargetId are non-empty. Otherwise it falls through to its schemaId.
                        if (!string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId))
                        {
                            return "Link";
                        }
                    }
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementTaggedValue")))
                {
                    // The tagged value's "value" property holds the id of another data item, and
                    // the key is that item's SchemaId. If any of the three lookups fails, the
                    // result is the tagged value's own schemaId.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem) && dataItem.TryGetDataProperty("value", out DataProperty dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem dataItemDataProperty))
                    {
                        return dataItemDataProperty.SchemaId;
                    }
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StringTaggedValue")))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem) && dataItem.TryGetDataProperty("value", out DataProperty dataProperty))
                    {
                        // Only the literal prefix "http:" gives "webUrl". A value starting with
                        // "https:" or written in uppercase keeps the StringTaggedValue schemaId.
                        if (dataProperty.Value.StartsWith("http:"))
                        {
                            return ("webUrl");
                        }
                    }
                }
            }
            return schemaId;
        }

        #region 模型树字典扩展方法
        /// <summary>
        /// 添加或更新DataItem
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="dataItem"></param>
        public static void TryAddUpdate(this Dictionary<string, List<DataItem>> dic, DataItem dataItem)
        {

            // A package is filed under its own id. RemoveAll followed by Add replaces any entry
            // with the same Id and moves it to the end of the list.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package")))
            {
                if (dic.ContainsKey(dataItem.Id))
                {
                    dic[dataItem.Id].RemoveAll(o => o.Id == dataItem.Id);
                    dic[dataItem.Id].Add(dataItem);
                }
                else
                {
                    dic[dataItem.Id] = new List<DataItem>
                        {
                            dataItem,
                        };
                }
            }
            else
            {
                // Non-package items are filed under the id of their owning package. If no owner
                // package is found, the item is not added and nothing signals it.
                if (DataExtends.TryGetPackageOwner(currentService, dataItem.Id, out BusinessModel businessModel))
                {
                    if (dic.ContainsKey(businessModel.Id))
                    {
                        dic[businessModel.Id].RemoveAll(o => o.Id == dataItem.Id);
                        dic[businessModel.Id].Add(dataItem);
                    }
                    else
                    {
                        dic[businessModel.Id] = new List<DataItem>
                        {
                            dataItem,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Searches every list for the item's Id because the key it was filed under is not known.
        /// The loop stops at the first list holding that Id, so only that list is edited.
        /// </summary>
        public static void TryRemove(this Dictionary<string, List<DataItem>> dic, DataItem dataItem)
        {
            string key = string.Empty;
            foreach(var kv in dic)
            {
                if(kv.Value.Exists(o=>o.Id==dataItem.Id))
                {
                    key = kv.Key;
                    break;
                }
            }
            // An empty key means no list held the Id, and the call does nothing.
            if (!string.IsNullOrEmpty(key))
            {
                dic[key].RemoveAll(o => o.Id == dataItem.Id);
                
                // A key whose list becomes empty is dropped, so this removal path leaves no empty
                // lists behind.
                if(dic[key].Count==0)
                {
                    dic.Remove(key);
                }
            }
        }

        /// <summary>
        /// Takes a plain id string, unlike the other IsContain overloads, and scans all lists
        /// linearly.
        /// </summary>
        public static bool IsContain(this Dictionary<string, List<DataItem>> dic, string dataId)
        {
            return dic.Values.Any(item => item.Exists(o => o.Id == dataId));
        }

        /// <summary>
        /// 添加或更新MapSetModel
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="mapSetModel"></param>
        public static void TryAddUpdate(this Dictionary<string, List<MapSetModel>> dic, MapSetModel mapSetModel)
        {
            // Map-set models have no package special case: they are always filed under their owner
            // package. When no owner is found, nothing is stored.
            if (DataExtends.TryGetPackageOwner(currentService, mapSetModel.Id, out BusinessModel businessModel))
            {
                if (dic.ContainsKey(businessModel.Id))
                {
                    dic[businessModel.Id].RemoveAll(o => o.Id == mapSetModel.Id);
                    dic[businessModel.Id].Add(mapSetModel);
                }
                else
                {
                    dic[businessModel.Id] = new List<MapSetModel>
                        {
                            mapSetModel,
                        };
                }
            }
        }

        /// <summary>
        /// Same first-match search as the DataItem overload, including removal of keys left empty.
        /// </summary>
        public static void TryRemove(this Dictionary<string, List<MapSetModel>> dic, MapSetModel mapSetModel)
        {
            string key = string.Empty;
            foreach (var kv in dic)
            {
                if (kv.Value.Exists(o => o.Id == mapSetModel.Id))
                {
                    key = kv.Key;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(key))
            {
                dic[key].RemoveAll(o => o.Id == mapSetModel.Id);

                if (dic[key].Count == 0)
                {
                    dic.Remove(key);
                }
            }
        }

        /// <summary>
        /// Compares only Id, so a different instance with the same Id counts as contained.
        /// </summary>
        public static bool IsContain(this Dictionary<string, List<MapSetModel>> dic, MapSetModel mapSetModel)
        {
            return dic.Values.Any(item => item.Exists(o => o.Id == mapSetModel.Id));
        }

        /// <summary>
        /// Removes by Id from the first list containing the relation.
        /// </summary>
        public static void TryRemove(this Dictionary<string, List<DataRelation>> dic, DataRelation relation)
        {
            string key = string.Empty;
            foreach (var kv in dic)
            {
                if (kv.Value.Exists(o => o.Id == relation.Id))
                {
                    key = kv.Key;
                    break;
                }
            }
            // Unlike the other two TryRemove overloads, this one does not remove a key whose list
            // is now empty. Empty lists can stay in the dictionary.
            if (!string.IsNullOrEmpty(key))
            {
                dic[key].RemoveAll(o => o.Id == relation.Id);
            }
        }

        /// <summary>
        /// Matches by Id across all lists, like the other IsContain overloads.
        /// </summary>
        public static bool IsContain(this Dictionary<string, List<DataRelation>> dic, DataRelation relation)
        {
            return dic.Values.Any(item => item.Exists(o => o.Id == relation.Id));
        }
        #endregion

        #endregion

        #endregion
    }
}
