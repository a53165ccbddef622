/*
 * Keeps the central model tree in step with the model data. DataItem add, modify, delete, undo,
 * move and drag requests become changes on two node sets: the visible hierarchy in DataSource, and
 * the flat AllDataSource list, which also holds entries for branches that have never been loaded.
 * Children are loaded lazily. A node that still holds a placeholder child is filled by
 * AutoAddChildNodes, which clones matching AllDataSource entries, styles them and gives each its
 * own placeholder when it owns entries. Locating a node, whether from search selection or
 * FixPositionTreeNode, walks owner ids through AllDataSource and expands ancestors top-down until
 * the target exists in the visible tree. After each change, the other views are notified through
 * the sync, property, validation and main-view services. The move-up and move-down flags are
 * recomputed whenever the focused node changes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Interface;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property;
using PropertyValueTrigger = GARVELIO.MelveRel.Property.PropertyValueTrigger;

namespace GARVELIO.MelveRel.Tree.ViewModels;

/// <summary>
/// The central tree view model. Most members override BaseTree and combine its lookups with
/// AllDataSource. When FindNodeBy returns null for a data id, the code falls back to the
/// AllDataSource entries with that DataId and works on those instead of a shown node.
/// </summary>
public class CentralTreeViewModel : BaseTree
{
    #region Fields

    /// <summary>
    /// These are backing fields for the reactive properties below. Each is written only through
    /// RaiseAndSetIfChanged, so bound views receive change notifications.
    /// </summary>
    private string searchText;
    private bool isHave;
    private bool isMoveUp;
    private bool isMoveDown;
    private MTreeNodeEntity selectedEntity;

    #endregion

    /// <summary>
    /// 中央树Key
    /// </summary>
    public override string CurrentTreeKey => "Central";

    #region JumpTo & Search

    /// <summary>
    /// All six commands are created in the constructor. The collapse and move commands call
    /// inherited methods. The two bool commands pass their argument to ShowAuxiliaryResource and
    /// SetTreeNodeStereotype.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CollapseAllCommand { get; set; }

    public ReactiveCommand<Unit, Unit> CollapseFocuseCommand { get; set; }

    public ReactiveCommand<Unit, Unit> MoveUpFocuseCommand { get; set; }

    public ReactiveCommand<Unit, Unit> MoveDownFocuseCommand { get; set; }

    public ReactiveCommand<bool, Unit> ShowAuxiliaryCommand { get; set; }

    public ReactiveCommand<bool, Unit> ShowStereotypeCommand { get; set; }

    /// <summary>
    /// 构造函数
    /// </summary>
    public CentralTreeViewModel()
        : base()
    {
        // WhenAnyValue also emits the current value when the subscription is made, so both flags
        // are computed once at construction and then again on every focus change. The two checks
        // are separate subscriptions and do not depend on each other.
        this.WhenAnyValue(x => x.FocusedNodeEntity).Subscribe(_ => { IsAllowMoveUp(); });

        this.WhenAnyValue(x => x.FocusedNodeEntity).Subscribe(_ => { IsAllowMoveDown(); });

        // The three collections are created before any command can run. OnSearchResult and the
        // node operations read them without null checks.
        SearchResults = new ObservableCollection<MTreeNodeEntity>();
        DataSource = new ObservableCollection<MTreeNodeEntity>();
        AllDataSource = new List<MTreeNodeEntity>();
        
        // 初始化命令
        CollapseAllCommand = ReactiveCommand.Create(CollapseAll);
        CollapseFocuseCommand = ReactiveCommand.Create(CollapseFocuse);
        ShowAuxiliaryCommand = ReactiveCommand.Create<bool>(ShowAuxiliaryResource);
        ShowStereotypeCommand = ReactiveCommand.Create<bool>(SetTreeNodeStereotype);
        MoveUpFocuseCommand = ReactiveCommand.Create(MoveUpNode);
        MoveDownFocuseCommand = ReactiveCommand.Create(MoveDownNode);
    }

    /// <summary>
    /// 搜索文本
    /// </summary>
    public string SearchText
    {
        // The setter calls OnSearchResult outside RaiseAndSetIfChanged's change test, so every
        // assignment reruns the search, even one that repeats the same text.
        get => searchText;
        set
        {
            this.RaiseAndSetIfChanged(ref searchText, value);
            OnSearchResult();
        }
    }

    /// <summary>
    /// 是否有搜索结果
    /// </summary>
    public bool IsHaveResult
    {
        get => isHave;
        set => this.RaiseAndSetIfChanged(ref isHave, value);
    }

    /// <summary>
    /// 上移命令可用
    /// </summary>
    public bool MoveUpEnabled
    {
        get => isMoveUp;
        set => this.RaiseAndSetIfChanged(ref isMoveUp, value);
    }

    /// <summary>
    /// 下移命令可用
    /// </summary>
    public bool MoveDownEnabled
    {
        get => isMoveDown;
        set => this.RaiseAndSetIfChanged(ref isMoveDown, value);
    }

    /// <summary>
    /// 定位节点元素
    /// </summary>
    public MTreeNodeEntity SelectedEntity
    {
        get => selectedEntity;
        set
        {
            // Choosing a search result locates its data id in the tree and then clears
            // IsHaveResult, which the search list visibility follows.
            this.RaiseAndSetIfChanged(ref selectedEntity, value);
            FixPositionTreeNode(value?.DataId, "");
            IsHaveResult = false;
        }
    }

    /// <summary>
    /// 搜索结果集
    /// </summary>
    public ObservableCollection<MTreeNodeEntity> SearchResults { get; set; }

    private void OnSearchResult()
    {
        // Results are cleared first, so an empty query leaves an empty list. Only space characters
        // are trimmed here. For example, "   " counts as empty and returns early, while a query
        // made only of tabs still runs the match.
        SearchResults.Clear();
        if (string.IsNullOrEmpty(SearchText.Trim(' ')))
        {
            IsHaveResult = false;
            return;
        }
        
        // This is a case-insensitive substring match over AllDataSource, so elements in collapsed
        // or never-loaded branches are found too. For example, "blo" matches both "Block1" and
        // "SubBlock".
        List<MTreeNodeEntity> list = AllDataSource.FindAll(item => item.Name.IndexOf(SearchText ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0);
        
        // IsHaveResult is true only when at least one name matched. With no match, the list stays
        // empty and the flag is false.
        if (list.Count > 0)
        {
            SearchResults.AddRange(list);
            IsHaveResult = true;
        }
        else
        {
            SearchResults.AddRange(list);
            IsHaveResult = false;
        }
    }

    #endregion

    #region Node Operator

    /// <summary>
    /// 添加（新增）树节点
    /// </summary>
    /// <param name="data">数据模型</param>
    /// <param name="operate">操作源类型</param>
    /// <returns>操作成功与否</returns>
    public override bool AddTreeNode(DataItem data, TreeOperate operate)
    {
        // There are three paths. In the first, the owner is shown and TryGetParentNode resolves a
        // parent. In the second, the owner is shown but no parent resolves. In the third, the
        // owner is not shown at all. Only the first path puts a node into the visible tree. The
        // other two record it in AllDataSource, and AutoAddChildNodes picks it up when an
        // ancestor's branch is loaded, because it gathers children by OwnerId.
        MTreeNodeEntity ownerNode = FindNodeBy(data.OwnerId);
        if (ownerNode is not null)
        {
            if (TreeOperateService.TryGetParentNode(ownerNode, data, out MTreeNodeEntity parentNode))
            {
                // If a child with this DataId already sits under the resolved parent, the method
                // returns false with no side effects. This is the only path that returns false.
                if (parentNode.SubNodes.Any(o => o.DataId == data.Id))
                {
                    return false;
                }

                // A Refresh does not pass the DataItem through AddElementItem. Every other operate
                // value does, on all three paths.
                if (operate != TreeOperate.Refresh)
                {
                    data.AddElementItem();
                }

                // Placeholder children are expanded into real ones before the new node is added.
                // If a placeholder stayed beside the new node, the next AutoAddChildNodes call
                // would clear SubNodes and rebuild them only from AllDataSource.
                if (!IsLoadedChildNdoes(parentNode))
                {
                    AutoAddChildNodes(parentNode);
                }

                MTreeNodeEntity curNode = data.ParseToNode(parentNode.Id);
                parentNode.SubNodes.TryAdd(curNode);
                UpdateAllDataSource(curNode, UpdateKind.Add);
                // Relationships are never focused. Other nodes are focused and located only while
                // TreeViewState allows focusing.
                if (TreeViewState.IsAllowFocused && data.GetDataType() != EnumDataType.Relationship)
                {
                    FocusedNodeEntity = curNode;
                    FixPositionTreeNode(curNode.DataId, "");
                }
                // Loading a profile skips the tree sync broadcast. All other operations send
                // SyncType.AddTree.
                if (operate != TreeOperate.LoadProfile)
                {
                    DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.AddTree);
                }
                // Elements whose schema generalizes from Diagram open their form at once. This
                // does not happen while a layout or a profile is loading.
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram"), false, false)
                    && operate != TreeOperate.LoadLayout
                    && operate != TreeOperate.LoadProfile)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(data, true);
                }
                // RefreshTreeNodeStyle runs only on this path, where a node was actually placed
                // under a shown parent.
                RefreshTreeNodeStyle(data);
            }
            else
            {
                // The owner is shown, but TryGetParentNode found no parent, so only AllDataSource
                // receives the node. The sync and diagram-opening rules match the first path.
                if (operate != TreeOperate.Refresh)
                {
                    data.AddElementItem();
                }
                var curNode = data.ParseToNode();
                AllDataSource.TryAddNode(curNode);
                if (operate != TreeOperate.LoadProfile)
                {
                    DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.AddTree);
                }
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram"), false, false)
                                    && operate != TreeOperate.LoadLayout
                                    && operate != TreeOperate.LoadProfile)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(data, true);
                }
            }
        }
        else
        {
            // The owner is not in the visible tree. The bookkeeping is the same as the previous
            // branch, and the node appears once an ancestor's children are loaded.
            if (operate != TreeOperate.Refresh)
            {
                data.AddElementItem();
            }
            var curNode = data.ParseToNode();
            AllDataSource.TryAddNode(curNode);
            if (operate != TreeOperate.LoadProfile)
            {
                DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.AddTree);
            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram"), false, false)
                                && operate != TreeOperate.LoadLayout
                                && operate != TreeOperate.LoadProfile)
            {
                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(data, true);
            }
        }
        return true;
    }

    /// <summary>
    /// 批量添加树节点
    /// </summary>
    /// <param name="models">数据模型集合</param>
    /// <param name="operate">添加树节点类型</param>
    /// <returns></returns>
    public override bool AddTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.None)
    {
        // This local function works depth-first. It adds every model owned by ownerId and then
        // recurses with that model's Id, so an owner is always placed before its children. The
        // recursion also runs when the DataItem is not found in CurrentWork, so descendants listed
        // in models are still visited.
        void action(string ownerId)
        {
            // 添加所有权者相同的Element
            foreach (var item in models.FindAll(o => o.OwnerId == ownerId))
            {
                // 根据数据模型Id从CurrentWork中取数据对象            
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Id, out DataItem curData))
                {
                    // The owner is looked up again for each item, so a node placed earlier in this
                    // same pass can act as the parent of a later one.
                    if (TreeOperateService.TryGetParentNode(FindNodeBy(curData.OwnerId), curData, out MTreeNodeEntity parentNode))
                    {

                        // Under a non-virtual parent, the DataItem in CurrentWork has its OwnerId
                        // set to that parent's DataId, so the model matches the node it is shown
                        // under. Under a virtual parent, OwnerId is left unchanged.
                        if (!parentNode.VirtualNode && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curData.Id, out DataItem needSaveDate))
                        {
                            needSaveDate.OwnerId = parentNode.DataId;
                            curData = needSaveDate;
                        }
                        MTreeNodeEntity curNode = curData.ParseToNode(parentNode.Id);
                        // Batch-added nodes start collapsed. The parent's placeholder is replaced
                        // before the add, for the same reason as in AddTreeNode.
                        curNode.IsExpanded = false;
                        if (!IsLoadedChildNdoes(parentNode))
                        {
                            AutoAddChildNodes(parentNode);
                        }
                        parentNode.SubNodes.TryAdd(curNode);
                        AllDataSource.TryAddNode(curNode);
                    }
                    else
                    {
                        var curNode = curData.ParseToNode();
                        AllDataSource.TryAddNode(curNode);
                    }
                }
                action(item.Id);
            }
        }

        // 从DataItems选取其所有权者不在集合中的DataItem，先添加其自身，再以其Id为所有权者向下添加
        foreach (var item in models.Where(o => models.FindAll(i => i.Id == o.OwnerId).Count() < 1).ToList())
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Id, out DataItem rootData))
            {
                if (TreeOperateService.TryGetParentNode(FindNodeBy(rootData.OwnerId), rootData, out MTreeNodeEntity rootParent))
                {
                    if (!rootParent.VirtualNode && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rootData.Id, out DataItem needSaveRoot))
                    {
                        needSaveRoot.OwnerId = rootParent.DataId;
                        rootData = needSaveRoot;
                    }
                    MTreeNodeEntity rootNode = rootData.ParseToNode(rootParent.Id);
                    rootNode.IsExpanded = false;
                    if (!IsLoadedChildNdoes(rootParent))
                    {
                        AutoAddChildNodes(rootParent);
                    }
                    rootParent.SubNodes.TryAdd(rootNode);
                    AllDataSource.TryAddNode(rootNode);
                }
                else
                {
                    var rootNode = rootData.ParseToNode();
                    AllDataSource.TryAddNode(rootNode);
                }
            }
            action(item.Id);
        }

        // The method returns true whatever was placed. Duplicates are passed to TryAdd and
        // TryAddNode rather than rejected here.
        return true;
    }

    /// <summary>
    /// 修改树节点
    /// </summary>
    /// <param name="data">数据模型</param>
    /// <returns></returns>
    public override bool ModifyTreeNode(DataItem data)
    {
        // When FindNodeBy finds the node, that node alone is renamed and may receive the lock
        // suffix. Otherwise, every AllDataSource entry with this DataId is renamed in the else
        // branch.
        MTreeNodeEntity curNode = FindNodeBy(data.Id);
        if (curNode is not null)
        {
            EnumDataType dataType = data.GetDataType();
            // Relationships take their relation caption. Every other type takes the node caption,
            // followed by any stereotype text that TryGetAssembleStereotypes supplies.
            if (dataType == EnumDataType.Relationship)
            {
                curNode.Name = data.GetRelationNodeCaption();
            }
            else
            {
                curNode.Name = data.GetCaptionOfNode();
                // For behaviors, data.Value becomes the new name of the single owned diagram of
                // the matching kind, as described at SyncBehaviorDiagramName.
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior"),false,false))
                {
                    SyncBehaviorDiagramName(data, data.Value);
                }
                if (TryGetAssembleStereotypes(data,out string stereotype))
                {
                    curNode.Name += stereotype;
                }
                // 与修改对象有关系的交互图\序列图同时也要更新名称     
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> relations))
                {
                    foreach (var item in relations)
                    {
                        // Captions of relations where data is the source, and then those where it
                        // is the target, are recomputed. Each one is written both to the shown
                        // node, if any, and to the AllDataSource entry.
                        string name = item.GetRelationNodeCaption();
                        MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                        if (relationNode is not null)
                        {
                            relationNode.Name = name;
                        }
                        MTreeNodeEntity node = AllDataSource.Find(o => o.DataId == item.Id);
                        if (node is not null)
                        {
                            node.Name = name;
                        }

                    }
                }
                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> subs))
                {
                    foreach (var item in subs)
                    {
                        string name = item.GetRelationNodeCaption();
                        MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                        if (relationNode is not null)
                        {
                            relationNode.Name = name;
                        }
                        MTreeNodeEntity node = AllDataSource.Find(o => o.DataId == item.Id);
                        if (node is not null)
                        {
                            node.Name = name;
                        }
                    }
                }
            }
            // ModifyElementItem and UpdateAllDataSource run before the lock suffix below is
            // appended to curNode.Name.
            data.ModifyElementItem();
            UpdateAllDataSource(curNode, UpdateKind.Modify);

            // 协同项目模式下设置树节点Name[传输]
            if (DataStorageService.Instance().ProjectMode == ProjectMode.Collaborative)
            {
                // In collaborative projects, a locked element shows its locker in brackets. For
                // example, "Block1" locked by "u1" becomes "Block1[u1]". A null AllLockingInfo or
                // no matching lock adds nothing.
                LockingInfo ci = CooperatingServiceProxyer.Instance().AllLockingInfo?.Find(o => o.LockDataId == curNode.DataId);
                if(ci is not null)
                {
                    curNode.Name = $"{curNode.Name}[{ci.Locker}]";
                }

            }
            DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.Modify);
            // Only Diagram, UCBehavior, EventBehavior and Package changes update the text of open
            // forms. All other types skip the switch.
            switch (dataType)
            {
                // 如果修改的是行为、包名称改变需要刷新Diagram名称
                case EnumDataType.Diagram:
                case EnumDataType.UCBehavior:
                case EnumDataType.EventBehavior:
                case EnumDataType.Package:
                    GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(data);
                    break;
            }
            // 属性集刷新校验结果树、属性窗口
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Update);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(data);
        }
        else
        {
            // The element is not in the visible tree. Each AllDataSource entry with this DataId is
            // renamed, so the name is correct when its branch loads. If there is no entry, the
            // loop does nothing, but the DataItem update and the notifications below still run.
            var nodes = AllDataSource.FindAll(o => o.DataId == data.Id);
            EnumDataType dataType = data.GetDataType();
            foreach (var node in nodes)
            {
                if (dataType == EnumDataType.Relationship)
                {
                    node.Name = data.GetRelationNodeCaption();
                }
                else
                {
                    node.Name = data.GetCaptionOfNode();
                    if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior"),false,false))
                    {
                        SyncBehaviorDiagramName(data, data.Value);
                    }
                    if (TryGetAssembleStereotypes(data, out string stereotype))
                    {
                        node.Name += stereotype;
                    }
                    // 与修改对象有关系的交互图\序列图同时也要更新名称     
                    if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> relations))
                    {
                        foreach (var item in relations)
                        {
                            string name = item.GetRelationNodeCaption();
                            MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                            if (relationNode is not null)
                            {
                                relationNode.Name = name;
                            }
                            MTreeNodeEntity n = AllDataSource.Find(o => o.DataId == item.Id);
                            if (n is not null)
                            {
                                n.Name = name;
                            }

                        }
                    }
                    if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> subs))
                    {
                        foreach (var item in subs)
                        {
                            string name = item.GetRelationNodeCaption();
                            MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                            if (relationNode is not null)
                            {
                                relationNode.Name = name;
                            }
                            MTreeNodeEntity n = AllDataSource.Find(o => o.DataId == item.Id);
                            if (n is not null)
                            {
                                n.Name = name;
                            }
                        }
                    }
                }
            }
            // Unlike the shown-node path, this path does not call UpdateAllDataSource and adds no
            // lock suffix.
            data.ModifyElementItem();
            DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.Modify);
            switch (dataType)
            {
                // 如果修改的是行为、包名称改变需要刷新Diagram名称
                case EnumDataType.Diagram:
                case EnumDataType.UCBehavior:
                case EnumDataType.EventBehavior:
                case EnumDataType.Package:
                    GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(data);
                    break;
            }
            // 属性集刷新校验结果树、属性窗口
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Update);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(data);
        }

        return true;
    }

    /// <summary>
    /// 撤回添加树节点
    /// </summary>
    /// <param name="data">撤回操作影响的对象</param>
    /// <returns></returns>
    public override bool RevokeAddTreeNode(DataItem data)
    {
        // This mirrors AddTreeNode for an undo, using the same three placement paths. It skips
        // AddElementItem and the expansion of the parent's placeholder, never opens a diagram
        // form, and calls RevokeTreeSyncRefresh instead of SyncRefresh.
        MTreeNodeEntity ownerNode = FindNodeBy(data.OwnerId);
        if (ownerNode is not null)
        {
            if (TreeOperateService.TryGetParentNode(ownerNode, data, out MTreeNodeEntity parentNode))
            {
                // As in AddTreeNode, a child already present under the parent makes the undo
                // return false without changes.
                if (parentNode.SubNodes.Any(o => o.DataId == data.Id))
                {
                    return false;
                }

                MTreeNodeEntity curNode = data.ParseToNode(parentNode.Id);
                parentNode.SubNodes.TryAdd(curNode);
                UpdateAllDataSource(curNode, UpdateKind.Add);
                if (TreeViewState.IsAllowFocused && data.GetDataType() != EnumDataType.Relationship)
                {
                    FocusedNodeEntity = curNode;
                    FixPositionTreeNode(curNode.DataId, "");
                }
                DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);

                RefreshTreeNodeStyle(data);
            }
            else
            {
                MTreeNodeEntity curNode = data.ParseToNode();
                AllDataSource.TryAddNode(curNode);
                DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);
            }
        }
        else
        {
            MTreeNodeEntity curNode = data.ParseToNode();
            AllDataSource.TryAddNode(curNode);
            DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);
        }
        return true;
    }

    /// <summary>
    /// 撤回修改树节点
    /// </summary>
    /// <param name="data">撤回操作影响的对象</param>
    /// <returns></returns>
    public override bool RevokeModifyTreeNode(DataItem data)
    {
        // This uses the same renaming as ModifyTreeNode, but without ModifyElementItem,
        // behavior-diagram renaming or the collaborative lock suffix. It reports through
        // RevokeTreeSyncRefresh.
        MTreeNodeEntity curNode = FindNodeBy(data.Id);
        if (curNode is not null)
        {
            EnumDataType mType = data.GetDataType();
            if (mType == EnumDataType.Relationship)
            {
                curNode.Name = data.GetRelationNodeCaption();
            }
            else
            {
                curNode.Name = data.GetCaptionOfNode();
                if (TryGetAssembleStereotypes(data, out string stereotype))
                {
                    curNode.Name += stereotype;
                }
                // 与修改对象有关系的交互图\序列图同时也要更新名称     
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> relations))
                {
                    foreach (var item in relations)
                    {
                        string name = item.GetRelationNodeCaption();
                        MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                        if (relationNode is not null)
                        {
                            relationNode.Name = name;
                        }
                        MTreeNodeEntity node = AllDataSource.Find(o => o.DataId == item.Id);
                        if (node is not null)
                        {
                            node.Name = name;
                        }

                    }
                }
                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> subs))
                {
                    foreach (var item in subs)
                    {
                        string name = item.GetRelationNodeCaption();
                        MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                        if (relationNode is not null)
                        {
                            relationNode.Name = name;
                        }
                        MTreeNodeEntity node = AllDataSource.Find(o => o.DataId == item.Id);
                        if (node is not null)
                        {
                            node.Name = name;
                        }
                    }
                }
            }            
            UpdateAllDataSource(curNode, UpdateKind.Modify);
            DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);
            switch (mType)
            {
                // 如果修改的是行为、包名称改变需要刷新Diagram名称
                case EnumDataType.Diagram:
                case EnumDataType.UCBehavior:
                case EnumDataType.EventBehavior:
                case EnumDataType.Package:
                    GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(data);
                    break;
            }
            // 属性集刷新校验结果树、属性窗口
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Update);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(data);
        }
        else
        {
            // The fallback path renames every AllDataSource entry with this DataId. It does not
            // call UpdateAllDataSource.
            var nodes = AllDataSource.FindAll(o => o.DataId == data.Id);
            EnumDataType dataType = data.GetDataType();
            foreach (var node in nodes)
            {
                if (dataType == EnumDataType.Relationship)
                {
                    node.Name = data.GetRelationNodeCaption();
                }
                else
                {
                    node.Name = data.GetCaptionOfNode();
                    if (TryGetAssembleStereotypes(data, out string stereotype))
                    {
                        node.Name += stereotype;
                    }
                    // 与修改对象有关系的交互图\序列图同时也要更新名称     
                    if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> relations))
                    {
                        foreach (var item in relations)
                        {
                            string name = item.GetRelationNodeCaption();
                            MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                            if (relationNode is not null)
                            {
                                relationNode.Name = name;
                            }
                            MTreeNodeEntity n = AllDataSource.Find(o => o.DataId == item.Id);
                            if (n is not null)
                            {
                                n.Name = name;
                            }

                        }
                    }
                    if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> subs))
                    {
                        foreach (var item in subs)
                        {
                            string name = item.GetRelationNodeCaption();
                            MTreeNodeEntity relationNode = FindNodeBy(item.Id);
                            if (relationNode is not null)
                            {
                                relationNode.Name = name;
                            }
                            MTreeNodeEntity n = AllDataSource.Find(o => o.DataId == item.Id);
                            if (n is not null)
                            {
                                n.Name = name;
                            }
                        }
                    }
                }                
            }            
            DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);
            switch (dataType)
            {
                // 如果修改的是行为、包名称改变需要刷新Diagram名称
                case EnumDataType.Diagram:
                case EnumDataType.UCBehavior:
                case EnumDataType.EventBehavior:
                case EnumDataType.Package:
                    GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(data);
                    break;
            }
            // 属性集刷新校验结果树、属性窗口
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Update);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(data);
        }
        return true;
    }

    /// <summary>
    /// 删除树节点
    /// </summary>
    /// <param name="data">数据模型</param>
    /// <param name="operate">删除节点的类型</param>
    /// <returns></returns>
    public override bool DeleteTreeNode(DataItem data,TreeOperate operate)
    {
        // The next node is looked up while the node to delete still exists. It becomes
        // FocusedNodeEntity at the end and may be null.
        MTreeNodeEntity needFocuseNode = FindNextNodeBy(data.Id);
        // Both lists start empty, are handed to TryRemoveNode, and are then read by
        // RefreshReference. refItems pairs an item with the items that refer to it, and any
        // referrer whose Id appears in refNodes is skipped.
        List<DataItem> refNodes = new();
        List<Tuple<DataItem, List<DataItem>>> refItems = new();
        TryRemoveNode(data, refNodes, refItems,operate);
        RefreshReference(refNodes, refItems);

        DataSyncRefreshService.Instance().SyncRefresh(data, SyncType.AddTree);

        // Deleting a diagram also closes its form.
        if (data.GetDataType() == EnumDataType.Diagram)
        {
            GlobalInterfaceController.Instance().MainViewOperate.CloseForm(data);
        }
        FocusedNodeEntity = needFocuseNode;
        return true;
    }

    /// <summary>
    /// 批量删除树节点
    /// </summary>
    /// <param name="models">数据模型集合</param>
    /// <returns></returns>
    public override bool DeleteTreeNodes(List<DataItem> models,TreeOperate treeOperate=TreeOperate.None)
    {
        // One pair of lists is shared by the whole batch, so RefreshReference runs once after all
        // removals. The batch path does not change the focus.
        List<DataItem> refNodes = new();
        List<Tuple<DataItem, List<DataItem>>> refItems = new();
        foreach (var item in models)
        {
            TryRemoveNode(item, refNodes, refItems,treeOperate);
            if (item.GetDataType() == EnumDataType.Diagram)
            {
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(item);
            }
        }
        RefreshReference(refNodes, refItems);
        return true;
    }
    #endregion

    /// <summary>
    /// 清空树节点
    /// </summary>
    public override void ClearTreeNode()
    {
        // Only the visible roots are cleared. AllDataSource keeps its entries, so IsExistTreeNode
        // and search still see them.
        DataSource.Clear();
    }

    /// <summary>
    /// 定位树节点
    /// </summary>
    /// <param name="dataId">节点数据Id</param>
    /// <returns></returns>
    public override bool FixPositionTreeNode(string dataId, string treeKey)
    {
        // The central tree is activated before anything is located. If the id string splits on ";"
        // into exactly one id, the single path is used. A string such as "a;b" yields two ids and
        // goes to FixMultiTreeNode.
        ActivatedTree(CurrentTreeKey);
        List<string> dIds = dataId.ToListBySplit(";").ToList();
        if (dIds.Count == 1)
        {
            FixSingleTreeNode(dataId);
        }
        else
        {
            FixMultiTreeNode(dIds);
        }
        return true;
    }

    /// <summary>
    /// 定位单节点
    /// </summary>
    /// <param name="dataId"></param>
    private void FixSingleTreeNode(string dataId)
    {
        // Fast path: the node is already shown, so it is focused and FindParentNodeBy is followed
        // up to the root, expanding each ancestor.
        var needFocusNode = FindNodeBy(dataId);
        if(needFocusNode is not null)
        {
            FocusedNodeEntity=needFocusNode;
            MTreeNodeEntity? parentNode = FindParentNodeBy(needFocusNode.Id);
            while (parentNode is not null) 
            {
                parentNode.IsExpanded = true;
                parentNode = FindParentNodeBy(parentNode.Id);                
            }
            return;
        }
        // Otherwise, the flat list tells how far the hidden owner chain reaches into the visible
        // tree. If the id is also absent there, nothing happens.
        MTreeNodeEntity findNode = AllDataSource.Find(o => o.DataId == dataId);
        if (findNode is not null)
        {
            // 如果是审查型模型树，需要判断隐藏资源是否被开启
            if(findNode.State==1 && !IsVisibleOfProfile())
            {
                // Auxiliary roots are inserted only when IsVisibleOfProfile reports that they are
                // absent, so repeated locating does not insert them twice.
                ShowAuxiliaryResource(true);
            }
            // This stack collects hidden owner ids from the target upwards. For example, with
            // shown root R and hidden chain R > P > Q > N, the target N pushes Q, then P, then R,
            // and the loop stops once FindNodeBy(R) succeeds.
            Stack<string> stack = new();
            MTreeNodeEntity? findNodeParent = FindNodeBy(findNode.OwnerId);
            if (findNodeParent is not null)
            {
                findNodeParent.IsExpanded = true;
                if (!IsLoadedChildNdoes(findNodeParent))
                {
                    AutoAddChildNodes(findNodeParent);
                }
            }
            // The loop ends when an owner is found in the visible tree or when the chain leaves
            // AllDataSource. In the second case, the ids pushed so far are still expanded where
            // possible.
            while (findNodeParent is null && findNode is not null)
            {
                stack.Push(findNode.OwnerId);
                findNode = AllDataSource.Find(o => o.DataId == findNode.OwnerId);
                if (findNode is not null)
                {
                    findNodeParent = FindNodeBy(findNode.DataId);
                }
            }
            // Pop returns the top-most owner first. Expanding and loading its children makes the
            // next owner exist for the following FindNodeBy. In the example, R loads P, P loads Q,
            // and Q loads N.
            while (stack.Count > 0)
            {
                MTreeNodeEntity? needFocus = FindNodeBy(stack.Pop());
                if (needFocus is not null)
                {
                    needFocus.IsExpanded = true;
                    if (!IsLoadedChildNdoes(needFocus))
                    {
                        AutoAddChildNodes(needFocus);
                    }
                }
            }

            // If the chain was complete, the target is now shown and is focused with its ancestors
            // expanded. If the chain was broken, FindNodeBy returns null and nothing is focused.
            needFocusNode = FindNodeBy(dataId);
            if(needFocusNode is not null)
            {
                FocusedNodeEntity = needFocusNode;
                MTreeNodeEntity? parentNode = FindParentNodeBy(needFocusNode.Id);
                while (parentNode is not null) 
                {
                    parentNode.IsExpanded = true;
                    parentNode = FindParentNodeBy(parentNode.Id);                
                }
            }
        }
    }

    /// <summary>
    /// Each id goes through the same procedure as FixSingleTreeNode, and the located nodes are
    /// gathered into entities. Ancestors are expanded, but FocusedNodeEntity is not set.
    /// </summary>
    private void FixMultiTreeNode(List<string> dataIds)
    {
        List<MTreeNodeEntity> entities = new();
        foreach(var dataId in dataIds)
        {
            var needFocusNode = FindNodeBy(dataId);
            if(needFocusNode is not null)
            {
                entities.Add(needFocusNode);
                MTreeNodeEntity? parentNode = FindParentNodeBy(needFocusNode.Id);
                while (parentNode is not null) 
                {
                    parentNode.IsExpanded = true;
                    parentNode = FindParentNodeBy(parentNode.Id);                
                }
                continue;
            }
            MTreeNodeEntity findNode = AllDataSource.Find(o => o.DataId == dataId);
            if (findNode is not null)
            {
                // 如果是审查型模型树，需要判断隐藏资源是否被开启
                if(findNode.State==1 && !IsVisibleOfProfile())
                {
                    ShowAuxiliaryResource(true);
                }
                Stack<string> stack = new();
                MTreeNodeEntity? findNodeParent = FindNodeBy(findNode.OwnerId);
                if (findNodeParent is not null)
                {
                    findNodeParent.IsExpanded = true;
                    if (!IsLoadedChildNdoes(findNodeParent))
                    {
                        AutoAddChildNodes(findNodeParent);
                    }
                }
                while (findNodeParent is null && findNode is not null)
                {
                    stack.Push(findNode.OwnerId);
                    findNode = AllDataSource.Find(o => o.DataId == findNode.OwnerId);
                    if (findNode is not null)
                    {
                        findNodeParent = FindNodeBy(findNode.DataId);
                    }
                }
                while (stack.Count > 0)
                {
                    MTreeNodeEntity? needFocus = FindNodeBy(stack.Pop());
                    if (needFocus is not null)
                    {
                        needFocus.IsExpanded = true;
                        if (!IsLoadedChildNdoes(needFocus))
                        {
                            AutoAddChildNodes(needFocus);
                        }
                    }
                }

                needFocusNode = FindNodeBy(dataId);
                if(needFocusNode is not null)
                {
                    entities.Add(needFocusNode);
                    MTreeNodeEntity? parentNode = FindParentNodeBy(needFocusNode.Id);
                    while (parentNode is not null) 
                    {
                        parentNode.IsExpanded = true;
                        parentNode = FindParentNodeBy(parentNode.Id);                
                    }
                }
            }
        }
    }

    /// <summary>
    /// 合并树节点
    /// </summary>
    /// <param name="dataSource">待合并树</param>
    /// <param name="ownerId">所有权者Id</param>
    public override void MergeTreeList(List<MTreeNodeEntity> dataSource, string ownerId)
    {
        // The roots of dataSource, meaning entries whose OwnerId matches no Id in it, are attached
        // under the first visible root. Any exception is swallowed, including the one
        // DataSource[0] throws when DataSource is empty, and then nothing is merged.
        try
        {
            MTreeNodeEntity top = DataSource[0];
            var list = dataSource.Where(o => dataSource.FindAll(i => i.Id == o.OwnerId).Count() < 1).ToList();
            top.SubNodes.Add(list);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void ImportNewPackages(List<MTreeNodeEntity> nodes, string rootId = "")
    {
        // This uses the same depth-first placement as AddTreeNodes, but it is driven by tree
        // entities through DataId and OwnerId and starts from rootId. With the default "", it
        // begins at the entries whose OwnerId is "".
        void action(string ownerId)
        {
            // 添加所有权者相同的Element
            foreach (var item in nodes.FindAll(o => o.OwnerId == ownerId))
            {
                // 根据数据模型Id从CurrentWork中取数据对象            
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem curData))
                {
                    if (TreeOperateService.TryGetParentNode(FindNodeBy(curData.OwnerId), curData, out MTreeNodeEntity parentNode))
                    {

                        if (!parentNode.VirtualNode && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curData.Id, out DataItem needSaveDate))
                        {
                            needSaveDate.OwnerId = parentNode.DataId;
                            curData = needSaveDate;
                        }
                        MTreeNodeEntity curNode = curData.ParseToNode(parentNode.Id);
                        curNode.IsExpanded = false;
                        if (!IsLoadedChildNdoes(parentNode))
                        {
                            AutoAddChildNodes(parentNode);
                        }
                        parentNode.SubNodes.TryAdd(curNode);
                        AllDataSource.TryAddNode(curNode);
                    }
                    else
                    {
                        var curNode = curData.ParseToNode();
                        AllDataSource.TryAddNode(curNode);
                    }
                }                
                action(item.DataId);
            }
        }

        action(rootId);
    }

    /// <summary>
    /// 树节点是否存在
    /// </summary>
    /// <param name="dataId">节点Id</param>
    /// <returns></returns>
    public override bool IsExistTreeNode(string dataId,string treeKey)
    {
        // The check uses AllDataSource, so a node counts as existing even if its branch was never
        // loaded or was cleared from DataSource.
        return AllDataSource.Exists(o => o.DataId == dataId);
    }

    public override List<MTreeNodeEntity> GetTreeListDataSource(string key)
    {
        // ToList returns a new list holding the same top-level node objects. Adding to or removing
        // from the result does not change DataSource.
        return DataSource.ToList();
    }

    public override void MoveTreeNode(DataItem downNode, DataItem upNode)
    {
        // Two siblings under downNode's owner swap places. If either one is not a child of that
        // owner, or the owner is not shown, nothing moves. Each entity then gets its own
        // DataItem's SortIndex. For example, with [A, B], A.SortIndex 1, B.SortIndex 2, downNode B
        // and upNode A, the list becomes [B, A] with B.Index 2 and A.Index 1.
        MTreeNodeEntity parentNode = FindNodeBy(downNode.OwnerId);
        if (parentNode is not null)
        {
            int downIndex = -1;
            int upIndex = -1;
            for (int i = 0; i < parentNode.SubNodes.Count; i++)
            {
                if(parentNode.SubNodes[i].DataId==downNode.Id)
                {
                    downIndex = i;
                }
                if(parentNode.SubNodes[i].DataId==upNode.Id)
                {
                    upIndex=i;
                }
            }
            if(downIndex>=0&&upIndex>=0)
            {
                var tmpNode=parentNode.SubNodes[downIndex];
                parentNode.SubNodes[downIndex]=parentNode.SubNodes[upIndex];
                parentNode.SubNodes[downIndex].Index = upNode.SortIndex;
                parentNode.SubNodes[upIndex]=tmpNode;
                parentNode.SubNodes[upIndex].Index = downNode.SortIndex;
            }
        }
    }

    public override void DragTreeNode(DataItem currentNode, DataItem targetNode, int position)
    {
        // The position value selects the kind of drop. A value of 1 re-parents the node under
        // targetNode, 2 moves it to the target's slot by scanning backwards, and 3 does the same
        // by scanning forwards. Any other value changes nothing.
        MTreeNodeEntity needMoveNode = FindNodeBy(currentNode.Id);
        if(position==2)
        {
            MTreeNodeEntity parentNode = FindParentNodeBy(needMoveNode.Id);
            bool findNeededNode = false;
            int index = 0;
            // The scan runs from the end toward the front, because the target lies above the moved
            // node. The loop runs down to index 0.
            for(int i=parentNode.SubNodes.Count-1;i>=0;i--)
            {
                if(parentNode.SubNodes[i].Id==needMoveNode.Id)
                {
                    findNeededNode = true;
                    index = i;
                }
                if(parentNode.SubNodes[i].DataId==targetNode.Id)
                {
                    parentNode.SubNodes.Move(index,i);
                    return;
                }
                // Every sibling passed after the moved node is found swaps SortIndex with it. For
                // example, with [T, X, M] at 1, 2, 3, moving M onto T gives X.Index 3 and then
                // T.Index 2. Move(2, 0) then yields [M, T, X], with M.Index 1.
                if(findNeededNode && i>0)
                {
                    int currentIndex = parentNode.SubNodes[i-1].TransfromDataItem().SortIndex;
                    parentNode.SubNodes[i-1].TransfromDataItem().SortIndex=currentNode.SortIndex;
                    parentNode.SubNodes[i-1].Index = currentNode.SortIndex;
                    currentNode.SortIndex = currentIndex;
                    needMoveNode.Index = currentIndex;
                }
            }
            return;
        }
        if(position==3)
        {
            MTreeNodeEntity parentNode = FindParentNodeBy(needMoveNode.Id);
            bool findNeededNode = false;
            int index = 0;
            // This is the forward scan for position 3. For example, with [M, X, T] at 1, 2, 3,
            // moving M onto T gives X.Index 1 and T.Index 2, then Move(0, 2) yields [X, T, M] with
            // M.Index 3.
            for(int i=0;i<parentNode.SubNodes.Count;i++)
            {
                if(parentNode.SubNodes[i].Id==needMoveNode.Id)
                {
                    findNeededNode = true;
                    index = i;
                }
                if(parentNode.SubNodes[i].DataId==targetNode.Id)
                {
                    parentNode.SubNodes.Move(index,i);
                    return;
                }
                if(findNeededNode)
                {
                    int currentIndex = parentNode.SubNodes[i+1].TransfromDataItem().SortIndex;
                    parentNode.SubNodes[i+1].TransfromDataItem().SortIndex=currentNode.SortIndex;
                    parentNode.SubNodes[i+1].Index = currentNode.SortIndex;
                    currentNode.SortIndex = currentIndex;
                    needMoveNode.Index = currentIndex;
                }
            }
            return;
        }
        if (position == 1)
        {
            MTreeNodeEntity parentNode = FindParentNodeBy(needMoveNode.Id);
            // The node leaves its old parent before the new parent is searched, so if the target
            // is in the same list, the node does not count among its own kind.
            parentNode.SubNodes.Remove(needMoveNode);

            MTreeNodeEntity newParentNode = FindNodeBy(targetNode.Id);            
            int index = -1;
            for (int i = 0; i < newParentNode.SubNodes.Count; i++)
            {
                // index ends at the last child with the same KindID, so Insert places the moved
                // node just before that child. If no child of that kind exists, TryAdd is used
                // instead.
                if (newParentNode.SubNodes[i].KindID == needMoveNode.KindID)
                {
                    index = i;
                }
            }
            if (index >= 0)
            {
                // A fresh SortIndex from TryGetIncrementIndex is taken, and Pid is updated, only
                // when a sibling of the same kind exists.
                DataExtends.TryGetIncrementIndex(SingleApp.Instance().CurrentWork, out int sortIndex);
                currentNode.SortIndex=sortIndex;
                needMoveNode.Index = currentNode.SortIndex;
                needMoveNode.Pid = newParentNode.Id;
                newParentNode.SubNodes.Insert(index, needMoveNode);
            }
            else
            {
                newParentNode.SubNodes.TryAdd(needMoveNode);
            }            
            // The move is reported through the trigger of the "owner" schema property, passing
            // targetNode.Id and currentNode.OwnerId. If no such property is found, no trigger
            // fires.
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "owner", out var schemaProperty))
            {
                PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(currentNode, schemaProperty, targetNode.Id, currentNode.OwnerId);
            }
        }
    }

    public void TreeNodeExpandedEvent(object sender, RoutedEventArgs e)
    {
        // Tree item expansion lands here. AutoAddChildNodes does nothing unless the expanded node
        // still holds a placeholder, so expanding the same node again has no effect.
        if (e.Source is TreeViewItem tvi)
        {
            if (tvi.DataContext is MTreeNodeEntity node)
            {
                AutoAddChildNodes(node);
            }
        }
    }
    #region Private Method

    /// <summary>
    /// 还原是否已审查模型树
    /// </summary>
    /// <returns></returns>
    public bool IsVisibleOfProfile()
    {
        // The result is true once any direct child of the first root has State 1, which is what
        // ShowAuxiliaryResource(true) inserts. It is false for a null or empty DataSource or a
        // null first root.
        if (DataSource is not null && DataSource.Count > 0)
        {
            var top = DataSource[0];
            if (top is null)
                return false;
            foreach (var node in top.SubNodes)
            {
                if (node.State == 1)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 加载子节点(通过添加空节点解决树的懒加载问题)
    /// </summary>
    /// <param name="entity"></param>
    internal void AutoAddChildNodes(MTreeNodeEntity entity)
    {
        // Lazy loading runs only while entity has a child whose State equals Global.EmptyNode. It
        // then clears SubNodes and rebuilds them from the AllDataSource entries owned by entity,
        // sorted with MTreeEntityCompare. A node with a nonzero DuplicateState ends up with no
        // children.
        if (entity is null)
            return;
        if (entity.SubNodes.Where(o => o.State == Global.EmptyNode).Count() > 0)
        {
            entity.SubNodes.Clear();
            List<MTreeNodeEntity> children = new();
            if (entity.DuplicateState == 0)
            {
                children = AllDataSource.FindAll(o => o.OwnerId == entity.DataId);
            }            
            children.Sort(new MTreeEntityCompare());
            foreach (var value in children)
            {
                // A child is kept only if its DataItem exists in CurrentWork and TryGetParentNode
                // resolves a parent. The resolved parent may be a node other than entity. The
                // Clone result is styled and attached there, with Pid set to that parent's Id.
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.DataId, out DataItem dataItem) && TreeOperateService.TryGetParentNode(entity, dataItem, out MTreeNodeEntity parentNode))
                {
                    var node = value.Clone();
                    node.Pid = parentNode.Id;
                    // State 1 nodes get the Abstract style when their base schema data is
                    // abstract. Other nodes get Deepvolume when the parent's State has bit 64 set.
                    if (node.State == 1)
                    {
                        if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, node.DataId, out SchemaDataItem schemaDataItem, SchemaOrigin.Base) && schemaDataItem is not null)
                        {
                            var curNode = schemaDataItem;
                            if (curNode.IsAbstract)
                            {
                                node.Style |= TreeNodeStyle.Abstract;
                            }
                        }
                    }
                    else if ((entity.State & 64) == 64)
                    {
                        node.Style |= TreeNodeStyle.Deepvolume;
                    }
                    // 协同项目模式下设置树节点State[传输]
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.Collaborative)
                    {
                        // 如果State不包含Added|Updated
                        if ((node.State & 8) != 8
                            && (node.State & 1) != 1)
                        {
                            // If neither bit 8 nor bit 1 is set, the state becomes 32. Deepvolume
                            // is added either way, and IsAddData then resets the state to 0 and
                            // removes the style again.
                            node.State = 32;
                        }
                        node.Style |= TreeNodeStyle.Deepvolume;
                        // 如果新增状态的增量中包含此Node
                        if (CooperatingServiceProxyer.Instance().IsAddData(node.DataId))
                        {
                            // 清空此Item的新增状态
                            node.State = 0;
                            if ((node.Style & TreeNodeStyle.Deepvolume) == TreeNodeStyle.Deepvolume)
                            {
                                // 去除此节点下所加深样式
                                node.Style ^= TreeNodeStyle.Deepvolume;
                            }
                        }

                        // 找出此节点存在的全部锁
                        if (CooperatingServiceProxyer.Instance().AllLockingInfo?.Count>0)
                        {
                            // The walk goes from the node up through owners that FindNodeBy finds,
                            // and it stops at the first lock whose TryRefreshTreeNode succeeds
                            // with the lock on the node or with isChange set. Only a lock on the
                            // node itself changes the name. tState selects state 0 or state 32,
                            // and state 32 with Deepvolume applies unless IsAddData is true.
                            MTreeNodeEntity? deeper = node;
                            while (deeper is not null)
                            {
                                LockingInfo? tmpLock = CooperatingServiceProxyer.Instance().AllLockingInfo.Find(o => o.LockDataId == deeper.DataId);
                                if (tmpLock is not null)
                                {
                                    if (CooperatingServiceProxyer.Instance().TryRefreshTreeNode(deeper, out string tName, out bool tState, out bool isChange))
                                    {
                                        if(deeper.DataId==node.DataId)
                                        {
                                            node.Name = tName;
                                        }
                                        if (deeper.DataId == node.DataId || isChange)
                                        {
                                            node.State = (tState ? 0 : 32);
                                            // 如果设置为此节点样式与创建所有者不是同一个人，则需要增加未最深样式
                                            if (node.State == 32)
                                            {
                                                node.Style |= TreeNodeStyle.Deepvolume;
                                                // 如果新增状态的增量中包含此Node
                                                if (CooperatingServiceProxyer.Instance().IsAddData(node.DataId))
                                                {
                                                    // 清空此Item的新增状态
                                                    node.State = 0;
                                                    if ((node.Style & TreeNodeStyle.Deepvolume) == TreeNodeStyle.Deepvolume)
                                                    {
                                                        // 去除此节点下所加深样式
                                                        node.Style ^= TreeNodeStyle.Deepvolume;
                                                    }
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                if ((node.Style & TreeNodeStyle.Deepvolume) == TreeNodeStyle.Deepvolume)
                                                {
                                                    // 去除此节点下所加深样式
                                                    node.Style ^= TreeNodeStyle.Deepvolume;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }

                                // 一直向上找，直至树的顶层
                                deeper = FindNodeBy(deeper.OwnerId);
                            }

                        }
                    }
                    // 节点校验增加4个样式
                    if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(node.DataId, out SeverityKind severity))
                    {
                        // Validation severity sets a line style: Close and Info are blue, Debug is
                        // red and Run is green. Any other severity adds nothing.
                        switch (severity)
                        {
                            case SeverityKind.Close:
                                node.Style |= TreeNodeStyle.LineBlue;
                                break;
                            case SeverityKind.Debug:
                                node.Style |= TreeNodeStyle.LineRed;
                                break;
                            case SeverityKind.Run:
                                node.Style |= TreeNodeStyle.LineGreen;
                                break;
                            case SeverityKind.Info:
                                node.Style |= TreeNodeStyle.LineBlue;
                                break;
                        }
                    }

                    parentNode.SubNodes.TryAdd(node);
                    // 避免区域图\区域也加空节点
                    if (AllDataSource.Exists(o => o.OwnerId == node.DataId))
                    {
                        // Only nodes that own AllDataSource entries get a placeholder, which makes
                        // them expandable and lets AutoAddChildNodes fill them later. Leaf nodes
                        // get none.
                        node.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(node.Id));
                    }
                    else if (node.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementGroup"), false, false)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem dataItem1)
                        && dataItem1.TryGetDataProperty("member", out DataProperty dataProperty))
                    {
                        // 如果是ElementGroup，则需要增加其Member
                        string[] members = dataProperty.Value.ToListBySplit(";");
                        // An ElementGroup with no owned entries gets one TryAdd of a placeholder
                        // for each member id, split on ";", that exists in AllDataSource. If no
                        // member exists, it gets none.
                        for (int i = 0; i < members.Length; i++)
                        {
                            string uid = members[i];
                            if (AllDataSource.Exists(o => o.DataId == uid))
                            {
                                node.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(node.Id));
                            }

                        }
                    }
                }


            }

        }



    }


    private bool IsLoadedChildNdoes(MTreeNodeEntity entity)
    {
        // A node counts as not loaded only if some child carries the fixed KindID compared below.
        // A node with no children counts as loaded.
        if (entity.SubNodes.Count > 0)
        {
            if (entity.SubNodes.Count(o => o.KindID == "EMPTYKIN-D632-4668-B536-EA4B2177B17E") > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 切换审查模型树、建模树
    /// </summary>
    /// <param name="isVisible"></param>
    private void ShowAuxiliaryResource(bool isVisible)
    {
        // For each auxiliary resource key, the AllDataSource entries with State 1, Tag "Root" and
        // that key as OwnerId are cloned and inserted at index 0 of the first root. A clone
        // receives a placeholder when its source owns entries.
        if (isVisible)
        {
            // 将外联资源取出
            var currentWork = SingleApp.Instance().CurrentWork;
            foreach (var protentKV in currentWork.ProjectMode.AuxiliaryResources)
            {
                // 把外联包拿出来加载到当前树
                var nodes = AllDataSource.FindAll(o => o != null && o.State == 1 && o.Tag == "Root" && o.OwnerId == protentKV.Key);
                foreach (var node in nodes)
                {
                    MTreeNodeEntity entity = node.Clone();
                    MTreeNodeEntity top = DataSource[0];
                    if (top is not null)
                    {
                        top.SubNodes.Insert(0, entity);
                        // 避免区域图\区域也加空节点
                        if (AllDataSource.Exists(o => o != null && o.OwnerId == node.DataId))
                        {
                            entity.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(node.Id));
                        }
                    }


                }
            }
        }
        else
        {
            // 将外联资源从当前树删除
            var list = DataSource[0]?.SubNodes.Where(o => o.State == 1).ToArray();
            // The State 1 children are copied into an array first, so the loop is not enumerating
            // SubNodes while RemoveTreeNode runs. A null first root leaves list null, and then
            // nothing is removed.
            if (list is not null)
            {
                foreach (var item in list)
                {
                    RemoveTreeNode(item.DataId, out MTreeNodeEntity node);
                }
            }

        }
    }

    private void SetTreeNodeStereotype(bool isShow)
    {
        // This walk goes depth-first over the visible tree. A node whose DataItem has "Applied
        // Stereotype" builds a suffix that starts with a space. For example, ids "s1;s2" that
        // resolve to A and B give " «A»«B»", and "Block1" becomes "Block1 «A»«B»". Each id is
        // resolved first as a DataItem value, then as a schema name, and is dropped if it resolves
        // as neither.
        void action(MTreeNodeEntity curNode)
        {
            foreach (var item in curNode.SubNodes)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem curData))
                {
                    if (curData.TryGetDataProperty("Applied Stereotype", out DataProperty tag))
                    {
                        string appStereotypes = " ";
                        string[] tags = tag.Value.ToListBySplit(';');
                        foreach (var value in tags)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value, out DataItem prop))
                            {
                                appStereotypes = $"{appStereotypes}«{prop.Value}»";
                            }
                            else if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, value, out SchemaDataItem schema))
                                appStereotypes = $"{appStereotypes}«{schema.Name}»";
                        }
                        if (isShow)
                        {
                            item.Name += appStereotypes;
                        }
                        else
                        {
                            // Hiding rebuilds the same suffix and trims it from the end of the
                            // name. This removes the suffix only if the stereotypes still resolve
                            // to the same text they had when it was appended.
                            item.Name = item.Name.TrimEndString(appStereotypes);
                        }
                    }
                    action(item);

                }
                else if (item.KindID == "VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C")
                {
                    // 虚拟节点需要递归
                    action(item);
                }
            }
        }

        // In profile mode, nothing changes, including IsShowStereotype. Otherwise the flag is set
        // before the walk, even if the first root is null.
        if (Global.IsProfileMode)
            return;
        IsShowStereotype = isShow;
        MTreeNodeEntity? top = DataSource[0];
        if (top is null)
            return;
        action(top);
    }

    private void SyncBehaviorDiagramName(DataItem behavior,string newName)
    {
       // The owned diagrams are collected, keeping those whose custom diagram BaseType matches the
       // behavior's category. Activity maps to Activity diagrams, StateMachine to StateMachine
       // diagrams and Interaction to sequence diagrams. Other behaviors collect nothing.
       List<DataItem> diagrams = new();
        Action<UMLDiagramType, List<DataItem>> action = (type, children) =>
        {
            foreach (var subItem in children)
            {
                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, subItem.SchemaId, out var metaDiagram) 
                    && metaDiagram.BaseType == type)
                {
                    diagrams.Add(subItem);
                }
            }
        };
        if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<GARVELIO.MelveRel.Interface.DataAccess.IDataItemAccess>(out var service))
        {
            var children = service.TryGetOwnedDiagrams(behavior);
            if (behavior.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity"), false, true))
            {
                action(UMLDiagramType.Activity, children);
            }
            else if (behavior.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine"), false, true))
            {
                action(UMLDiagramType.StateMachine, children);
            }
            else if (behavior.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interaction"), false, true))
            {
                action(UMLDiagramType.SequenceDiagram, children);
            }
            // The rename happens only when exactly one diagram matched and its map set is found.
            // With no match or several matches, every name stays as it was.
            if(diagrams.Count==1 && DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork,diagrams[0].Id,out MapSetModel mapSet))
            {
                mapSet.Value = newName;
                RefreshTreeNodeName(mapSet);
            }
        }

    }

    /// <summary>
    /// 判断选中节点是否允许向上移动
    /// </summary>
    /// <returns></returns>
    private bool IsAllowMoveUp()
    {
        // The sibling found with the true flag must exist and must not be of a kind that
        // generalizes from Region. The check also sets MoveUpEnabled, so the bound command state
        // follows the focus.
        if (FocusedNodeEntity is null)
        {
            MoveUpEnabled = false;
            return false;
        }
        var tmp = FindBrotherNodeBy(FocusedNodeEntity.Id, true);
        if (FocusedNodeEntity is not null && tmp is not null)
        {
            if(FocusedNodeEntity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Region"), false, false))
            {
                MoveUpEnabled= false;
                return false;
            }
            // Moving is allowed only between nodes of the same State and KindID under the same
            // Pid. For example, a class next to a package under the same parent cannot swap
            // places.
            if (FocusedNodeEntity.State == tmp.State &&
                FocusedNodeEntity is not null && tmp is not null &&
                FocusedNodeEntity.KindID == tmp.KindID &&
                FocusedNodeEntity.Pid == tmp.Pid)
            {
                MoveUpEnabled = true;
                return true;
            }
        }
        MoveUpEnabled= false;
        return false;
    }

    /// <summary>
    /// 判断选中节点是否允许向下移动
    /// </summary>
    /// <returns></returns>
    private bool IsAllowMoveDown()
    {
        if (FocusedNodeEntity is null)
        {
            MoveDownEnabled = false;
            return false;
        }
        // This mirrors IsAllowMoveUp, using the sibling found with the false flag, and sets
        // MoveDownEnabled.
        var tmp = FindBrotherNodeBy(FocusedNodeEntity.Id, false);
        if (FocusedNodeEntity is not null && tmp is not null)
        {
            if(FocusedNodeEntity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Region"), false, false))
            {
                MoveDownEnabled= false;
                return false;
            }
            if (FocusedNodeEntity.State == tmp?.State &&
                FocusedNodeEntity is not null && tmp is not null &&
                FocusedNodeEntity.KindID == tmp.KindID &&
                FocusedNodeEntity.Pid == tmp.Pid)
            {
                MoveDownEnabled= true;
                return true;
            }
        }
        MoveDownEnabled = false;
        return false;
    }

    private void RefreshReference(List<DataItem> list, List<Tuple<DataItem, List<DataItem>>> refItems)
    {
        // For each removed item, the items that referred to it are updated. Any referrer listed in
        // list is skipped, as at DeleteTreeNode.
        foreach (var t in refItems)
        {
            var items = t.Item2;
            var item = t.Item1;
            List<DataItem> needRefreshName = new();
            foreach (var m in items)
            {
                if (list.Exists(o => o.Id == m.Id))
                {
                    continue;
                }
                // Each of the type, behavior and submachine properties that points at the removed
                // item fires PropertyValueChanged with "" and its current value, so dependent data
                // is refreshed.
                if(m.TryGetDataProperty("type",out DataProperty schemaType) && schemaType.Value==item.Id)
                {
                    PropertyValueTrigger.PropertyRefreshService.Instance().PropertyValueChanged(m, schemaType, "", schemaType.Value);
                }
                
                if (m.TryGetDataProperty("behavior", out DataProperty behaviorProperty) && behaviorProperty.Value == item.Id)
                {
                    PropertyValueTrigger.PropertyRefreshService.Instance().PropertyValueChanged(m, behaviorProperty, "", behaviorProperty.Value);
                }
                if (m.TryGetDataProperty("submachine", out DataProperty subMachineProperty) && subMachineProperty.Value == item.Id)
                {
                    PropertyValueTrigger.PropertyRefreshService.Instance().PropertyValueChanged(m, subMachineProperty, "", subMachineProperty.Value);
                }
                // Every referrer that is not skipped has its name refreshed below, even when none
                // of the three properties matched.
                needRefreshName.Add(m);
            }
            if(needRefreshName.Count > 0)
            {
                // Event referrers go through a full ModifyTreeNode on the product tree. Referrers
                // of an Interaction are handled one by one. All other referrers are renamed in a
                // single batch call.
                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Event"), false, false))
                {
                    foreach (var curItem in needRefreshName)
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(curItem);
                    }
                }else if(item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interaction"), false, false))
                {
                    foreach(var curItem in needRefreshName)
                    {
                        if (curItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionUse"), false, false))
                        {
                            // An InteractionUse that pointed at the removed Interaction has
                            // refersTo cleared, its map caption refreshed and its map element
                            // reloaded with the combined first-type flags. Other referrers only
                            // have their product tree name refreshed.
                            curItem.TrySetDataPropertyValue("refersTo",string.Empty);
                            curItem.RefreshCaptionOfMapElement();
                            curItem.RefreshMapElement((MapRefreshFirstType)(0x2 | 0x4 | 0x8 | 0x10000 | 0x20000 | 0x40000), MapRefreshSecondType.None, new PropertyItem("", "", "") { OperType = OperType.Reload });
                        }
                        else
                        {
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(curItem);
                        }
                    }
                }
                else
                {
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(needRefreshName.ToArray());
                }
            }

        }
    }
    #endregion
}
