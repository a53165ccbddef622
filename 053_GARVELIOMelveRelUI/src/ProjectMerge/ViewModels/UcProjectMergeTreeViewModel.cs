/*
 * Drives the merge difference tree. It keeps a flat list of difference nodes linked by Id and Pid,
 * a nested tree built from them for display, and the filter and per-node context menus. Accepting
 * or rejecting a node sets IsReject on it, propagates state to ancestors or descendants in the
 * flat list, and refreshes each touched node's RejectState. Focusing a node pushes its data item
 * and merge properties to the shared property panel. Navigation commands walk the displayed tree
 * in pre-order, skip Same nodes, focus the hit and expand its ancestors.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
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
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.Compare;
using GARVELIO.MelveRel.UI.CompareProjects;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels
{
    public class UcProjectMergeTreeViewModel : ViewModelBase, ICompareTree
    {
        #region 变量
        /// <summary>
        /// The filter items are created once and reused by every menu from GetContextMenu. Their
        /// IsChecked flags are the filter state that ChangeFilterClick reads.
        /// </summary>
        MenuItem menuAll;
        MenuItem menuAdd;
        MenuItem menuModify;
        MenuItem menuDel;
        DifferentNodeEntity _focusedNodeEntity;
        MTreeNodeEntity _SelectNodeEntity;
        #endregion

        #region 属性
        /// <summary>
        /// Flat list of every difference node, where a parent is found by matching a node's Pid to
        /// another node's Id. The accept, reject and filter logic searches this list rather than
        /// the nested tree.
        /// </summary>
        public List<DifferentNodeEntity> DataSource { get; set; }

        /// <summary>
        /// Top-level nodes that InitData loads into the tree; RefreshTreeState also searches only
        /// this list.
        /// </summary>
        public List<DifferentNodeEntity> Entities { get; set; }

        /// <summary>
        /// SourceView and TargetView supply the Id lists of added, modified and deleted items,
        /// which the filter matches against node DataId.
        /// </summary>
        public DifferenceView SourceView { get; set; }

        public DifferenceView TargetView { get; set; }

        /// <summary>
        /// Merge property sets keyed by data item Id. They are looked up both to display a node's
        /// properties and to reset them when a removal is accepted.
        /// </summary>
        public List<DataMergeProperty> Properties { get; set; }

        /// <summary>
        /// Resolves a node's DataId to its DataItem. A failed lookup leaves the property panel
        /// without data and skips the property reset.
        /// </summary>
        public ICurrentService AncestorService { get; set; }

        /// <summary>
        /// 合并的数据列表
        /// </summary>
        public List<DifferentNodeEntity> MergeList => DataSource;

        /// <summary>
        /// The collection the tree control shows. InitData and ChangeFilterClick replace only its
        /// contents, never the instance.
        /// </summary>
        public ObservableCollection<DifferentNodeEntity> TreeDataSource { get; set; }

        /// <summary>
        /// 选中的视图节点
        /// </summary>
        public DifferentNodeEntity FocusedNodeEntity
        {
            get => _focusedNodeEntity;
            set
            {
                // OnFocusedNodeChanged runs on every set, even when the value is unchanged, so
                // focusing the same node again reloads the property panel.
                this.RaiseAndSetIfChanged(ref _focusedNodeEntity, value);
                OnFocusedNodeChanged(value);
            }
        }

        /// <summary>
        ///  选中的模型树节点
        /// </summary>
        public MTreeNodeEntity SelectNodeEntity
        {
            get => _SelectNodeEntity;
            set
            {
                _SelectNodeEntity = value;
            }
        }
        #endregion

        /// <summary>
        /// 查找第一个节点
        /// </summary>
        public ReactiveCommand<Unit, Unit> FindFirstNodeCommand { get; set; }
        /// <summary>
        /// 查找下一个节点
        /// </summary>
        public ReactiveCommand<Unit, Unit> FindNextNodeCommand { get; set; }
        /// <summary>
        /// 查找最后一个节点
        /// </summary>
        public ReactiveCommand<Unit, Unit> FindLastNodeCommand { get; set; }
        /// <summary>
        /// 查找上一个节点
        /// </summary>
        public ReactiveCommand<Unit, Unit> FindPrevNodeCommand { get; set; }

        public UcProjectMergeTreeViewModel()
        {
            // Radio-style items. ChangeFilterClick combines whichever of the three type filters
            // are checked, while menuAll stands for no filter.
            menuAll = new MenuItem() { Header = "所有更改", ToggleType = MenuItemToggleType.Radio };
            menuAdd = new MenuItem() { Header = "新增更改", ToggleType = MenuItemToggleType.Radio };
            menuModify = new MenuItem() { Header = "变更更改", ToggleType = MenuItemToggleType.Radio };
            menuDel = new MenuItem() { Header = "删除更改", ToggleType = MenuItemToggleType.Radio };
            TreeDataSource = new ObservableCollection<DifferentNodeEntity>();

            menuAll.IsChecked = true;
            // Choosing all changes rebuilds the tree from Entities rather than from DataSource and
            // clears the three type filters.
            menuAll.Click += (s, e) =>
            {
                InitData();
                menuAll.IsChecked = true;
                menuAdd.IsChecked = false;
                menuModify.IsChecked = false;
                menuDel.IsChecked = false;
            };
            menuAdd.Click += ChangeFilterClick;
            menuModify.Click += ChangeFilterClick;
            menuDel.Click += ChangeFilterClick;

            // The search includes the first root itself, so that root is focused when it is not
            // Same.
            FindFirstNodeCommand = ReactiveCommand.Create(() =>
            {
                var rootNode = TreeDataSource.FirstOrDefault();
                if (rootNode != null)
                {
                    FindNextNode(rootNode);
                }
            });
            FindNextNodeCommand = ReactiveCommand.Create(() =>
            {
                FindNextNode();
            });

            // The search starts from the last pre-order node of the first root and moves backwards
            // inclusively, so that node is chosen if it is not Same.
            FindLastNodeCommand = ReactiveCommand.Create(() =>
            {
                var rootNode = TreeDataSource.FirstOrDefault();

                if (rootNode != null)
                {
                    // 查找最后一个节点
                    var lastNode = GetLastNode(rootNode);
                    FindPreviousNode(lastNode);
                }
            });
            FindPrevNodeCommand = ReactiveCommand.Create(() =>
            {
                FindPreviousNode();
            });

        }


        #region Function

        /// <summary>
        /// 初始赋值
        /// </summary>
        public void InitData()
        {
            TreeDataSource.Clear();
            TreeDataSource.AddRange(Entities);
            // Index 0 requires Entities to hold at least one node; an empty list makes the indexer
            // throw.
            TreeDataSource[0].IsExpanded = true;
        }

        /// <summary>
        /// 获取数控件上下文菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            // The four filter items are shared, and a control can have only one logical parent.
            // They are therefore removed from the previously returned menu before being added to
            // this new one.
            if (menuAll.Parent != null)
            {
                (menuAll.Parent as ContextMenu)?.Items.Clear();
            }
            menu.Items.Add(menuAll);
            menu.Items.Add(menuAdd);
            menu.Items.Add(menuModify);
            menu.Items.Add(menuDel);
            return menu;
        }

        /// <summary>
        /// 获取模型树合并上下午菜单
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ContextMenu GetMenuForMerger(DifferentNodeEntity entity)
        {
            // A new menu is built for each call, and each command closes over the given entity.
            ContextMenu menu = new ContextMenu();
            #region Menu
            var acceptMenu = new MenuItem()
            {
                Header = "接受",
                Command = ReactiveCommand.Create(() =>
                {
                    Accept(entity);
                })
            };

            var rejectMenu = new MenuItem()
            {
                Header = "拒绝",
                Command = ReactiveCommand.Create(() =>
                {
                    Reject(entity);
                })
            };

            var acceptMenuRecursively = new MenuItem()
            {
                Header = "接受(包含子数据)",
                Command = ReactiveCommand.Create(() =>
                {
                    Accept(entity);
                })
            };

            var rejectMenuRecursively = new MenuItem()
            {
                Header = "拒绝(包含子数据)",
                Command = ReactiveCommand.Create(() =>
                {
                    Reject(entity);
                })
            };
            #endregion
            // Only the accept and reject items go into the returned menu, and all items start
            // disabled.
            menu.Items.Add(acceptMenu);
            menu.Items.Add(rejectMenu);
            rejectMenu.IsEnabled = false;
            acceptMenu.IsEnabled = false;
            acceptMenuRecursively.IsEnabled = false;
            rejectMenuRecursively.IsEnabled = false;

            // Only Add and Remove nodes can be toggled, and only toward the state they are not in.
            // For example, a rejected Add node gets only Accept enabled. Any other difference type
            // gets a menu with both items disabled.
            if (entity.DifferentType == DifferentType.Remove || entity.DifferentType == DifferentType.Add)
            {
                if (entity.IsReject)//被拒绝
                {
                    acceptMenu.IsEnabled = true;
                }
                else//已接收
                {
                    rejectMenu.IsEnabled = true;
                }

                // 子物体不为空时才显示
                if (FocusedNodeEntity?.SubNodes.Count > 0)
                {
                    acceptMenuRecursively.IsEnabled = true;
                    rejectMenuRecursively.IsEnabled = true;
                }
            }

            return menu;
        }


        /// <summary>
        /// 接受所有改动
        /// </summary>
        /// <param name="entity"></param>
        private void Accept(DifferentNodeEntity entity)
        {
            // Accepting a Remove cascades downward, while accepting an Add climbs upward through
            // its ancestors.
            entity.IsReject = false;//接受
            #region Accept
            #region Remove Accept  //需要被删除的当前节点
            // For an accepted removal, SetRejectStateOfEntity resets the node's merge properties
            // and makes its descendants follow the deletion.
            if (entity.DifferentType == DifferentType.Remove)
            {
                SetRejectStateOfEntity(entity, DataSource);
            }
            #endregion

            #region Add Accept  //需要添加的当前节点
            else if (entity.DifferentType == DifferentType.Add)
            {
                //节点接受需要添加的节点时，必须在父节点接受的时候才能继续做子节点的删除操作
                var curNode = entity;
                // Each pass moves curNode to its parent and stops when Find returns no parent, so
                // every ancestor up to the root is visited. Example: accept Add node C under
                // Remove node B under A. If B is accepted it is flipped to rejected, keeping C's
                // parent, and A is then checked the same way.
                while (DataSource.Exists(o => o.Id == curNode.Id))
                {
                    curNode = DataSource.Find(o => o.Id == curNode.Pid);
                    if (curNode == null)
                    {
                        break;
                    }
                    if (curNode.DifferentType == DifferentType.Remove && !curNode.IsReject)
                    {
                        curNode.IsReject = true;//拒绝
                        SetRejectState(curNode);
                    }
                    else if (curNode.DifferentType == DifferentType.Add && curNode.IsReject)
                    {
                        // A rejected added ancestor is accepted so that the accepted child does
                        // not sit under an ancestor that will not be added.
                        curNode.IsReject = false;//接受
                        SetRejectState(curNode);
                    }
                }
            }
            #endregion
            #endregion
            // The entity's own icon is refreshed last, after any ancestor changes.
            SetRejectState(entity);
        }

        /// <summary>
        /// 拒绝所有改动
        /// </summary>
        /// <param name="entity"></param>
        private void Reject(DifferentNodeEntity entity)
        {
            // The entity's icon is refreshed at once, before any propagation.
            entity.IsReject = true;//拒绝
            SetRejectState(entity);

            // Rejecting an addition rejects every added descendant below it.
            if (entity.DifferentType == DifferentType.Add)
            {
                SetRejectStateOfEntityByAdd(entity);
            }
            else if (entity.DifferentType == DifferentType.Remove)
            {
                //Rejected需要向上传播状态，防止父节点添加的是当前节点，父节点无法删除
                //节点接受需要添加的节点时，必须在父节点接受的时候才能继续做子节点的删除操作
                var curNode = entity;
                // Walks every ancestor up to the root. Only accepted Remove ancestors are flipped
                // to rejected, and Add ancestors keep their state.
                while (DataSource.Exists(o => o.Id == curNode.Id))
                {
                    curNode = DataSource.Find(o => o.Id == curNode.Pid);
                    if (curNode == null)
                    {
                        break;
                    }
                    if (curNode.DifferentType == DifferentType.Remove && !curNode.IsReject)
                    {
                        curNode.IsReject = true;//拒绝
                        SetRejectState(curNode);
                    }
                }
            }
        }


        /// <summary>
        /// 递归执行子数据操作-接受
        /// </summary>
        /// <param name="entity"></param>
        private void AcceptRecursively(DifferentNodeEntity entity)
        {
            entity.IsReject = false;
        }

        /// <summary>
        /// 递归执行子数据操作-拒绝
        /// </summary>
        /// <param name="entity"></param>
        private void RejectRecursively(DifferentNodeEntity entity)
        {
            entity.IsReject = true;
        }

        /// <summary>
        /// 递归获取数据集中所有数据的是否被拒绝状态
        /// </summary>
        /// <param name="node"></param>
        private void SetRejectStateOfEntity(DifferentNodeEntity node, List<DifferentNodeEntity> dataSource)
        {
            // Properties are reset only when the node is an accepted removal. The child recursion
            // below runs for every node regardless of type.
            if (node.DifferentType == DifferentType.Remove && !node.IsReject)//需要删除的元素设置为米接受
            {
                //此时当前节点必定是接受的
                if (AncestorService.TryGetDataItem(node.DataId, out DataItem data))
                {
                    // A deleted element has no changed properties to roll back.
                    var properties = Properties.Find(o => o.Id == data.Id)?.Properties ?? new List<MergeProperty>();
                    // Each property loses its merged value and update flag, and each side that
                    // changed returns to UnChange.
                    foreach (var item in properties)
                    {
                        item.MergeValue = string.Empty;
                        item.MergeRealValue = string.Empty;
                        item.IsUpdate = false;
                        if (item.IsSourceChange)
                        {
                            item.SourceSelectionState = ChangeSelectionState.UnChange;
                            if (item.SourceValue is List<ViewItem> sViewItems)
                            {
                                List<ViewItem> viewItems1 = new List<ViewItem>();
                                foreach (var view in sViewItems)
                                {
                                    ViewItem viewIt2em = view.Clone();//防止UI绑定后属性不能及时回滚，所以做克隆处理
                                    viewItems1.Add(viewIt2em);
                                }
                                item.SourceValue = viewItems1;
                            }
                        }
                        if (item.IsTargetChange)
                        {
                            item.TargetSelectionState = ChangeSelectionState.UnChange;
                            if (item.TargetValue is List<ViewItem> tViewItems)
                            {
                                List<ViewItem> viewItems = new List<ViewItem>();
                                foreach (var view in tViewItems)
                                {
                                    ViewItem viewItem = view.Clone();//防止UI绑定后属性不能及时回滚，所以做克隆处理
                                    viewItems.Add(viewItem);
                                }
                                item.TargetValue = viewItems;
                            }
                        }
                    }
                }
            }

            // Children of a removed node follow the removal: added children are rejected and
            // removed children are accepted, and the same rule then recurses through their
            // subtrees. Example: accepting Remove node B with an Add child C rejects C, refreshes
            // its icon, then processes C's children.
            var subNodes = dataSource.FindAll(o => o.Pid == node.Id);
            foreach (var item in subNodes)
            {
                if (item.DifferentType == DifferentType.Add)
                {
                    item.IsReject = true;//拒绝
                }
                else if (item.DifferentType == DifferentType.Remove)
                {
                    item.IsReject = false;
                }
                SetRejectState(item);
                SetRejectStateOfEntity(item, dataSource);
            }
        }


        /// <summary>
        /// Recurses through every descendant, including non-Add nodes, but changes only Add nodes,
        /// rejecting them and refreshing their icons. Removed descendants keep their state.
        /// </summary>
        private void SetRejectStateOfEntityByAdd(DifferentNodeEntity node)
        {
            var subNodes = DataSource.FindAll(o => o.Pid == node.Id);
            foreach (var item in subNodes)
            {
                if (item.DifferentType == DifferentType.Add)
                {
                    item.IsReject = true;//拒绝
                    SetRejectState(item);
                }
                SetRejectStateOfEntityByAdd(item);
            }
        }

        /// <summary>
        /// 改变为被拒绝状态
        /// </summary>
        /// <param name="entity"></param>
        private void SetRejectState(DifferentNodeEntity entity)
        {
            // RejectState holds an image file name: Accepted.png or Rejected.png for Add and
            // Remove nodes, and an empty string for any other type.
            string img = "";
            if (entity.DifferentType == DifferentType.Remove || entity.DifferentType == DifferentType.Add)
            {
                if (!entity.IsReject)
                {
                    img = "Accepted.png";
                }
                else if (entity.IsReject)//被拒绝
                {
                    img = "Rejected.png";
                }
            }

            entity.RejectState = img;
        }

        /// <summary>
        /// 选中项改变
        /// </summary>
        /// <param name="entity"></param>
        private void OnFocusedNodeChanged(DifferentNodeEntity entity)
        {
            if (entity == null)
                return;

            // Modify, Add and Remove run the same lookup. For any other type, data and properties
            // stay null and are still passed to ShowProperty.
            DataItem data = null;
            List<MergeProperty> curPorps = null;
            if (entity.DifferentType == DifferentType.Modify) //修改
            {
                if (AncestorService.TryGetDataItem(entity.DataId, out DataItem dataItem))
                {
                    data = dataItem;
                    curPorps = Properties.Find(o => o.Id == data.Id)?.Properties;
                }
            }
            else if (entity.DifferentType == DifferentType.Add) //新增
            {
                if (AncestorService.TryGetDataItem(entity.DataId, out DataItem dataItem))
                {
                    data = dataItem;
                    curPorps = Properties.Find(o => o.Id == data.Id)?.Properties;
                }
            }
            else if (entity.DifferentType == DifferentType.Remove) //删除
            {
                if (AncestorService.TryGetDataItem(entity.DataId, out DataItem dataItem))
                {
                    data = dataItem;
                    curPorps = Properties.Find(o => o.Id == data.Id)?.Properties;
                }
            }
            CompareController.Instance().MergePropertyOperate.ShowProperty(data, curPorps, true);
        }


        //视图的定位
        public bool FixPositionNode(string dataId)
        {
            // Returns true whether or not a node with that DataId was found. Focusing a found node
            // also reloads the property panel through the setter.
            var entity = FindNodeBy(dataId);
            if (entity != null)
                FocusedNodeEntity = entity;
            return true;
        }

        public DifferentNodeEntity FindNodeEntity(string dataId)
        {
            return FindNodeBy(dataId);
        }

        //是否被拒绝
        public void RefreshTreeState(string dataId)
        {
            // Only the top-level Entities list is searched, and only IsReject changes; RejectState
            // keeps its old value.
            var curEntity = Entities.Find(o => o.DataId == dataId);
            curEntity.IsReject = true;
        }

        //查找节点
        protected DifferentNodeEntity FindNodeBy(string dataId)
        {
            // Depth-first pre-order search of the displayed tree by DataId. The lambda is assigned
            // after it is declared so it can call itself. If DataIds repeat, the first match wins.
            Func<DifferentNodeEntity, DifferentNodeEntity> action = null;
            action = (parent) =>
            {
                foreach (var node in parent.SubNodes)
                {
                    if (node.DataId == dataId)
                    {
                        return node;
                    }
                    var findNode = action(node);
                    if (findNode != null)
                    {
                        return findNode;
                    }
                }
                return null;
            };

            foreach (var node in TreeDataSource)
            {
                if (node.DataId == dataId)
                {
                    return node;
                }
                var findNode = action(node);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }

        /// <summary>
        /// 更改过滤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChangeFilterClick(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            // A checked type filter unchecks menuAll, and the filter then unions the Ids of every
            // type filter still checked. Example: with Add and Delete checked, the add and delete
            // Ids are gathered from both views.
            if (menu != null && menu.IsChecked)
                menuAll.IsChecked = false;

            List<string> ids = new List<string>();
            if (menuAdd.IsChecked)
            {
                ids.AddRange(SourceView.AddItems.Select(o => o.Id).ToList());
                ids.AddRange(TargetView.AddItems.Select(o => o.Id).ToList());
            }
            if (menuModify.IsChecked)
            {
                ids.AddRange(SourceView.ModifyItems.Select(o => o.Id).ToList());
                ids.AddRange(TargetView.ModifyItems.Select(o => o.Id).ToList());
            }
            if (menuDel.IsChecked)
            {
                ids.AddRange(SourceView.DeleteItems.Select(o => o.Id).ToList());
                ids.AddRange(TargetView.DeleteItems.Select(o => o.Id).ToList());
            }

            // If no type filter is checked, ids is empty and only the root entry reaches the
            // filtered list.
            var fliterData = GenerateTreeDataByIds(ids, DataSource);
            var dataSource = CompareProjectService.Instance().GenerateTreeDataSource(fliterData);

            TreeDataSource.Clear();
            TreeDataSource.AddRange(dataSource);

            // The rebuilt tree needs at least one root for index 0.
            TreeDataSource[0].IsExpanded = true;
        }

        /// <summary>
        /// 过滤出相应的card
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="treeListDataSource"></param>
        /// <returns></returns>
        List<DifferentNodeEntity> GenerateTreeDataByIds(List<string> ids, List<DifferentNodeEntity> treeListDataSource)
        {
            List<DifferentNodeEntity> data = new List<DifferentNodeEntity>();

            if (treeListDataSource != null)
            {
                // The root is the node whose OwnerId equals the fixed constant. It is added first
                // even if Find returns null.
                var dataEntity = treeListDataSource.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
                data.Add(dataEntity);//添加根节点
                DifferentNodeEntity curNode = null;
                List<DifferentNodeEntity> curNodes = new List<DifferentNodeEntity>();
                // Nodes in the Forbidded state are excluded both as matches and as ancestors, so a
                // climb stops at a forbidden parent.
                var dataSource = treeListDataSource.FindAll(o => o.State != GARVELIOStatus.Forbidded);
                curNodes.AddRange(dataSource.FindAll(o => !string.IsNullOrEmpty(o.DataId) && ids.Contains(o.DataId)));
                foreach (var item in curNodes)
                {
                    curNode = item;
                    // Each match climbs its parent chain, adding nodes until it reaches one
                    // already collected, a missing or forbidden parent, or the root. Example:
                    // match N5 with parent N3 under root N1 adds N5 and N3 and stops at N1, giving
                    // [root, N5, N3]. A second match under N3 stops as soon as it reaches N3.
                    while (!data.Exists(o => o.Id == curNode.Id))
                    {
                        data.TryAdd(curNode);//向上递归添加所有父节点
                        curNode = dataSource.Find(o => o.Id == curNode.Pid);
                        if (curNode == null)
                        {
                            break;
                        }
                        if (curNode.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                        {
                            break;
                        }
                    }
                }
            }

            return data.Clone();
        }

        /// <summary>
        /// 查找所有视图节点中的下一个
        /// </summary>
        /// <param name="node"></param>
        void FindNextNode(DifferentNodeEntity node = null)
        {
            // A given start node is itself a candidate. Otherwise the search begins after the
            // focused node, and with no focused node GetNextNode returns null and nothing changes.
            DifferentNodeEntity curNode = null;
            if (node != null)
            {
                curNode = node;
            }
            else
            {
                curNode = GetNextNode(FocusedNodeEntity);
            }

            while (curNode != null)
            {
                // Same nodes are skipped. Running past the end of the pre-order walk leaves the
                // focus unchanged.
                if (curNode.DifferentType == DifferentType.Same)
                {
                    curNode = GetNextNode(curNode);
                }
                else
                {
                    break;
                }
            }

            if (curNode != null)
            {
                FocusedNodeEntity = curNode;
                // Every ancestor is expanded so the focused node is visible. Each FindParentNodeBy
                // call rescans the tree, so this costs depth times tree size.
                var parentNode = FindParentNodeBy(curNode.Id);
                while (parentNode != null)
                {
                    parentNode.IsExpanded = true;
                    parentNode = FindParentNodeBy(parentNode.Id);
                }
            }
        }

        /// <summary>
        /// Mirror of FindNextNode that uses the pre-order predecessor. With no argument it starts
        /// just before the focused node.
        /// </summary>
        void FindPreviousNode(DifferentNodeEntity node = null)
        {
            DifferentNodeEntity curNode = null;
            if (node != null)
            {
                curNode = node;
            }
            else
            {
                curNode = GetPreviousNode(FocusedNodeEntity);
            }

            while (curNode != null)
            {
                if (curNode.DifferentType == DifferentType.Same)
                {
                    curNode = GetPreviousNode(curNode);
                }
                else
                {
                    break;
                }
            }

            if (curNode != null)
            {
                FocusedNodeEntity = curNode;
                var parentNode = FindParentNodeBy(curNode.Id);
                while (parentNode != null)
                {
                    parentNode.IsExpanded = true;
                    parentNode = FindParentNodeBy(parentNode.Id);
                }
            }
        }

        /// <summary>
        /// 获取下一个节点
        /// </summary>
        /// <param name="currentNode"></param>
        public DifferentNodeEntity GetNextNode(DifferentNodeEntity currentNode)
        {
            // Pre-order successor: the first child, else the next sibling, else the next sibling
            // of the nearest ancestor that has one. Top-level nodes have no parent here, so the
            // walk never moves from one root entry to the next.
            if (currentNode == null)
            {
                return null;
            }

            //1. 子节点
            if (currentNode.SubNodes != null && currentNode.SubNodes.Count > 0)
            {
                return currentNode.SubNodes[0];
            }

            // 2. 兄弟节点
            DifferentNodeEntity temp = GetNextSibling(currentNode);
            if (temp != null)
                return temp;

            // 3. 父节点的兄弟节点
            return GetNextNodeFromParent(currentNode);
        }

        /// <summary>
        /// Siblings are the parent's SubNodes. The last child has no next sibling and yields null.
        /// </summary>
        DifferentNodeEntity GetNextSibling(DifferentNodeEntity node)
        {
            var parent = FindParentNodeBy(node.Id);
            if (parent == null) return null;

            var siblings = parent.SubNodes;
            int index = siblings.IndexOf(node);

            if (index < siblings.Count - 1)
            {
                return siblings[index + 1];
            }

            return null;
        }

        private DifferentNodeEntity GetNextNodeFromParent(DifferentNodeEntity node)
        {
            // Climbs ancestors until one has a following sibling. Null means the node was last in
            // pre-order.
            var parent = FindParentNodeBy(node.Id);
            while (parent != null)
            {
                var nextSibling = GetNextSibling(parent);
                if (nextSibling != null)
                    return nextSibling;

                parent = FindParentNodeBy(parent.Id);
            }
            return null;
        }


        /// <summary>
        /// 获取当前节点的上一个节点
        /// </summary>
        /// <param name="currentNode"></param>
        private DifferentNodeEntity GetPreviousNode(DifferentNodeEntity currentNode)
        {
            // Pre-order predecessor: the deepest last descendant of the previous sibling, else the
            // parent. Example: for the first child of P the result is P. For B after sibling A,
            // whose last child is A2, the result is A2's deepest last descendant, or A2 itself.
            if (currentNode == null)
            {
                return null;
            }

            // 1. 上一个兄弟节点
            DifferentNodeEntity temp = GetPreviousSibling(currentNode);
            if (temp != null)
            {
                return GetLastDescendant(temp); // 返回上一个兄弟节点的最后一个后代
            }

            // 2. 父节点
            return FindParentNodeBy(currentNode.Id);
        }

        /// <summary>
        /// 获取上一个兄弟节点
        /// </summary>
        /// <param name="node"></param>
        private DifferentNodeEntity GetPreviousSibling(DifferentNodeEntity node)
        {
            var parent = FindParentNodeBy(node.Id);
            if (parent == null) return null;

            var siblings = parent.SubNodes;
            int index = siblings.IndexOf(node);

            if (index > 0)
            {
                return siblings[index - 1];
            }

            return null;
        }

        /// <summary>
        /// Follows the last child down to a leaf; a node without children returns itself.
        /// </summary>
        private DifferentNodeEntity GetLastDescendant(DifferentNodeEntity node)
        {
            if (node.SubNodes == null || node.SubNodes.Count == 0)
            {
                return node;
            }

            var lastSubNode = node.SubNodes.Last();
            return GetLastDescendant(lastSubNode); // 递归获取最后一个节点
        }

        /// <summary>
        /// Same descent as GetLastDescendant with a null guard. Used to find the last pre-order
        /// node of the first root.
        /// </summary>
        private DifferentNodeEntity GetLastNode(DifferentNodeEntity root)
        {
            if (root == null)
            {
                return null;
            }
            if (root.SubNodes != null && root.SubNodes.Count > 0)
            {
                return GetLastNode(root.SubNodes.Last());
            }
            return root;
        }

        /// <summary>
        /// Searches the displayed tree by Id. A top-level node or an unknown Id yields null, which
        /// ends the ancestor climbs.
        /// </summary>
        private DifferentNodeEntity FindParentNodeBy(string nodeId)
        {
            Func<DifferentNodeEntity, DifferentNodeEntity> action = null;
            action = (parent) =>
            {
                foreach (var node in parent.SubNodes)
                {
                    if (node.Id == nodeId)
                    {
                        return parent;
                    }
                    var findNode = action(node);
                    if (findNode != null)
                    {
                        return findNode;
                    }
                }
                return null;
            };

            foreach (var node in TreeDataSource)
            {
                if (node.Id == nodeId)
                {
                    // A top-level node has no parent.
                    return null;
                }
                var findNode = action(node);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }
#endregion
    }
}
