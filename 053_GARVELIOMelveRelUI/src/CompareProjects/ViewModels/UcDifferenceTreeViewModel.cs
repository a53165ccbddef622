/*
 * Backs a tree view of the differences between two projects and shows the property differences of
 * whichever node gets focus. TreeDataSource is the bound root collection. It is refilled either
 * from the prebuilt Entities tree (the "all" filter) or from the flat DataSource, cut down to the
 * ids of the checked add, modify and delete filters. Setting FocusedNodeEntity looks the node up
 * in DifferenceView and Properties and pushes the result to the compare property panel. The four
 * find commands walk the tree in pre-order or reverse pre-order, skip nodes whose DifferentType is
 * Default, and expand the ancestors of the node they land on. DataSource, Entities, DifferenceView
 * and Properties must be set before any menu click, command or focus change reads them.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.Compare;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels;

public class UcDifferenceTreeViewModel:ViewModelBase,ICompareTree
{
    /// <summary>
    /// Flat node list, linked by each node's Pid to its parent's Id, that the add, modify and
    /// delete filters rebuild the tree from.
    /// </summary>
    public List<DifferentNodeEntity> DataSource { get; set; }
    /// <summary>
    /// Root nodes of the ready-built tree that InitData shows for the "all" filter.
    /// </summary>
    public List<DifferentNodeEntity> Entities { get; set; }

    public DifferenceView DifferenceView { get; set; }

    public List<DataDifferenceProperty> Properties { get; set; }

    /// <summary>
    /// Refilled in place with Clear and AddRange, so the view stays bound to the same collection
    /// instance.
    /// </summary>
    public ObservableCollection<DifferentNodeEntity> TreeDataSource { get; set; }
    private DifferentNodeEntity _focusedNodeEntity;
    public DifferentNodeEntity FocusedNodeEntity
    {
        get { return this._focusedNodeEntity; }
        set
        {
            // OnFocusedNodeChanged runs on every assignment, even when the value is unchanged and
            // no change notification is raised, so reassigning the same node refreshes the
            // property panel again.
            this.RaiseAndSetIfChanged(ref _focusedNodeEntity, value);
            OnFocusedNodeChanged(value);
        }
    }
    public ObservableCollection<MTreeNodeEntity> ProfilesDataSource { get; set; }

    private MenuItem menuAll;
    private MenuItem menuAdd;
    private MenuItem menuModify;
    private MenuItem menuDel;
    private MTreeNodeEntity _SelectNodeEntity;
    public MTreeNodeEntity SelectNodeEntity
    {
        get { return _SelectNodeEntity; }
        set { _SelectNodeEntity = value; }
    }
    
    public ReactiveCommand<Unit, Unit> FindFirstNodeCommand { get; set; }
    public ReactiveCommand<Unit, Unit> FindNextNodeCommand { get; set; }
    public ReactiveCommand<Unit, Unit> FindLastNodeCommand { get; set; }
    public ReactiveCommand<Unit, Unit> FindPrevNodeCommand { get; set; }
    public UcDifferenceTreeViewModel()
    {
        // The four items are created once and reused by every context menu that GetContextMenu
        // builds.
        menuAll = new MenuItem() { Header = "所有更改", ToggleType = MenuItemToggleType.Radio };
        menuAdd = new MenuItem() { Header = "新增更改", ToggleType = MenuItemToggleType.Radio };
        menuModify = new MenuItem() { Header = "变更更改", ToggleType = MenuItemToggleType.Radio };
        menuDel = new MenuItem() { Header = "删除更改", ToggleType = MenuItemToggleType.Radio };
        this.TreeDataSource = new ObservableCollection<DifferentNodeEntity>();

        this.menuAll.IsChecked = true;
        // Restores the full tree from Entities instead of filtering DataSource, and clears the
        // other three checks.
        this.menuAll.Click += (s, e) =>
        {
            InitData();

            this.menuAll.IsChecked = true;
            this.menuAdd.IsChecked = false;
            this.menuModify.IsChecked = false;
            this.menuDel.IsChecked = false;
        };
        // One handler serves all three items and reads every check state, so each checked item
        // adds its difference ids to the filter.
        this.menuAdd.Click += ChangeFilterClick;
        this.menuModify.Click += ChangeFilterClick;
        this.menuDel.Click += ChangeFilterClick;

        // Passes the first root as an explicit start, so the root itself is tested and can become
        // focused if its DifferentType is not Default.
        this.FindFirstNodeCommand = ReactiveCommand.Create(() =>
        {
            var startNode = TreeDataSource.FirstOrDefault();
            if (startNode == null) return;
            this.FindNextNode(startNode);
        });
        this.FindNextNodeCommand = ReactiveCommand.Create(() =>
        {
            FindNextNode();
        });

        // Descends by last children from the first root only, then searches backwards from that
        // deepest node, which is itself tested first.
        this.FindLastNodeCommand = ReactiveCommand.Create(() =>
        {
            var startNode = TreeDataSource.FirstOrDefault();
            if (startNode == null) return;
            var lastNode = this.GetLastNode(startNode);
            this.FindPreviousNode(lastNode);
        });
        this.FindPrevNodeCommand = ReactiveCommand.Create(() =>
        {
            FindPreviousNode();
        });
    }

    /// <summary>
    /// Needs Entities to hold at least one node, because the index 0 access throws on an empty
    /// collection.
    /// </summary>
    public void InitData()
    {
        this.TreeDataSource.Clear();
        this.TreeDataSource.AddRange(Entities);
        this.TreeDataSource[0].IsExpanded = true;
    }

    /// <summary>
    /// An Avalonia control can have only one logical parent, so the shared items are removed from
    /// the menu that last held them before they are added to the new one.
    /// </summary>
    public ContextMenu GetContextMenu()
    {
        ContextMenu menu = new ContextMenu();
        if (this.menuAll.Parent != null)
            (this.menuAll.Parent as ContextMenu)?.Items.Clear();
        menu.Items.Add(this.menuAll);
        menu.Items.Add(this.menuAdd);
        menu.Items.Add(this.menuModify);
        menu.Items.Add(this.menuDel);

        return menu;
    }

    /// <summary>
    /// Chooses the list to search by the node's DifferentType and matches DataId against each
    /// item's Id. The property differences are then looked up in Properties by the same Id.
    /// </summary>
    private void OnFocusedNodeChanged(DifferentNodeEntity entity)
    {
        if (entity is null) return;
        global::MelveRel.AppFrame.Interface.DataItem dataItem = null;
        List<DifferenceProperty> dataDifference = null;
        if (entity.DifferentType == DifferentType.Modify)
        {
            // Only entries whose data changed are shown, and the property panel displays the
            // modified side of the pair.
            var modifyData = DifferenceView.ModifyItems.Find(o => o.Id==entity.DataId&&o.ModifyState.HasFlag(ModifyType.DataModify));
            if (modifyData != null)
            {
                dataItem = modifyData.ModifiedItem;
                dataDifference = this.Properties.Find(o => o.Id == modifyData.Id)?.Properties;
            }
        }
        else if (entity.DifferentType == DifferentType.Add)
        {
            // Added and deleted entries are data items themselves, so they go to the panel
            // directly, unlike modified entries, which are wrapped.
            var addData = DifferenceView.AddItems.Find(o => o.Id == entity.DataId);
            if (addData != null)
            {
                dataItem = addData;
                dataDifference = this.Properties.Find(o => o.Id == addData.Id)?.Properties;
            }
        }
        else if (entity.DifferentType == DifferentType.Subtraction)
        {
            var delData = DifferenceView.DeleteItems.Find(o=>o.Id==entity.DataId);
            if (delData!=null)
            {
                dataItem = delData;
                dataDifference = this.Properties.Find(o => o.Id == delData.Id)?.Properties;
            }
        }

        // Runs even when no match was found (for example on a Default node), so the panel then
        // receives null for both the item and the differences.
        CompareController.Instance().ComparePropertyOperate.ShowProperty(dataItem, dataDifference, true);
    }

    /// <summary>
    /// Returns true whether or not a node with this DataId exists. Focus changes only when one is
    /// found.
    /// </summary>
    public bool FixPositionNode(string dataId)
    {
        var node = FindNodeBy(dataId);
        if (node is not null)
        {
            this.FocusedNodeEntity = node;
        }

        return true;
    }

    public DifferentNodeEntity? FindNodeEntity(string dataId)
    {
        return FindNodeBy(dataId);
    }

    public void RefreshTreeState(string dataId)
    {
    }

    /// <summary>
    /// Depth-first pre-order search by DataId across all roots, returning the first match. The
    /// lambda is declared as null first so that its body can call itself recursively.
    /// </summary>
    protected DifferentNodeEntity? FindNodeBy(string dataId)
    {
        Func<DifferentNodeEntity, DifferentNodeEntity> action = null;
        action = (parent) =>
        {
            foreach (var item in parent.SubNodes)
            {
                if (item.DataId == dataId)
                    return item;
                var result = action.Invoke(item);
                if (result != null)
                    return result;
            }
            ;
            return null;
        };

        foreach (var item in this.TreeDataSource)
        {
            if (item.DataId == dataId)
                return item;
            var result = action.Invoke(item);
            if (result != null)
                return result;
        }
        ;
        return null;
    }


    /// <summary>
    /// Checking any specific filter unchecks "all". Unchecking one leaves "all" as it is, and the
    /// tree is still rebuilt from whichever specific filters remain checked.
    /// </summary>
    private void ChangeFilterClick(object sender, RoutedEventArgs e)
    {
        var menu = (MenuItem)sender;
        if (menu is not null)
        {
            if (menu.IsChecked)
            {
                menuAll.IsChecked = false;
            }
            
        }

        List<string> ids = new List<string>();
        if (menuAdd.IsChecked)
        {
            ids.AddRange(DifferenceView.AddItems.Select(o=>o.Id).ToList());
        }
        if (menuModify.IsChecked)
        {
            ids.AddRange(DifferenceView.ModifyItems.Select(o => o.Id).ToList());
        }
        if (menuDel.IsChecked)
        {
            ids.AddRange(DifferenceView.DeleteItems.Select(o => o.Id).ToList());
        }

        // Produces a flat list of matching nodes plus their ancestors, which the service then
        // arranges into a tree. TreeDataSource[0] afterwards needs that tree to have at least one
        // root.
        var treeDataSource = GenerateTreeDataByIds(ids, DataSource);
        var source = CompareProjectService.Instance().GenerateTreeDataSource(treeDataSource);
        this.TreeDataSource.Clear();
        this.TreeDataSource.AddRange(source);
        this.TreeDataSource[0].IsExpanded=true;
    }

    /// <summary>
    /// Keeps every node whose DataId is in ids, together with its ancestor chain, so the filtered
    /// nodes stay reachable from the root. For example, with ids {X}, root A, B under A, and C
    /// (DataId X) under B, the root goes in first, then C, then B; the walk stops at A because A
    /// carries the root OwnerId, giving [A, C, B].
    /// </summary>
    private List<DifferentNodeEntity> GenerateTreeDataByIds(List<string> ids, List<DifferentNodeEntity> treeListDataSource)
    {
        List<DifferentNodeEntity> resultList = new List<DifferentNodeEntity>();
        if (treeListDataSource is not null)
        {
            // The root is picked by its OwnerId matching this fixed marker and is always added
            // first.
            var root = treeListDataSource.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
            resultList.Add(root);
            DifferentNodeEntity curNode = null;
            var datas = new List<DifferentNodeEntity>();
            // Nodes with State 1 are excluded both from matching and from the ancestor walk, so a
            // chain through such a node ends at it.
            var cloneSource = treeListDataSource.FindAll(o => o.State != 1);
            datas.AddRange(cloneSource.FindAll(o => !string.IsNullOrEmpty(o.DataId) && ids.Contains(o.DataId)));
            foreach (var data in datas)
            {
                curNode = data;
                // Stops at the first ancestor already collected, so shared ancestors are added
                // once. A second match D under B adds only D, because B is already in the list.
                while (!resultList.Exists(o => o.Id == curNode.Id))
                {
                    resultList.TryAdd(curNode);
                    curNode = cloneSource.Find(o => o.Id == curNode.Pid);
                    if (curNode is null || curNode.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                        break;
                }
            }
        }
        return resultList.Clone();
    }
    /// <summary>
    /// With an explicit start node, that node is tested itself. Without one, the search begins at
    /// the pre-order successor of the focused node, and a null focus finds nothing.
    /// </summary>
    private void FindNextNode(DifferentNodeEntity node=null)
    {
        DifferentNodeEntity nextNode = null;
        if (node is not null)
        {
            nextNode = node;
        }
        else
        {
            nextNode = GetNextNode(FocusedNodeEntity);
        }

        while (nextNode != null)
        {
            // Check if node is valid based on DifferentType
            if (nextNode.DifferentType != DifferentType.Default)
            {
                break;
            }

            // Continue to the next node if it's not valid
            nextNode = GetNextNode(nextNode);
        }

        // Update the focus to the next valid node
        if (nextNode != null)
        {
            FocusedNodeEntity = nextNode;


            // Expand all parent nodes to ensure the node is visible in the UI
            var parent = FindParentNodeBy(nextNode.Id);
            // FindParentNodeBy returns null for a root, so this loop expands every ancestor up to
            // and including the root.
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = FindParentNodeBy(parent.Id);
            }

        }
    }
    /// <summary>
    /// Same as FindNextNode but in reverse pre-order. It stops silently, leaving focus unchanged,
    /// when no earlier node has a non-Default DifferentType.
    /// </summary>
    private void FindPreviousNode(DifferentNodeEntity node = null)
    {
        DifferentNodeEntity previousNode=null;
        if (node is not null)
        {
            previousNode = node;
        }
        else
        {
            previousNode = GetPreviousNode(FocusedNodeEntity);
        }
        while (previousNode != null)
        {
            // Check if node is valid based on DifferentType
            if (previousNode.DifferentType != DifferentType.Default)
            {
                break;
            }

            // Continue to the previous node if it's not valid
            previousNode = GetPreviousNode(previousNode);
        }

        // Update the focus to the previous valid node
        if (previousNode != null)
        {
            FocusedNodeEntity = previousNode;
            // Expand all parent nodes to ensure the node is visible in the UI
            var parent = FindParentNodeBy(previousNode.Id);
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = FindParentNodeBy(parent.Id);
            }

        }
    }

    /// <summary>
    /// Pre-order successor: first child, else next sibling, else the next sibling of the nearest
    /// ancestor that has one. A root has no parent and so no siblings, which keeps the walk inside
    /// the subtree of the root it starts in.
    /// </summary>
    public DifferentNodeEntity GetNextNode(DifferentNodeEntity currentNode)
    {
        if (currentNode == null)
            return null;

        // 查询当前节点是否有子节点
        if (currentNode.SubNodes != null && currentNode.SubNodes.Count > 0)
        {
            return currentNode.SubNodes[0]; // 返回第一个子节点
        }

        // 查询下一个兄弟节点
        DifferentNodeEntity nextSibling = GetNextSibling(currentNode);
        if (nextSibling != null)
        {
            return nextSibling; // 返回下一个兄弟节点
        }

        // 查询父节点的下一个兄弟节点
        return GetNextNodeFromParent(currentNode);
    }

    /// <summary>
    /// Siblings come from the parent's SubNodes, located by a full tree scan on Id. A node that is
    /// a root gets no sibling.
    /// </summary>
    private DifferentNodeEntity GetNextSibling(DifferentNodeEntity node)
    {
        var parent = FindParentNodeBy(node.Id);
        if (parent == null)
        {
            return null; // 没有父节点，则没有兄弟节点
        }

        var siblings = parent.SubNodes;
        int index = siblings.IndexOf(node);

        if (index < siblings.Count - 1)
        {
            return siblings[index + 1]; // 返回下一个兄弟节点
        }

        return null; // 没有下一个兄弟节点
    }

    private DifferentNodeEntity GetNextNodeFromParent(DifferentNodeEntity node)
    {
        var parent = FindParentNodeBy(node.Id);

        while (parent != null)
        {
            // 查询父节点的下一个兄弟节点
            var nextSiblingOfParent = GetNextSibling(parent);
            if (nextSiblingOfParent != null)
            {
                return nextSiblingOfParent; // 返回父节点的下一个兄弟节点
            }

            parent = FindParentNodeBy(parent.Id); // 向上查找父节点
        }

        return null; // 没有找到合适的节点
    }

    /// <summary>
    /// Reverse pre-order: the deepest last descendant of the previous sibling, else the parent.
    /// With A holding [B, C] and B holding [B1], the predecessor of C is B1, of B1 it is B, and of
    /// B it is A.
    /// </summary>
    private DifferentNodeEntity GetPreviousNode(DifferentNodeEntity currentNode)
    {
        if (currentNode == null)
            return null;

        // 首先检查当前节点是否有前一个兄弟节点
        var previousSibling = GetPreviousSibling(currentNode);
        if (previousSibling != null)
        {
            // 如果有前一个兄弟节点，则找到其最后一个子节点
            return GetLastDescendant(previousSibling);
        }

        // 如果没有前一个兄弟节点，则返回父节点
        return FindParentNodeBy(currentNode.Id);
    }

    private DifferentNodeEntity GetPreviousSibling(DifferentNodeEntity node)
    {
        var parent = FindParentNodeBy(node.Id);
        if (parent == null)
            return null; // 没有父节点，则没有兄弟节点

        var siblings = parent.SubNodes;
        int index = siblings.IndexOf(node);

        // 返回前一个兄弟节点，如果它是第一个兄弟节点则返回null
        return index > 0 ? siblings[index - 1] : null;
    }

    /// <summary>
    /// Follows last children down until it reaches a node with a null or empty SubNodes.
    /// </summary>
    private DifferentNodeEntity GetLastDescendant(DifferentNodeEntity node)
    {
        // 如果节点没有子节点，返回它自己
        if (node.SubNodes == null || node.SubNodes.Count == 0)
            return node;

        // 查找最后一个子节点并递归调用
        var lastChild = node.SubNodes.Last();
        return GetLastDescendant(lastChild);
    }
    /// <summary>
    /// Same descent as GetLastDescendant but accepts null. Called only with the first root of
    /// TreeDataSource.
    /// </summary>
    private DifferentNodeEntity GetLastNode(DifferentNodeEntity root)
    {
        if (root == null)
            return null;

        // 如果根节点有子节点，递归调用访问最后一个子节点
        if (root.SubNodes != null && root.SubNodes.Count > 0)
        {
            return GetLastNode(root.SubNodes.Last());
        }

        // 如果没有子节点，当前节点即为树的最后一个节点
        return root;
    }

    /// <summary>
    /// Scans the whole tree from every root on each call, matching on Id and returning the first
    /// parent found in pre-order. The ancestor-expansion loops therefore repeat this scan once per
    /// level of depth.
    /// </summary>
    private DifferentNodeEntity FindParentNodeBy(string nodeId)
    {
        Func<DifferentNodeEntity, DifferentNodeEntity> action = null;
        action = (parent) =>
        {
            foreach (var item in parent.SubNodes)
            {
                if (item.Id == nodeId)
                    return parent;
                var result = action.Invoke(item);
                if (result != null)
                    return result;
            }
            ;
            return null;
        };

        foreach (var item in this.TreeDataSource)
        {
            // A root id has no parent, so the search ends here with null instead of looking into
            // other subtrees.
            if (item.Id == nodeId)
                return null;
            var result = action.Invoke(item);
            if (result != null)
                return result;
        }
        ;
        return null;
    }
}
