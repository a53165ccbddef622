/*
 * Builds and updates the flat and nested lists of tree nodes that show workspace data items, and
 * copies a set of data items into the workspace on paste. Node factories create group, package and
 * empty nodes. The parent-lookup methods choose or create the node a data item hangs under,
 * grouping relations and links under virtual nodes. PasteDataByCopy gives each accepted item a new
 * id and rewrites id references inside the copies through that map. It then adds the top-level
 * copies under the target and walks down the ownership tree, holding back children of relations
 * until the relations are in the tree. Most methods read the workspace through
 * SingleApp.Instance().CurrentWork and push nodes through ProductTreeServiceProxyer, so they need
 * an open workspace.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Serilog;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Holds only static members; shared state lives in the workspace and tree services reached through
/// singletons, plus the structureTreeSchemaIds list.
/// </summary>
public class TreeOperateService
{

    /// <summary>
    /// 将模型集合转换为树节点添加至树中
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="DataSource">树数据源</param>
    public static void AddChildNodesFor(MTreeNodeEntity entity, System.Collections.Generic.List<MTreeNodeEntity> DataSource)
    {
        // Loads the direct children of an expanded node: items owned by entity.DataId become bold
        // nodes with State 1, appended to DataSource in DataItemNameCompare order. Any exception
        // is caught and only its message written to the console, leaving the list partly filled.
        // This includes the one raised when neither data source returns a list.
        try
        {
            // A null entity leaves DataSource untouched.
            if (entity == null)
            {
                return;
            }

            // Profile data items take precedence; project data items are read only when the
            // profile list is null, not when it is empty.
            var modelLst = DataStorageService.Instance().GetProfileDataItems();
            if (modelLst == null)
            {
                modelLst = DataStorageService.Instance().GetProjectDataItems();
            }
            //先清空
            DataSource.RemoveAll(o => o.Pid == entity.Id && o.State == 4);

            // Only direct children are read here; grandchildren are loaded when their own node is
            // expanded.
            var children = modelLst.FindAll(o => o.OwnerId == entity.DataId);
            children.Sort(new DataItemNameCompare());
            foreach (var model in children)
            {
                MTreeNodeEntity pNode;
                // TryGetParentNode finds the node whose DataId equals the model's OwnerId,
                // creating or reusing a virtual group for relations and links; a child whose owner
                // has no node is skipped.
                if (TryGetParentNode(DataSource, model, out pNode))
                {
                    MTreeNodeEntity curNode = ExtendMethodService.ParseToNode(model, pNode.Id);
                    curNode.State = 1;
                    curNode.Style = TreeNodeStyle.Bold;
                    DataSource.Add(curNode);

                    //如当前节点存在子节点，则为该子节点添加空节点以供后续拓展子节点
                    if (modelLst.FindAll(o => o.OwnerId == curNode.DataId).Count > 0)
                    {
                        DataSource.Add(CreateEmptyNode(curNode.Id));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }
    
    /// <summary>
    /// Grouping node with a fresh GUID id and no DataId. Only the caption "关系" selects the first
    /// kind id; every other caption, "超链接" included, gets the second.
    /// </summary>
    public static MTreeNodeEntity CreateVirtualNode(string caption,string pid)
    {
        return new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Pid = pid,
            Name = caption,
            VirtualNode = true,
            KindID = caption == "关系" ? "VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C" : "Hyperlink-IND7-49BD-BFCA-AFD8D8326D9C"
        };
    }
    
    /// <summary>
    /// Package-styled grouping node with a fresh GUID id, the Package schema id as KindID and Tag
    /// "Package"; GetAndCreateParentNodeOfDiagramTree uses it for per-diagram groups.
    /// </summary>
    public static MTreeNodeEntity CreateVirtualPackageNode(string caption,string pid)
    {
        return new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Pid = pid,
            Name = caption,
            VirtualNode = true,
            KindID = "Package".ToSchemaId(),
            Tag = "Package"
        };
    }
    
    /// <summary>
    /// Empty child with blank DataId and Name and State Global.EmptyNode; AddChildNodesFor puts one
    /// under each new node whose data item owns other items.
    /// </summary>
    public static MTreeNodeEntity CreateEmptyNode(string pid)
    {
        return new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Pid = pid,
            DataId = "",
            Name = "",
            KindID = "EMPTYKIN-D632-4668-B536-EA4B2177B17E",
            State = Global.EmptyNode
        };
    }
    
    /// <summary>
    /// Schema ids of the five kinds Package, Class, Property, Port and Behavior, resolved when the
    /// class is first used. The field is public and mutable, so all callers share and can change
    /// this one list.
    /// </summary>
    public static List<string> structureTreeSchemaIds = new List<string>()
    {
        "Package".ToSchemaId(),
        "Class".ToSchemaId(),
        "Property".ToSchemaId(),
        "Port".ToSchemaId(),
        "Behavior".ToSchemaId(),
    };

    #region --- 复制粘贴数据 ---

    /// <summary>
    /// Pastes copyDataItems under the item curEntityId and returns in rootDatas the copies placed
    /// directly under it. The steps run in order: new ids, rewriting of references, relations
    /// between copied items, top-level copies and their descendants, then held-back relation items
    /// with their children, and a final name refresh. rootDatas is created before the try, so
    /// callers get a list even when an exception is logged; work done before the exception is not
    /// undone.
    /// </summary>
    public static void PasteDataByCopy(List<DataItem> copyDataItems, string curEntityId, ObservableCollection<MTreeNodeEntity> DataSource,out List<DataItem> rootDatas)
    {
        rootDatas = new List<DataItem>();
        try
        {
            // Maps source id to copy id. MapUnit items get an id here with no copy, and when a
            // source id appears twice only its first copy is kept.
            Dictionary<string, string> dic = new Dictionary<string, string>();//记录ID
            // Copies are found here later by their new id from dic; they reach the workspace only
            // when placed.
            List<DataItem> newDataList = new List<DataItem>();//记录新增加的Relation,Port, Property, Behavior, region, ValueSpecification , Parameter, ReturnParameter

            // Relation records between copied items, plus createRef relations ending at top-level
            // items; they are remapped and added under the target's package.
            List<DataRelation> relations = new List<DataRelation>();
            // Makes sure each package's relation table is scanned once, even when several
            // top-level items share that package.
            HashSet<string> handledPkgIds = new HashSet<string>();

            // Relation items wait here and go into the tree after all other items, because their
            // children are attached to them afterwards.
            List<DataItem> relationList = new List<DataItem>();
            // Items whose tree names are refreshed at the end: new relations and the owners of new
            // ValueSpecification items.
            List<DataItem> refreshDatas  = new List<DataItem>();

            // The key is the new id of a parent that has no tree node yet, such as a relation; the
            // value is the items to attach beneath it once that parent is in the tree.
            Dictionary<string, List<DataItem>> relChild = new Dictionary<string, List<DataItem>>();//用于对关系进行子元素匹配

            // Recursive walk by ownership. dataId is the original owner id; parentNode is the tree
            // node of that owner's copy, or null when the copy has no node yet.
            Action<string, MTreeNodeEntity, List<DataItem>> action = null;
            action = (dataId, parentNode, sharedDatas) =>
            {
                foreach (var item in sharedDatas.FindAll(o => o.OwnerId == dataId))
                {
                    MTreeNodeEntity curParent = null;
                    
                    BusinessModel model;
                    // The package of the parent's data item receives the new data; when parentNode
                    // is null, model is not read in the branches below.
                    DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, parentNode?.DataId, out model);
                    
                    // Map sets are copied whole, with their elements, by AddMapsetModelNode rather
                    // than taken from newDataList.
                    if (item.GetDataType() == EnumDataType.Map)
                    {
                        if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, item.Id, out var mapSetModel))
                        {
                            if (parentNode != null)
                            {
                                // With a placed parent, the map copy goes under the parent's data
                                // item, and its returned node, possibly null, becomes the parent
                                // for the map's own children.
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parentNode.DataId,
                                           out var data))
                                {
                                    curParent = AddMapsetModelNode(mapSetModel,data, model.Id, dic, copyDataItems, newDataList,DataSource);
                                }
                            }
                            else
                            {
                                // Without a placed parent the original map set is queued under the
                                // parent's new id; RecursiveAddChildNodesForRelation copies it
                                // later.
                                if (relChild.TryGetValue(dic[dataId], out var lst))
                                {
                                    lst.Add(mapSetModel);
                                }
                                else
                                {
                                    relChild[dic[dataId]] = new List<DataItem>(){mapSetModel};
                                }
                            }
                        }
                    }
                    else
                    {
                        // Items with no new copy, such as MapUnits or items skipped by the filter,
                        // are not added. The walk still goes on into their children.
                        if (dic.ContainsKey(item.Id) && newDataList.Exists(o => o.Id == dic[item.Id]))
                        {
                            var curNewData = newDataList.Find(o => o.Id == dic[item.Id]);
                            // A queued copy keeps a null OwnerId here until
                            // RecursiveAddChildNodesForRelation sets it to the relation.
                            curNewData.OwnerId = parentNode?.DataId;
                            curNewData.Value = curNewData.GetCopyName();
                            DataSpecialProcessInPasting(ref curNewData);
                            if (parentNode == null)
                            {
                                if (relChild.TryGetValue(dic[dataId], out var lst))
                                {
                                    lst.Add(curNewData);
                                }
                                else
                                {
                                    relChild[dic[dataId]] = new List<DataItem>() {curNewData};
                                }
                            }
                            else
                            {
                                // Stored in the parent's package. Relations are only listed now
                                // and inserted after the walk; other items are inserted at once.
                                DataStorageService.Instance().AddNonNewData(curNewData, model.Id);
                                if (curNewData.GetDataType() == EnumDataType.Relation)
                                {
                                    relationList.Add(curNewData);
                                    refreshDatas.Add(curNewData);
                                }
                                else
                                {
                                    // A new ValueSpecification changes how its owner is shown, so
                                    // the owner's name is refreshed at the end.
                                    if (curNewData.SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId(), false, false) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curNewData.OwnerId, out var uboundData))
                                    {
                                        refreshDatas.Add(uboundData);
                                    }
                                
                                    // Region copies are inserted with Modify and Insert together;
                                    // every other kind uses Insert only.
                                    if (curNewData.SchemaId.IsGeneralizationFrom("Region".ToSchemaId(),false,false))
                                    {
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(curNewData, TreeOperate.Modify|TreeOperate.Insert);
                                    }
                                    else
                                    {
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(curNewData, TreeOperate.Insert);
                                    }
                                    // The node just inserted becomes the parent for the recursion.
                                    // If the tree does not show this item, a stand-in node carrying its id is used.
                                    curParent = ExtendMethodService.FindNodeBy(DataSource,curNewData.Id) ?? new MTreeNodeEntity() { DataId = curNewData.Id };
                                }
                            }
                        }
                    }
                    // curParent is null for relations, queued items and maps with no node, so
                    // their children land in relChild instead of the tree.
                    action.Invoke(item.Id, curParent, copyDataItems);
                }
            };
            
            #region 过滤拷贝的非可见数据
            // The paste target is resolved only when DataSource is empty; otherwise IsAllowPasteBy
            // receives a null target.
            DataItem target = null;
            if (DataSource.Count == 0)
            {
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curEntityId, out var model);
                target = model;
            }
            
            
            foreach (var sharedData in copyDataItems)
            {
                // MapUnit items only reserve an id; the map set copy makes its own element copies.
                if (sharedData.GetDataType() == EnumDataType.MapUnit)
                {
                    dic.Add(sharedData.Id, Guid.NewGuid().ToString());
                    continue;
                }
                // Top-level items, whose owner is outside the copied set, pass through the paste
                // filter and bring in relations from their packages.
                if (!copyDataItems.Exists(o => o.Id == sharedData.OwnerId))
                {
                    if (!IsAllowPasteBy(target, sharedData))
                    {
                        continue;
                    }
                    // handledPkgIds.Add returns false for a package already seen, so its relations
                    // are copied once; only relations with both ends in the copied set are taken.
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, sharedData.Id, out var pkgData) && handledPkgIds.Add(pkgData.Id))
                    {
                        List<DataRelation> relationLst = pkgData.Relations.Values.ToList();
                        foreach (var rel in relationLst.FindAll(o => copyDataItems.Exists(a => a.Id == o.SourceId) && copyDataItems.Exists(b => b.Id == o.TargetId)))
                        {
                            relations.Add(rel.Copy());
                        }
                    }

                    // createRef relations ending at this item are kept even when their source is
                    // not copied; a pair already present by source and target is not added again.
                    if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, sharedData.Id,
                            out var relation))
                    {
                        foreach (var rel in relation)
                        {
                            if (rel.RelationType == "createRef" &&
                                !relations.Exists(o => o.SourceId == rel.SourceId && o.TargetId == rel.TargetId))
                            {
                                relations.Add(rel.Clone());
                            }
                        }
                    }
                }

                // CopyNew runs for each item reaching here, but only the first copy of a source id
                // is recorded.
                var data = sharedData.CopyNew();
                if (!dic.ContainsKey(sharedData.Id))
                {
                    dic.Add(sharedData.Id, data.Id);
                    newDataList.Add(data);
                }
            }

            #endregion
                
            //遍历赋值
            foreach (var data in newDataList)
            {
                // References inside each copy go through dic, so ids that point into the copied
                // set now point at the copies.
                data.SourceId = dic.GetValueOrKey(data.SourceId);
                data.TargetId = dic.GetValueOrKey(data.TargetId);
                foreach (var prop in data.DataProperties)
                {
                    if (string.IsNullOrEmpty(prop.Value))
                    {
                        continue;
                    }

                    // Requirement id properties are renumbered rather than remapped; the numbering
                    // uses the OwnerId the copy holds now, before placement changes it.
                    if (IsRequiredSpecialProcessInPasting(data, prop, out var newValue))
                    {
                        prop.Value = newValue;
                    }
                    else if (prop.Value.Contains(";"))
                    {
                        // A semicolon list is remapped entry by entry and rebuilt with a trailing
                        // separator, dropping empty entries: "a;;b" with dic mapping a to x and b
                        // to y gives "x;y;".
                        string[] ary = prop.Value.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                        string newValues = string.Empty;
                        foreach (var item in ary)
                        {
                            newValues += dic.GetValueOrKey(item) + ";";
                        }
                        prop.Value = newValues;
                    }
                    else if(prop.Value.Contains("model://"))
                    {
                        prop.Value = "model://" + dic.GetValueOrKey(prop.Value.Replace("model://",""));
                    }
                    else
                    {
                        // Any other non-empty value is treated as a possible id and passed through
                        // dic.
                        prop.Value = dic.GetValueOrKey(prop.Value);
                    }
                }
            }

            // Relations and top-level map sets are stored in the package that owns the paste
            // target.
            DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, curEntityId, out var owner);

            // Each recreated relation has both ends passed through dic before it is added to that
            // package.
            foreach (var rel in relations)
            {
                rel.SourceId = dic.GetValueOrKey(rel.SourceId);
                rel.TargetId = dic.GetValueOrKey(rel.TargetId);
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, rel);
            }
            //添加节点
            //剔除整体数据中的顶级节点
            foreach (var data in copyDataItems.Where(o => !copyDataItems.Exists(i => i.Id == o.OwnerId)).ToList())
            {
                // par is the node under which this top-level item's children are placed; it stays
                // null for relations, so their children are queued in relChild.
                MTreeNodeEntity par = null;
                if (data.GetDataType() == EnumDataType.Map)
                {
                    // A Map item that is not a MapSetModel is neither added nor put in rootDatas,
                    // though its descendants are still walked.
                    var oMapData = data as MapSetModel;
                    if (oMapData != null)
                    {
                        Dictionary<string, string> dicUnits = new Dictionary<string, string>();
                        // The map copy takes the id reserved in dic, and dicUnits collects old
                        // element id to new element id so references inside the copy can be
                        // replaced.
                        var NewMapData = oMapData.CopyNew(owner.Id, ref dicUnits, dic.GetValueOrEmpty(oMapData.Id)); 
                        NewMapData.Replace(dicUnits);
                        NewMapData.OwnerId = curEntityId;
                        NewMapData.Value = NewMapData.GetCopyName(); 
  
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, NewMapData);
                        foreach (var item in oMapData.ElementModels.Values)
                        {
                            // For each copied element that is the target of a relation, the first
                            // relation's source decides the link: a copied source is linked
                            // through its copy, an uncopied one by its original id.
                            if (dicUnits.TryGetValue(item.Id, out string val) && DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, item.Id, out var rels))
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rels[0].SourceId,out var mapData))
                                {
                                    if (copyDataItems.Exists(o => o.Id == mapData.Id))
                                    {
                                        if (dic.ContainsKey(mapData.Id))
                                        {
                                            var curNewData = newDataList.Find(o => o.Id == dic[mapData.Id]);
                                            if (curNewData != null && DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, dicUnits[item.Id], out var curElement))
                                            {
                                                MapSpecialProcessInPasting(ref curElement, curNewData);
                                            }
                                            //增加迁入地图巴关联
                                            var newDataRel = new DataRelation()
                                            {
                                                SourceId = dic[mapData.Id],
                                                TargetId = dicUnits[item.Id]
                                            };
                                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, newDataRel);
                                        }
                                    }
                                    else
                                    {
                                        //增加迁入地图的关联
                                        var newDataRel = new DataRelation()
                                        {
                                            SourceId = mapData.Id,
                                            TargetId = dicUnits[item.Id]
                                        };
                                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, newDataRel);
                                    }
                                    
                                }
                            }

                            // A BusinessID mark naming a copied item is pointed at that item's
                            // copy in the new element.
                            if (item.Mark.ContainsKey("BusinessID") && dic.ContainsKey(item.Mark["BusinessID"]) &&
                                DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork,
                                    dicUnits[item.Id], out var elementItem))
                            {
                                elementItem.Mark["BusinessID"] = dic[item.Mark["BusinessID"]];
                            }
                        }

                        // Unlike AddMapsetModelNode, this path places the map under curEntityId
                        // and sets no SortIndex or Mark.
                        ProductTreeServiceProxyer.Instance().AddTreeNode(NewMapData, TreeOperate.Insert);
                        par = ExtendMethodService.FindNodeBy(DataSource, NewMapData.Id);
                        rootDatas.Add(NewMapData);
                    }
                }
                else
                {
                    // Items with no copy, such as ones the filter skipped, are not placed, but
                    // their descendants are still walked with a null parent.
                    if (dic.TryGetValue(data.Id, out string val))
                    {
                        DataItem newData = newDataList.Find(o => o.Id == val);
                        newData.OwnerId = curEntityId;
                        newData.Value = newData.GetCopyName();
                        DataSpecialProcessInPasting(ref newData);
                        DataStorageService.Instance().AddNonNewData(newData, owner.Id);
                        rootDatas.Add(newData);
                        // Top-level relations wait in relationList like nested ones.
                        if (newData.GetDataType() == EnumDataType.Relation)
                        {
                            relationList.Add(newData);
                            refreshDatas.Add(newData);
                        }
                        else
                        {
                            if (newData.SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId(), false, false) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, newData.OwnerId, out var uboundData))
                            {
                                refreshDatas.Add(uboundData);
                            }
                            ProductTreeServiceProxyer.Instance().AddTreeNode(newData, TreeOperate.Insert);
                            par = ExtendMethodService.FindNodeBy(DataSource, newData.Id) ?? new MTreeNodeEntity() { DataId = newData.Id };
                        }
                    }
                }
                action.Invoke(data.Id, par, copyDataItems);
            }

            
            //添加完子元素后才处理关系
            foreach (var relation in relationList)
            {
                // Each relation is inserted before its queued children so they have a node to
                // attach to.
                ProductTreeServiceProxyer.Instance().AddTreeNode(relation, TreeOperate.Insert);
                // relChild and dic are passed here as dic and dics respectively.
                RecursiveAddChildNodesForRelation(relChild,relation,dic,copyDataItems,newDataList);
            }
            
            //刷新上层数据
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(refreshDatas.ToArray());
        }
        catch (Exception ex)
        {
            Log.Error(string.Empty,ex);
        }
    }
    
    /// <summary>
    /// 处理逻辑到树上
    /// </summary>
    /// <param name="dic"></param>
    /// <param name="relation"></param>
    /// <param name="dics"></param>
    /// <param name="copyDataItems"></param>
    /// <param name="newDataList"></param>
    private static void RecursiveAddChildNodesForRelation(Dictionary<string, List<DataItem>> dic,DataItem relation,
        Dictionary<string, string> dics, List<DataItem> copyDataItems, List<DataItem> newDataList)
    {
        // Attaches the items queued under relation.Id and recurses on each, so items queued under
        // them follow. Nothing is attached when no package owns the relation.
        if (dic.TryGetValue(relation.Id, out var dataItems))
        {
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork,relation.Id,out var model))
            {
                foreach (var item in dataItems)
                {
                    // A queued original map set is copied under the relation; its node is looked
                    // up in a fresh collection built from the "Central" tree list.
                    if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, item.Id, out var mapSetModel))
                    {
                        AddMapsetModelNode(mapSetModel, relation, model.Id, dics, copyDataItems,newDataList,new ObservableCollection<MTreeNodeEntity>(ProductTreeServiceProxyer.Instance().GetTreeListDataSource("Central")));
                    }
                    else
                    {
                        // Other queued items are the copies themselves: they take the relation as
                        // owner and are stored with AddNewData in the relation's package.
                        item.OwnerId = relation.Id;
                        DataStorageService.Instance().AddNewData(item, model.Id);
                        ProductTreeServiceProxyer.Instance().AddTreeNode(item, TreeOperate.Insert);
                    }
                    // Recursing with the queued item as key picks up the items queued under its
                    // id.
                    RecursiveAddChildNodesForRelation(dic,item,dics,copyDataItems,newDataList);
                }
            }
            
        }
    }
    
    /// <summary>
    /// 添加图集及相关联私有单元
    /// </summary>
    /// <param name="mapSetModel"></param>
    /// <param name="owner"></param>
    /// <param name="pkgId"></param>
    /// <param name="dic"></param>
    /// <param name="DataSource"></param>
    /// <returns></returns>
    static MTreeNodeEntity AddMapsetModelNode(MapSetModel mapSetModel, DataItem owner, string pkgId, Dictionary<string, string> dic, List<DataItem> copyDataItems, List<DataItem> newDataList, ObservableCollection<MTreeNodeEntity> DataSource)
    {
        // Copies a map set under owner into package pkgId and returns its node from DataSource, or
        // null when none matches. dicUnits maps each original element id to its copy's id, and the
        // copy reuses the id dic reserved for the map set.
        Dictionary<string, string> dicUnits = new Dictionary<string, string>();
        var NewMapData = mapSetModel.CopyNew( owner.Id, ref dicUnits, dic.GetValueOrEmpty(mapSetModel.Id)); 
        NewMapData.Replace(dicUnits);
        // The copy gets the workspace's next sort index and the source map set's Mark.
        DataExtends.TryGetIncrementIndex(SingleApp.Instance().CurrentWork, out int index);
        NewMapData.SortIndex = index;
        NewMapData.OwnerId = owner.Id;
        NewMapData.Value = NewMapData.GetCopyName(); 
        NewMapData.Mark = mapSetModel.Mark;
        DataExtends.AddNew(SingleApp.Instance().CurrentWork, pkgId, NewMapData);
        foreach (var item in mapSetModel.ElementModels.Values)
        {
            // Elements are linked as in the top-level map branch of PasteDataByCopy: the first
            // relation targeting an element picks its source.
            if (dicUnits.ContainsKey(item.Id) && DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, item.Id, out var rels))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rels[0].SourceId,out var mapData))
                {
                    if (copyDataItems.Exists(o => o.Id == mapData.Id))
                    {
                        if (dic.ContainsKey(mapData.Id))
                        {
                            var curNewData = newDataList.Find(o => o.Id == dic[mapData.Id]);
                            if (curNewData != null && DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, dicUnits[item.Id], out var curElement))
                            {
                                MapSpecialProcessInPasting(ref curElement, curNewData);
                            }
                            //增加迁入地图巴关联
                            var newDataRel = new DataRelation()
                            {
                                SourceId = dic[mapData.Id],
                                TargetId = dicUnits[item.Id]
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, pkgId, newDataRel);
                        }
                    }
                    else
                    {
                        //增加迁入地图的关联
                        var newDataRel = new DataRelation()
                        {
                            SourceId = mapData.Id,
                            TargetId = dicUnits[item.Id]
                        };
                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, pkgId, newDataRel);
                    }
                    
                }
            }

            if (item.Mark.ContainsKey("BusinessID") && dic.ContainsKey(item.Mark["BusinessID"]) &&
                DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork,
                    dicUnits[item.Id], out var elementItem))
            {
                elementItem.Mark["BusinessID"] = dic[item.Mark["BusinessID"]];
            }
        }

        ProductTreeServiceProxyer.Instance().AddTreeNode(NewMapData, TreeOperate.Insert);
        return ExtendMethodService.FindNodeBy(DataSource, NewMapData.Id);
    }

    /// <summary>
    /// 如果该数据配置的属性方案是依赖性的则返回true(作为复制的特殊处理步骤使用)
    /// </summary>
    /// <param name="dataItem">待处理的数据</param>
    /// <param name="dataProperty">待处理数据的属性方案</param>
    /// <param name="newValue">返回的数据</param>
    /// <returns></returns>
    private static bool IsRequiredSpecialProcessInPasting(DataItem dataItem, DataProperty dataProperty, out string newValue)
    {
        // True only for items derived from AbstractRequirement whose property schema is named
        // "id"; newValue is then a fresh number from ElementNumberingService for the item's owner,
        // otherwise an empty string.
        newValue = string.Empty;
        if (dataItem.SchemaId.IsGeneralizationFrom("AbstractRequirement".ToSchemaId(),false,false)
            && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataProperty.SchemaId, out var schema)
            && schema.Name == "id")
        {
            newValue = ElementNumberingService.Instance().GetUniqueNumber(dataItem.OwnerId, null);
            return true;
        }
        return false;
    }
    /// <summary>
    /// 数据粘贴特殊处理方案
    /// </summary>
    /// <param name="dataItem"></param>
    private static void DataSpecialProcessInPasting(ref DataItem dataItem)
    {
        // Requirement-derived items get an id one above the largest found: ids 3, 7 and 5 raise
        // maxId to 4, then 8, skip 5, and give "8". A lookup with no ids gives "1". This runs
        // after IsRequiredSpecialProcessInPasting, so its value wins for an item matching both
        // checks.
        if (dataItem.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId(),false,false))
        {
            var maxId = 1;
            if (DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork, new string[]{}, out var dataItems, true))
            {
                foreach (var item in dataItems)
                {
                    if(item.TryGetDataProperty("id",out var data) && data.Value.StringToInt() >= maxId){
                        maxId = data.Value.StringToInt() + 1;
                    }
                }

                dataItem.TrySetDataPropertyValue("id", maxId.ToString());
            }
        }
    }
    /// <summary>
    /// 图集元素特殊处理方案
    /// </summary>
    /// <param name="element"></param>
    /// <param name="data"></param>
    private static void MapSpecialProcessInPasting(ref ElementItem element,DataItem data)
    {
    }

    /// <summary>
    /// 判断复制源 是否允许粘贴到 目标对象
    /// </summary>
    /// <param name="target"></param>
    /// <param name="copyData"></param>
    /// <returns></returns>
    public static bool IsAllowPasteBy(DataItem target, DataItem copyData)
    {
        return true;
    }

    #endregion

    #region --- 结构树添加数据 ---

    /// <summary>
    /// 获取父节点并在父节点下添加指定类型的虚拟节点(结构图)
    /// </summary>
    /// <param name="DataSource"></param>
    /// <param name="model"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static bool GetAndCreateParentNode(List<MTreeNodeEntity> DataSource, DataItem model,
        out MTreeNodeEntity parent)
    {
        // Finds where model belongs in a flat list: the first node whose DataId is model.OwnerId.
        // For relations and TaggedValue-derived items it is instead a "关系" or "超链接" group under
        // that node, inserted at index 0 when missing. Returns false for a null or empty list, a
        // null model, or an owner with no node.
        parent = null;
        if (DataSource == null || DataSource.Count < 1 || model == null)
        {
            return false;
        }

        MTreeNodeEntity curNode = null;
        MTreeNodeEntity ownerNode = DataSource.Find(o => o.DataId == model.OwnerId);

        //ownerid未在树上则返回
        if (ownerNode == null)
        {
            parent = null;
            return false;
        }

        parent = ownerNode;
        //特殊节点
        if (model.GetDataType() == EnumDataType.Relation)
        {
            // The existence check matches any child with that name, but the lookup also needs
            // VirtualNode, so a non-virtual child named "关系" leaves parent null and the result
            // false.
            if (!DataSource.Exists(o => o.Pid == ownerNode.Id && o.Name == "关系"))
            {
                curNode = CreateVirtualNode("关系", ownerNode.Id);
                DataSource.Insert(0, curNode);
                parent = curNode;
            }
            else
            {
                parent = DataSource.Find(o => o.Pid == ownerNode.Id && o.VirtualNode && o.Name == "关系");
            }
        }
        else if(model.SchemaId.IsGeneralizationFrom("TaggedValue".ToSchemaId(),false,false))
        {
            if (!DataSource.Exists(o => o.Pid == ownerNode.Id && o.Name == "超链接"))
            {
                curNode = CreateVirtualNode("超链接", ownerNode.Id);
                DataSource.Insert(0, curNode);
                parent = curNode;
            }
            else
            {
                parent = DataSource.Find(o => o.Pid == ownerNode.Id && o.VirtualNode && o.Name == "超链接");
            }
        }

        if (parent==null)
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// 获取父节点并在父节点下添加指定类型的虚拟节点(结构图)
    /// </summary>
    /// <param name="curNode"></param>
    /// <param name="model"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static bool GetParentNodeInStructure(MTreeNodeEntity curNode, DataItem model,
        out MTreeNodeEntity parent)
    {
        // Searches only curNode's direct SubNodes. When the owner is a map set, the parent is the
        // sub-node for the map set's owner: element E in map M owned by class C gets the node
        // whose DataId is C. No match gives false.
        parent = null;
        MTreeNodeEntity curNode1 = null;
        if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, model.OwnerId, out var ownerData))
        {
            //备注:如果当前元素存在于父级图集中则需要建立虚拟节点关系，其他情况都不需要建立虚拟节点关系
            var node = curNode.SubNodes.FirstOrDefault(o => o.DataId == ownerData.OwnerId);
            if (node != null)
            {
                parent = node;
                return true;
            }
        }
        else
        {
            curNode1 = curNode.SubNodes.FirstOrDefault(o => o.DataId == model.OwnerId);
            if (curNode1 == null)
            {
                parent = null;
                return false;
            }

            parent = curNode1;
        }

        if (parent == null)
        {
            return false;
        }
        return true;
    }

    [Obsolete]
    /// <summary>
    /// 获取父节点并在父节点下添加指定类型的虚拟节点
    /// </summary>
    /// <param name="DataSource"></param>
    /// <param name="model"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static bool TryGetParentNode(List<MTreeNodeEntity> DataSource, DataItem model,
        out MTreeNodeEntity parent)
    {
        // Same search as GetAndCreateParentNode, except links are detected by EnumDataType.Link
        // rather than the TaggedValue schema. The result is true once an owner node is found,
        // whatever parent ends up as.
        parent = null;
        if (DataSource == null || DataSource.Count < 1 || model == null)
        {
            return false;
        }

        MTreeNodeEntity curNode = null;
        MTreeNodeEntity ownerNode = DataSource.Find(o => o.DataId == model.OwnerId);
        //ownerid未在树上则返回
        if (ownerNode == null)
        {
            parent = null;
            return false;
        }

        //特殊节点
        if (model.GetDataType() == EnumDataType.Relation)
        {
            if (!DataSource.Exists(o => o.Pid == ownerNode.Id && o.Name == "关系"))
            {
                curNode = CreateVirtualNode("关系", ownerNode.Id);
                DataSource.Insert(0, curNode);
                parent = curNode;
            }
            else
            {
                parent = DataSource.Find(o => o.Pid == ownerNode.Id && o.VirtualNode && o.Name == "关系");
            }
        }
        else if (model.GetDataType() == EnumDataType.Link)
        {
            if (!DataSource.Exists(o => o.Pid == ownerNode.Id && o.Name == "超链接"))
            {
                curNode = CreateVirtualNode("超链接", ownerNode.Id);
                DataSource.Insert(0, curNode);
                parent = curNode;
            }
            else
            {
                parent = DataSource.Find(o => o.Pid == ownerNode.Id && o.VirtualNode && o.Name == "超链接");
            }
        }
        else
        {
            parent = ownerNode;
        }

        return true;
    }
    
    public static bool TryGetParentNode(MTreeNodeEntity curNode, DataItem model,
        out MTreeNodeEntity parent)
    {
        // Works on a nested tree: model must be owned directly by curNode's data item, otherwise
        // false. A missing relation or link group is inserted at index 0 of curNode.SubNodes;
        // other items take curNode itself.
        parent = null;
        MTreeNodeEntity curNode1 = null;

        if (curNode == null)
        {
            return false;
        }
        if (model.OwnerId != curNode.DataId)
        {
            return false;
        }
        //特殊节点
        if (model.GetDataType() == EnumDataType.Relation)
        {
            //备注：关系合并到上一级，只添加一个，顺序管理
            var node = curNode.SubNodes.FirstOrDefault(o => o.Pid == curNode.Id && o.Name == "关系");
            if (node == null)
            {
                curNode1 = CreateVirtualNode("关系", curNode.Id);
                curNode.SubNodes.Insert(0, curNode1);
                parent = curNode1;
            }
            else
            {
                parent = node;
            }
        }
        else if (model.GetDataType() == EnumDataType.Link)
        {
            var node = curNode.SubNodes.FirstOrDefault(o => o.Pid == curNode.Id && o.Name == "超链接");

            if (node == null)
            {
                curNode1 = CreateVirtualNode("超链接", curNode.Id);
                curNode.SubNodes.Insert(0, curNode1);
                parent = curNode1;
            }
            else
            {
                parent = node;
            }
        }
        else
        {
            parent = curNode;
        }

        return true;
    }
    
    #endregion
    
    #region --- 其它 ---

    /// <summary>
    /// 获取模板视图数据模型名称
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    public static string GetIncrementName(DataItem dataItem)
    {
        //计算类型名称(类型中文名)
        string strName = string.Empty;

        // The caption comes from the customization item, else the custom diagram, else stays
        // empty, which yields bare numbers.
        string strValue = string.Empty;
        if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId,
                out var schema))
        {
            strValue = schema.Caption;
        }
        else
        {
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId,
                    out var diagram))
            {
                strValue = diagram.Caption;
            }
        }

        string strOwnerId = dataItem.OwnerId;
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, strOwnerId, out var owner))
        {
            // Picks the first free number among siblings of the same schema: caption "Block" with
            // same-schema siblings "Block1" and "Block2" gives "Block3"; a "Block1" of another
            // schema does not count.
            int index = 1;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, strOwnerId,
                    out var lst))
            {
                strName = $"{strValue}{index++}";
                while (lst.ToList().Exists(o => o.Value == strName && o.SchemaId == dataItem.SchemaId))
                {
                    strName = $"{strValue}{index++}";
                }

                return strName;
            }
            // If the owner's children cannot be read, the number is 1.
            return $"{strValue}{index}";
        }

        // When the owner is not a data item, the current Value is returned unchanged.
        return dataItem.Value;
    }
    /// <summary>
    /// 获取数据模型名称(不带模型数量，结构图)
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    public static string GetIncrementNameBaseCaption(DataItem dataItem)
    {
        // Uses the item's own Value as the base and checks sibling names of any schema: "Part"
        // with siblings "Part1" and "Part3" gives "Part2".
        int index = 1;
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.OwnerId,
                out var lst))
        {
            string strName = $"{dataItem.Value}{index++}";
            while (lst.ToList().Exists(o => o.Value == strName))
            {
                strName = $"{dataItem.Value}{index++}";
            }

            return strName;
        }
        else
        {
            return $"{dataItem.Value}{index}";
        }
    }
    /// <summary>
    ///  获取父节点并在父节点下添加指定类型的虚拟节点(需要添加节点的架构图)
    /// </summary>
    /// <param name="DataSource"></param>
    /// <param name="model"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static bool GetAndCreateParentNodeOfDiagramTree(List<MTreeNodeEntity> DataSource, DataItem model,string rootId,
        out MTreeNodeEntity parent)
    {
        // Only custom-diagram schemas get a parent. It is the first virtual node anywhere in the
        // list bearing the diagram caption, or else a new package node under rootId named by
        // GetModelCaption(true). For other schemas parent stays null while the result is true, so
        // callers must check parent.
        parent = null;
        if (DataSource == null || DataSource.Count < 1 || model == null)
        {
            return false;
        }

        //特殊节点
        if (MetaDiagramExtend.TryGetCustomDiagram (SingleApp.Instance().CurrentWork, model.SchemaId,out var diagram))
        {
            var node = DataSource.Find(o => o.Name == diagram.Caption && o.VirtualNode);
            if (node == null)
            {
                node = CreateVirtualPackageNode(model.GetModelCaption(true),rootId);
                DataSource.TryAdd(node);
            }
            parent = node;
        }

        return true;
    }

    /// <summary>
    /// 按层级查询数据
    /// </summary>
    /// <param name="lst"></param>
    public static List<DataItem> GetDatasetByHierarchicalSort(List<DataItem> lst)
    {
        // Orders items depth first: each root, meaning an item whose owner is not in lst, is
        // followed by its descendants before the next root. Siblings are sorted by
        // DataItemCompare. Roots A and E, with A owning B and C and B owning D, give A, B, D, C, E
        // under that order. Items in an ownership cycle inside lst are never reached.
        List<DataItem> result = new List<DataItem>();
        Action<DataItem> action = null;
        action = (dataItem) =>
        {
            var datas = lst.FindAll(o => o.OwnerId == dataItem.Id);
            datas.Sort(new DataItemCompare());
            foreach (var data in datas)
            {
                result.Add(data);
                action.Invoke(data);
            }
        };
        var unnamedgroups = lst.FindAll(o => !lst.Exists(a => a.Id == o.OwnerId));
        unnamedgroups.Sort(new DataItemCompare());
        foreach (var unnamed in unnamedgroups)
        {
            result.Add(unnamed);
            action.Invoke(unnamed);
        }

        return result;
    }

    #endregion
}
