/*
 * Base view model for the product model tree. It keeps two collections: DataSource, the visible
 * hierarchy bound to the tree view, and AllDataSource, a flat list that also holds copies of
 * nodes, such as Profile group members, that are not reachable from DataSource. Derived trees
 * supply the structural add, delete and move operations and the node lookup FindNodeBy. This class
 * keeps style, state, name, image and location in step with DataItem changes and mirrors each
 * change onto every AllDataSource copy with the same DataId. Callers bracket long operations with
 * BeginUpdateTree and EndUpdateTree, and focus changes are ignored until EndUpdateTree is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using DynamicData;
using ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using static GARVELIO.MelveRel.Tree.ViewModels.OperationSequenceModel;

namespace GARVELIO.MelveRel.Tree.ViewModels;

public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
{
    #region 抽象方法

    /// <summary>
    /// 获取当前树的Key，用来区分类型
    /// </summary>
    public abstract string CurrentTreeKey { get; }

    public abstract void ClearTreeNode();

    /// <summary>
    /// 新增数节点
    /// </summary>
    /// <param name="data">节点数据</param>
    /// <param name="operate">操作步骤(只支持root模式，创建模式只能是None)</param>
    /// <returns></returns>
    public abstract bool AddTreeNode(DataItem data, TreeOperate operate);

    /// <summary>
    /// 新增树节点(支持多个节点添加)
    /// </summary>
    /// <param name="models"></param>
    /// <param name="operate"></param>
    /// <returns></returns>
    public abstract bool AddTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.CreateMode);

    /// <summary>
    /// 修改树节点
    /// </summary>
    /// <param name="data">节点数据</param>
    /// <returns></returns>
    public abstract bool ModifyTreeNode(DataItem data);

    /// <summary>
    /// 删除树节点
    /// </summary>
    /// <param name="data">节点数据</param>
    /// <returns></returns>
    public abstract bool DeleteTreeNode(DataItem data, TreeOperate operate);

    /// <summary>
    /// 删除多个树节点
    /// </summary>
    /// <param name="models"></param>
    /// <param name="treeOperate"></param>
    /// <returns></returns>
    public abstract bool DeleteTreeNodes(List<DataItem> models, TreeOperate treeOperate = TreeOperate.CreateMode);


    /// <summary>
    /// 合并数节点
    /// </summary>
    /// <param name="dataSource">树节点数据</param>
    /// <param name="ownerId">所属包的id</param>
    public abstract void MergeTreeList(List<MTreeNodeEntity> dataSource, string ownerId);


    /// <summary>
    /// 添加管控节点
    /// </summary>
    /// <param name="nodes">树节点数据</param>
    /// <param name="rootId">根节点的id</param>
    public abstract void ImportNewPackages(List<MTreeNodeEntity> nodes, string rootId = "");

    /// <summary>
    /// 获取指定树的数据源
    /// </summary>
    /// <param name="key">树Key</param>
    /// <returns>树节点实体</returns>
    public abstract List<MTreeNodeEntity> GetTreeListDataSource(string key);

    /// <summary>
    /// 撤销添加树节点
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public abstract bool RevokeAddTreeNode(DataItem model);

    /// <summary>
    /// 撤销修改树节点
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public abstract bool RevokeModifyTreeNode(DataItem model);

    /// <summary>
    /// 上下树节点互换
    /// </summary>
    /// <param name="downNode"></param>
    /// <param name="upNode"></param>
    public abstract void MoveTreeNode(DataItem downNode, DataItem upNode);


    /// <summary>
    /// 刷新树节点位置
    /// </summary>
    /// <param name="dataId"></param>
    /// <param name="treeKey"></param>
    /// <returns></returns>
    public abstract bool FixPositionTreeNode(string dataId, string treeKey);

    /// <summary>
    /// 判断指定树下是否存在节点
    /// </summary>
    /// <param name="dataId"></param>
    /// <param name="treeKey"></param>
    /// <returns></returns>
    public abstract bool IsExistTreeNode(string dataId, string treeKey);

    /// <summary>
    /// 拖拽树节点
    /// </summary>
    /// <param name="currentNode"></param>
    /// <param name="targetNode"></param>
    /// <param name="position"></param>
    public abstract void DragTreeNode(DataItem currentNode, DataItem targetNode, int position);

    #endregion
    /// <summary>
    /// Raised by ActivatedTree with a tab index: 0 for the Central tree, 1 for the Diagram tree, 2
    /// for any other key.
    /// </summary>
    public event Action<int> SwitchTabRequested;
    /// <summary>
    /// Backing field for FocusedNodeEntity; GetFocusedNodeData and GetCurrentTreeFocusNode read it
    /// directly, so they see the last focus that was accepted while the tree was enabled.
    /// </summary>
    protected MTreeNodeEntity focusedNode;
    /// <summary>
    /// 树节点数据源
    /// </summary>
    public ObservableCollection<MTreeNodeEntity> DataSource { get; protected set; }
    /// <summary>
    /// 树节点数据源
    /// </summary>
    public List<MTreeNodeEntity> AllDataSource { get; set; }


    /// <summary>
    /// 选中的树节点
    /// </summary>
    public MTreeNodeEntity FocusedNodeEntity
    {
        get { return focusedNode; }
        set
        {
            // While an update is in progress the new focus is dropped, and OnFocusedNodeChanged is
            // not called.
            if (!isTreeViewEnabled)
            {
                return;
            }
            this.RaiseAndSetIfChanged(ref focusedNode, value);
            // Called after every accepted assignment, even when the value did not change, passing
            // the stored node.
            OnFocusedNodeChanged(focusedNode);
        }
    }

    /// <summary>
    /// 设置树视图是否可用
    /// </summary>
    public bool IsTreeViewEnabled
    {
        get
        {
            return isTreeViewEnabled;
        }
        set
        {
            // Set only through BeginUpdateTree and EndUpdateTree in this class; it also gates the
            // FocusedNodeEntity setter.
            this.RaiseAndSetIfChanged(ref isTreeViewEnabled, value);
        }
    }

    /// <summary>
    /// 多选
    /// </summary>
    public List<MTreeNodeEntity> MultipleEntities { get; set; }

    /// <summary>
    /// 是否显示类型
    /// </summary>
    public bool IsShowStereotype { get; set; }
    
    public void ActivatedTree(string treeKey)
    {
        // Maps a tree key to a tab index; an unrecognised or empty key falls through to tab 2.
        switch (treeKey)
        {
            case "Central":
                SwitchTabRequested?.Invoke(0);
                break;
            case "Diagram":
                SwitchTabRequested?.Invoke(1);
                break;
            default:
                SwitchTabRequested?.Invoke(2);
                break;
        }
    }
    
    #region 加载树视图
    /// <summary>
    /// 加载树视图
    /// </summary>
    /// <param name="nodes">树节点实体</param>
    /// <param name="treeKey">树Key</param>
    /// <param name="allNodes">树节点特殊要求</param>
    /// <returns></returns>
    public bool LoadTreeData(ICollection<MTreeNodeEntity> nodes, string treeKey = "",
        ICollection<MTreeNodeEntity>? allNodes = null)
    {
        // Removing the handler before adding it keeps a single subscription when the tree is
        // loaded more than once.
        DataSource.CollectionChanged -= DataSource_CollectionChanged;
        DataSource.CollectionChanged += DataSource_CollectionChanged;
        // AllDataSource is rebuilt from allNodes, while DataSource is only appended to, so any
        // previous content must already have been cleared, for example through ClearTreeNode.
        AllDataSource.Clear();
        if (allNodes != null)
        {
            AllDataSource.AddRange(allNodes);
        }
        
        DataSource.AddRange(nodes);
        // 初始化清除样式 
        ResetTreeNodeState().Wait();//不允许跳过ResetTreeNodeState方法执行
        // Precondition: DataSource must hold at least one node here; with empty input and an empty
        // DataSource this index throws.
        DataSource[0].IsExpanded = true;
        return true;
    }

    private void DataSource_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// 加载树视图
    /// </summary>
    /// <param name="nodes"></param>
    /// <param name="treeKey"></param>
    /// <param name="allNodes"></param>
    /// <returns></returns>
    public bool SwitchProjectLoadTreeData(ICollection<MTreeNodeEntity> nodes, string treeKey = "",
        ICollection<MTreeNodeEntity> allNodes = null)
    {
        // Same behaviour as LoadTreeData, used when the workspace switches to another project.
        return LoadTreeData(nodes, treeKey, allNodes);

    }

    /// <summary>
    /// 开始操作前不允许操作树视图
    /// </summary>
    public void BeginUpdateTree()
    {
        // While disabled, focus assignments are ignored; pair every call with EndUpdateTree, or
        // the tree stays frozen.
        IsTreeViewEnabled = false;
    }

    /// <summary>
    /// 操作结束后允许操作树视图
    /// </summary>
    public void EndUpdateTree()
    {
        IsTreeViewEnabled = true;
    }
    #endregion
    
    /// <summary>
    /// 刷新树视图样式（主数据状态）
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public void RefreshTreeNodeStyle(DataItem model)
    {
        // The Diagram tree keeps no state styling, so it is left untouched.
        if (CurrentTreeKey == nameof(WindowKey.Diagram))
        {
            return;
        }

        // Declared first and assigned afterwards so the lambda can call itself recursively over
        // every descendant.
        Action<MTreeNodeEntity, TreeNodeStyle, bool> updateChildren = null;
        updateChildren = (node, newStyle, isRemoveNewStyle) =>
        {
            if (node.SubNodes != null)
            {
                foreach (var child in node.SubNodes)
                {
                    bool isRemove = false;
                    if (isRemoveNewStyle)
                    {
                        // When isRemoveNewStyle is set, a child's New flag is cleared, and that
                        // child then receives newStyle even if it is marked Delete.
                        if ((child.Style & TreeNodeStyle.New) == TreeNodeStyle.New)
                        {
                            child.Style ^= TreeNodeStyle.New;
                            isRemove = true;
                        }
                    }

                    // Children marked Delete keep their style unless their New flag was just
                    // removed; for example, a Delete child under a modified node does not get
                    // Inherit.
                    if (isRemove || ((child.Style & TreeNodeStyle.Delete) != TreeNodeStyle.Delete))
                    {
                        child.Style |= newStyle;
                    }

                    updateChildren(child, newStyle, isRemoveNewStyle);
                }
            }

        };

        MTreeNodeEntity? node = FindNodeBy(model.Id);

        if (node != null)
        {
            // The node's State is copied first; the Style flags below are then derived from it bit
            // by bit.
            node.State = model.State;
            {
                // The isAbstract data property sets or clears only the Abstract flag; when the
                // property is missing or is not a valid bool, the flag is left as it was.
                if (ExtendMethodService.TryGetDataProperty(model, "isAbstract", out var property) && bool.TryParse(property.Value, out var isAbstract))
                {
                    if (isAbstract)
                    {
                        node.Style |= TreeNodeStyle.Abstract;
                    }
                    else
                    {
                        if ((node.Style & TreeNodeStyle.Abstract) == TreeNodeStyle.Abstract)
                        {
                            // XOR after a set-bit check clears exactly that flag; this pattern is
                            // used for every flag removal below.
                            node.Style ^= TreeNodeStyle.Abstract;
                        }
                    }
                }
            }

            // A None state replaces the whole style, including an Abstract flag set just above,
            // and clears New from every descendant.
            if ((DataItemState)model.State == DataItemState.None)
            {
                node.Style = TreeNodeStyle.None;
                updateChildren(node, TreeNodeStyle.None, true);
            }
            else
            {
                // The state bits are tested independently, so a combined state such as New|Modify
                // yields New and Modify on the node.
                if (((DataItemState)model.State & DataItemState.New) == DataItemState.New)
                {
                    node.Style |= TreeNodeStyle.New;
                }

                if (((DataItemState)model.State & DataItemState.Delete) == DataItemState.Delete)
                {
                    node.Style |= TreeNodeStyle.Delete;
                }

                if (((DataItemState)model.State & DataItemState.Modify) == DataItemState.Modify)
                {
                    // Modify replaces Inherit on the node itself and pushes Inherit down to each
                    // descendant not marked Delete. Example: state Modify on a node with style
                    // Inherit gives the node Modify and its non-deleted children Inherit.
                    if ((node.Style & TreeNodeStyle.Inherit) == TreeNodeStyle.Inherit)
                    {
                        node.Style ^= TreeNodeStyle.Inherit;
                    }
                    node.Style |= TreeNodeStyle.Modify;
                    updateChildren(node, TreeNodeStyle.Inherit, false);
                }

                if (((DataItemState)model.State & DataItemState.Inherit) == DataItemState.Inherit)
                {
                    // Checked after the Modify branch, so a state with both Inherit and Modify
                    // ends with both flags set on the node.
                    node.Style |= TreeNodeStyle.Inherit;
                }
            }

            // Validation flags are cleared and re-added from the current result; without a result
            // every set flag among Fatal, Error, Warning and Info is cleared.
            SeverityKind severity = default;
            // severity is the highest result for this DataId as reported by the validation
            // service; only the four listed kinds map to a flag.
            if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(node.DataId, out severity))
            {
                // All four validation flags are cleared before one is added, so a node never shows
                // two severities.
                node.Style &= ~(TreeNodeStyle.ValidaFatal | TreeNodeStyle.ValidaError | TreeNodeStyle.ValidaWarning | TreeNodeStyle.ValidaInfo);
                switch (severity)
                {
                    case SeverityKind.Fatal:
                        node.Style |= TreeNodeStyle.ValidaFatal;
                        break;
                    case SeverityKind.Error:
                        node.Style |= TreeNodeStyle.ValidaError;
                        break;
                    case SeverityKind.Warning:
                        node.Style |= TreeNodeStyle.ValidaWarning;
                        break;
                    case SeverityKind.Info:
                        node.Style |= TreeNodeStyle.ValidaInfo;
                        break;
                }
            }
            else
            {
                if ((node.Style & TreeNodeStyle.ValidaFatal) == TreeNodeStyle.ValidaFatal)
                {
                    node.Style ^= TreeNodeStyle.ValidaFatal;
                }
                if ((node.Style & TreeNodeStyle.ValidaError) == TreeNodeStyle.ValidaError)
                {
                    node.Style ^= TreeNodeStyle.ValidaError;
                }
                if ((node.Style & TreeNodeStyle.ValidaWarning) == TreeNodeStyle.ValidaWarning)
                {
                    node.Style ^= TreeNodeStyle.ValidaWarning;
                }
                if ((node.Style & TreeNodeStyle.ValidaInfo) == TreeNodeStyle.ValidaInfo)
                {
                    node.Style ^= TreeNodeStyle.ValidaInfo;
                }
            }

            // view包的diagram特殊需求一致性
            var viewNode = AllDataSource.FindAll(o => o.DataId == node.DataId);
            // Each copy in AllDataSource with this DataId receives the primary node's final Style
            // and State, so hidden Profile copies and diagram views match the visible node.
            foreach (var view in viewNode)
            {
                view.Style = node.Style;
                view.State = node.State;
            }
        }
    }

    /// <summary>
    /// 刷新树视图位置
    /// </summary>
    /// <param name="models"></param>
    /// <returns></returns>
    public bool RefreshTreeNodeLocation(params DataItem[] models)
    {
        // Each model's current OwnerId decides its new parent; entries are processed in argument
        // order.
        foreach (var model in models)
        {
            // Only the first AllDataSource entry with this DataId gets the new OwnerId.
            var view = AllDataSource.Find(o => o.DataId == model.Id);
            if (view != null)
            {
                view.OwnerId = model.OwnerId;
            }

            // A node already in the tree is detached and reattached under the resolved parent with
            // Pid and Index from the model; if the owner is not found, the removed node stays
            // detached.
            if (RemoveTreeNode(model.Id, out MTreeNodeEntity entity))
            {
                var parentNode = FindNodeBy(model.OwnerId);
                if (parentNode != null)
                {
                    // TryGetParentNode picks the actual container under the owner node, which can
                    // differ from the owner itself; the new node's Pid is that container's Id.
                    if (TreeOperateService.TryGetParentNode(parentNode, model, out var node))
                    {
                        entity.Pid = node.Id;
                        entity.Index = model.SortIndex;
                        node.SubNodes.TryAdd(entity);
                    }
                }
            }
            else
            {
                // A model with no tree node yet gets a fresh node built by ParseToNode under the
                // resolved parent.
                var parentNode = FindNodeBy(model.OwnerId);
                if (parentNode != null)
                {
                    if (TreeOperateService.TryGetParentNode(parentNode, model, out var node))
                    {
                        var newNode = model.ParseToNode(node.Id);
                        node.SubNodes.TryAdd(newNode);
                    }
                }
            }
        }

        // Always returns true, whatever the individual lookups found.
        return true;
    }

    /// <summary>
    /// 刷新树节点的类型图标
    /// </summary>
    /// <param name="model"></param>
    public void RefreshTreeNodeImage(DataItem model)
    {
        
        // The visible tree is searched first; when the item is absent there, the first
        // AllDataSource copy is used instead.
        var node = FindNodeBy(model.Id);
        if (node == null)
        {
            node = AllDataSource.Find(o => o.DataId == model.Id);
        }
        if (node != null)
        {
            // When the kind is unchanged it is first cleared, so the assignment that follows is a
            // real change of value rather than a repeat of the same one.
            if (node.KindID == model.SchemaId)
            {
                node.KindID = "";
            }
            
            node.KindID = model.SchemaId;
        }
    }

    /// <summary>
    /// 获取树节点的名称
    /// </summary>
    /// <param name="dataId"></param>
    /// <returns></returns>
    public string GetTreeNodeName(string dataId)
    {
        MTreeNodeEntity node = FindNodeBy(dataId);
        if (node != null)
        {
            return node.Name;
        }
        // Profile包是压入不可见的树分组下的部件
        node = AllDataSource.Find(o => o.DataId == dataId);
        if (node != null)
            return node.Name;

        return string.Empty;
    }

    /// <summary>
    ///根据模型数据id获得对应的树节点状态
    /// </summary>
    /// <param name="dataId"></param>
    /// <returns></returns>
    public TreeNodeStyle GetTreeNodeStyleBy(string dataId)
    {
        var node = FindNodeBy(dataId);
        if (node != null)
        {
            return node.Style;
        }

        // Profile包是压入不可见的树分组下的部件
        node = AllDataSource.Find(o => o.DataId == dataId);
        // Ids found in neither collection report no style.
        if (node == null)
        {
            return TreeNodeStyle.None;
        }
        return node.Style;
    }
    
    /// <summary>
    /// Resolves the display state of a data item. A visible node's own State wins; in a team
    /// project, lock information decides; otherwise the AllDataSource copy's State is used, and
    /// None is returned when nothing matches.
    /// </summary>
    public DataItemState GetTreeNodeStateBy(string dataId)
    {
        var node = FindNodeBy(dataId);
        if (node != null)
        {
            return (DataItemState)node.State;
        }

        // In team mode the method never falls back to AllDataSource: it returns from the lock walk
        // or returns Edit.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.TeamCooperation)
        {
            if (CooperatingServiceProxyer.Instance().AllLockingInfo?.Count > 0)
            {
                bool isLock = false, isParent = false;
                var checkId = dataId;
                // Walks up the ownership chain from the item itself. Example: for item C owned by
                // B, owned by A, the ids checked are C, B, A, and the walk stops at the first id
                // that has no DataItem in the current work.
                while (!string.IsNullOrEmpty(checkId))
                {
                    var lockInfo = CooperatingServiceProxyer.Instance().AllLockingInfo.Find(o => o.LockDataId == checkId);
                    if (lockInfo != null)
                    {
                        if (CooperatingServiceProxyer.Instance().TryRefreshTreeNode(checkId, ref isLock,
                                ref isParent))
                        {
                            // A lock record decides the result only for the item itself, or for an
                            // ancestor whose refresh reports isParent; the result is Edit when
                            // locked and None when not.
                            if (checkId == dataId || isParent)
                            {
                                if (isLock)
                                {
                                    return DataItemState.Edit;
                                }
                                return DataItemState.None;
                            }
                        }
                    }

                    // The next id is the owner of the current one; an unknown id ends the loop
                    // with an empty checkId.
                    if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(checkId, out var check))
                    {
                        checkId = check.OwnerId;
                    }
                    else
                    {
                        checkId = string.Empty;
                    }
                }
            }
            
            // Reached when no lock entries exist or when no lock record decided along the chain;
            // both cases report Edit.
            return DataItemState.Edit;
        }

        node = AllDataSource.Find(o => o.DataId == dataId);
        if (node == null)
        {
            return DataItemState.None;
        }
        return (DataItemState)node.State;
    }

    /// <summary>
    /// 刷新树视图名称
    /// </summary>
    public void RefreshTreeNodeName(params DataItem[] models)
    {
        // Only models that have at least one entry in AllDataSource are renamed; the others are
        // skipped without error.
        if (models.Length == 0)
        {
            return;
        }

        foreach (var model in models)
        {
            if (AllDataSource.Exists(o => o.DataId == model.Id))
            {
                string name = string.Empty;

                // The project node shows the project name, relations use their relation caption,
                // and other elements use their caption plus any assembled stereotype text.
                if (model.GetDataType() == EnumDataType.Project)
                {
                    name = DataStorageService.Instance().ProjectInstance.ProjectService.ProjectName;
                }
                else  if (model.GetDataType() == EnumDataType.Relation )
                {
                    name = model.GetRelationNodeCaption();
                }
                else
                {
                    // 获得数据元素的标题
                    name = model.GetCaptionOfNode();

                    // 显示定型化
                    if (TryGetAssembleStereotypes(model, out var res))
                    {
                        name += res;
                    }
                }

                var node = FindNodeBy(model.Id);
                if (node != null)
                {
                    // The history entry and the validation refresh happen only when the visible
                    // node's name actually changes, which prevents extra history records on
                    // repeated refreshes.
                    if (node.Name != name)
                    {
                        node.Name = name;
                        // 保存修改历史，因为修改历史只会修改数据项，不会操作树，造成了定型化无法刷新
                        model.ModifyElementItem();
                        GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(model.Id, DataOperate.Modify);
                    }
                }

                // 剩余节点数据都是profile分组的节点
                var otherNode = AllDataSource.FindAll(o => o.DataId == model.Id && o != node);
                foreach (var item in otherNode)
                {
                    if (item.Name != name)
                        item.Name = name;
                }
            }
        }
    }

    /// <summary>
    /// 重命名树节点
    /// </summary>
    /// <param name="model"></param>
    public void RenameTreeNode(DataItem model)
    {
        // Derived trees supply the renaming through RenameNode; this public method only forwards
        // to it.
        RenameNode(model);
    }

    /// <summary>
    /// 判断是否能够重命名
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool IsAllowRename(DataItem data)
    {
        // Forwards to IsRename, which the derived tree supplies.
        return IsRename(data);
    }

    /// <summary>
    /// 获取所有树视图的数据源
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public List<MTreeNodeEntity> GetTreeListAllDataSource(string key)
    {
        // The key is not used; the shared list itself is returned, so changes a caller makes to it
        // affect this tree.
        return AllDataSource;
    }

    /// <summary>
    /// 获取当前树视图选择项
    /// </summary>
    /// <returns></returns>
    public DataItem GetFocusedNodeData()
    {
        // Group nodes have no DataId; for them, and when nothing is focused, the result is null.
        string dataId = focusedNode?.DataId;
        if (string.IsNullOrEmpty(dataId))
        {
            // 此节点是分组节点
            return null;
        }

        var check = SingleApp.Instance().CurrentWork;
        // The item is looked up in the current work, so a node whose data is no longer in the work
        // also yields null.
        if (check.TryGetDataItem(dataId, out var item))
        {
            return item;
        }

        return null;
    }

    /// <summary>
    /// 获取当前树视图选中项
    /// </summary>
    public List<DataItem> GetSelectedItems()
    {
        // Builds the result from MultipleEntities in selection order, skipping group nodes and ids
        // that the current work does not contain; the result is empty, never null.
        List<DataItem> datas = new List<DataItem>();
        if (MultipleEntities != null)
        {
            foreach (var node in MultipleEntities)
            {
                string dataId = node.DataId;
                if (string.IsNullOrEmpty(dataId))
                {
                    
                    continue;
                }

                var check = SingleApp.Instance().CurrentWork;
                if (check.TryGetDataItem(dataId, out var item))
                {
                    datas.Add(item);
                }
            }
        }

        return datas;
    }

    /// <summary>
    /// 获取当前树视图选中树节点的data数据
    /// </summary>
    /// <returns></returns>
    public DataItem GetCurrentTreeFocusNode()
    {
        var node = focusedNode;
        if (node != null)
        {
            // Unlike GetFocusedNodeData, this converts the node itself into a DataItem, so group
            // nodes and items missing from the work still return a value.
            return node.TransfromDataItem();
        }

        return null;
    }
    #region 切换工作空间操作
    /// <summary>
    /// Adds the trees of local projects to this view. Each project's tree is built from the
    /// TreeNodeName.xml file in its work directory. Profile nodes go into AllDataSource, and the
    /// top-level "Root" nodes are attached under the first DataSource node.
    /// </summary>
    public void UseLocalProject(List<ProjectInstance> instances, bool isPreset)
    {
        if (CurrentTreeKey == nameof(WindowKey.Diagram))
        {
            return;
        }

        // New projects are attached under the root at index 0; with no tree loaded yet (新建 from a template on the
        // welcome page) there is no root and AddLocalProjectTree attaches nothing, the tree's load lists them later.
        MTreeNodeEntity root = DataSource.FirstOrDefault();
        List<MTreeNodeEntity> allNodes = new List<MTreeNodeEntity>();
        List<MTreeNodeEntity> profileNodes = new List<MTreeNodeEntity>();

        foreach (var project in instances)
        {
            string xmlPath = Path.Combine(project.ProjectService.WorkDir, "TreeNodeName.xml");
            TreeListDataCacheService.Instance().AddLocalProjectTree(project, root, allNodes, profileNodes, isPreset, xmlPath, CurrentTreeKey);
        }

        AllDataSource.AddRange(profileNodes);
        // When Profile packages are hidden and the projects are preset (a tool switch), the Root
        // nodes are not attached; their Profile copies still reach AllDataSource above.
        if (IsVisibleOfProfile())
        {
            foreach (var item in allNodes.Where(o => o.Tag == "Root").ToList())
            {
                root.SubNodes.TryAddProfile(item);
            }
        }
        else
        {
            // 工具切换不需要刷新定型化包
            if (!isPreset)
            {
                foreach (var item in allNodes.Where(o => o.Tag == "Root").ToList())
                {
                    root.SubNodes.TryAddProfile(item);
                }
            }
        }
    }

    /// <summary>
    /// Team project variant of UseLocalProject. The Root nodes are added directly to DataSource
    /// instead of under the first node, and they are added whether or not Profile packages are
    /// visible.
    /// </summary>
    public void UseTeamProject(params ProjectInstance[] instances)
    {
        if (CurrentTreeKey == nameof(WindowKey.Diagram))
        {
            return;
        }

        MTreeNodeEntity root = DataSource.FirstOrDefault();
        List<MTreeNodeEntity> allNodes = new List<MTreeNodeEntity>();
        List<MTreeNodeEntity> profileNodes = new List<MTreeNodeEntity>();

        foreach (var project in instances)
        {
            TreeListDataCacheService.Instance().AddTeamProjectTree(project, root, allNodes, profileNodes);
        }

        AllDataSource.AddRange(profileNodes);
        if (IsVisibleOfProfile())
        {
            foreach (var item in allNodes.Where(o => o.Tag == "Root").ToList())
            {
                DataSource.TryAddProfile(item);
            }
        }
        else
        {
            foreach (var item in allNodes.Where(o => o.Tag == "Root").ToList())
            {
                DataSource.TryAddProfile(item);
            }
        }
    }
    #endregion

    #region 撤销逻辑

    /// <summary>
    /// 撤销删除树节点
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool RevokeDeleteTreeNode(DataItem data)
    {
        // Recursive search that removes the node matching data.Id from its parent's children and
        // returns it. When the match lies deeper and its direct parent is a virtual node left with
        // no children, that virtual node is removed and returned instead.
        Func<MTreeNodeEntity, MTreeNodeEntity?> action = null;
        action = parent =>
        {
            foreach (var node in parent.SubNodes)
            {
                if (node.DataId == data.Id)
                {
                    parent.SubNodes.Remove(node);
                    return node;
                }
                
                // A match deeper down that does not leave an empty virtual parent returns nothing
                // at this level, so the caller keeps scanning the remaining siblings.
                if (action(node) != null)
                {
                    if (node.VirtualNode && node.SubNodes.Count() == 0)
                    {
                        parent.SubNodes.Remove(node);
                        return node;
                    }
                }
            }
            return null;
        };

        foreach (var node in DataSource)
        {
            // A top-level match is removed and returns at once, so the AllDataSource cleanup and
            // sync refresh below run only for nested nodes.
            if (node.DataId == data.Id)
            {
                DataSource.Remove(node);
                return true;
            }
            var removeNode = action(node);
            if (removeNode != null)
            {
                // The removed node, which is the matched node or an emptied virtual parent, is
                // also taken out of AllDataSource through UpdateAllDataSource.
                UpdateAllDataSource(removeNode, UpdateKind.Delete);
            }
        }

        // Every remaining flat copy with this DataId is removed, including Profile copies that
        // were never in the visible tree.
        var all = AllDataSource.FindAll(o => o.DataId == data.Id);
        foreach (var node in all)
        {
            AllDataSource.Remove(node);
        }
        // Runs after both collections are updated, so other synchronised views see the node
        // already gone; the method always returns true.
        DataSyncRefreshService.Instance().RevokeTreeSyncRefresh(data);
        return true;
    }
    #endregion
}
