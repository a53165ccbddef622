/*
 * Backs a single-item picker that lists candidate model elements as a paged flat list and as a
 * tree, filtered by schema kinds, rules and exclusions. LoadData drives the pipeline. It collects
 * project and auxiliary-resource entries from the tree cache, then shows a quick one-level tree,
 * then the first list page, and finally full trees built on worker threads. IsMatching is the
 * shared filter, and its verdicts are cached per DataId until the next LoadData, so filter inputs
 * belong before that call. Search text, the apply-filter toggle and the load-more command re-run
 * parts of this pipeline against currentAllEntities. Focus and double-click raise events carrying
 * the chosen node.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// Public collections and the properties set through RaiseAndSetIfChanged are the observable
    /// surface. The private lists hold the working data that every load, page and search reads
    /// from.
    /// </summary>
    public class SingleSelectionViewModelOld : ViewModelBase
    {
        /// <summary>
        /// Upper bound used in three places. A full project tree is built only below it. A full
        /// resource tree is built only below it, and larger resource sets get only their top level.
        /// A search examines at most this many name hits that are not already listed.
        /// </summary>
        private readonly int maxNum = 20000;
        private string focusedData = string.Empty;

        /// <summary>
        /// 当前筛选下的其他数据元素
        /// </summary>
        private List<MTreeNodeEntity> currentAllEntities = new List<MTreeNodeEntity>();
        /// <summary>
        /// 当前项目下所有已筛选数据
        /// </summary>
        private List<MTreeNodeEntity> projectAllEntites = new List<MTreeNodeEntity>();
        /// <summary>
        /// 全部辅助数据
        /// </summary>
        private List<MTreeNodeEntity> resourceAllEntites = new List<MTreeNodeEntity>();
        /// <summary>
        /// 忽略筛选的数据
        /// </summary>
        private List<MTreeNodeEntity> nonFilterEntites = new List<MTreeNodeEntity>();
        /// <summary>
        /// 用来响应数据列表显示
        /// </summary>
        private List<MTreeNodeEntity> lstDataSource = new List<MTreeNodeEntity>();

        /// <summary>
        /// Per-DataId cache of IsMatching verdicts. The bags are concurrent because IsMatching runs
        /// from Parallel.ForEach and Task.Run workers. Contains on a bag scans its contents, and a
        /// bag keeps duplicates, so one id can be stored twice when two threads judge it at once;
        /// lookups still answer correctly. LoadData replaces both bags, and that is the only point
        /// where cached verdicts are dropped.
        /// </summary>
        private ConcurrentBag<string> matchingData = new ConcurrentBag<string>();
        private ConcurrentBag<string> nomatchingData = new ConcurrentBag<string>();
        /// <summary>
        /// 是否加载更多数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadMoreCommand { get; set; }
        /// <summary>
        /// 树形数据
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeDataSource { get; set; }
        /// <summary>
        /// 列表数据
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> ListDataSource { get; set; }
        /// <summary>
        /// 设置选中项
        /// </summary>
        public MTreeNodeEntity SelectedEntity
        {
            get
            {
                return this.selectedEntity;
            }
            // Storing null only clears the backing field. SelectedData, SelectedDataId and
            // VerifiedSelectionChanged are left untouched, because OnFocusedNodeChanged runs only
            // for non-null values. No property-change notification is raised here.
            set
            {
                this.selectedEntity = value;
                if (value != null)
                {
                    this.OnFocusedNodeChanged(value);
                }
            }
        }
        /// <summary>
        /// 是否需要过滤
        /// </summary>
        public List<string> FilterSchemaIds { get; set; } = new();
        /// <summary>
        /// 输入内容发生变化时，应用搜索
        /// </summary>
        public string SearchText
        {
            get
            {
                return this.searchText;
            }
            // Each new value cancels the token that any running search checks, then installs a
            // fresh source before the next search starts, so only the latest text can reach the
            // list. LoadData creates the token source, so it has to run before the text is first
            // set. ApplySearchFilter is started without being awaited.
            set
            {
                this.searchText = value;
                this.searchCancelTokenSource.Cancel();
                this.searchCancelTokenSource = new CancellationTokenSource();
                ApplySearchFilter();
            }
        }

        /// <summary>
        /// Starts on, so resource entries stay out of currentAllEntities until the user turns the
        /// filter off.
        /// </summary>
        private bool isApplyFilter = true;
        /// <summary>
        /// 是否启用筛选数据
        /// </summary>
        public bool IsApplyFilter
        {
            get
            {
                return this.isApplyFilter;
            }
            // OnCheckedStateChanged runs on every assignment, including one that repeats the
            // current value. RaiseAndSetIfChanged only decides whether a notification goes out.
            set
            {
                this.RaiseAndSetIfChanged(ref this.isApplyFilter, value);
                OnCheckedStateChanged();
            }
        }

        private bool applyFilterVisible = true;

        /// <summary>
        /// 应用筛选可见性
        /// </summary>
        public bool ApplyFilterVisible
        {
            get
            {
                return this.applyFilterVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.applyFilterVisible, value);
            }
        }

        /// <summary>
        /// 是否需要包含未指明
        /// </summary>
        public bool IncludeUnspecified { get; set; } = true;

        /// <summary>
        /// 是否包含SysML规范
        /// </summary>
        public bool IncludeSysMLProfile { get; set; } = true;

        private string currentToolTip = "xx";
        /// <summary>
        /// 标题
        /// </summary>

        public string CurrentToolTip
        {
            get
            {
                return this.currentToolTip;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.currentToolTip, value);
            }
        }

        private string result = "匹配到数据0条";
        /// <summary>
        /// 匹配结果
        /// </summary>
        public string MatchResult
        {
            get
            {
                return this.result;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.result, value);
            }
        }

        private bool moreVisible;
        /// <summary>
        /// 加载更多按钮可见性
        /// </summary>
        public bool BtnMoreVisible
        {
            get
            {
                return this.moreVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.moreVisible, value);
            }
        }
        /// <summary>
        /// 过滤规格
        /// </summary>
        public List<FilterRuleEntity> FilterRules { get; set; }

        /// <summary>
        /// 过滤数据
        /// </summary>
        public List<string> ExceptDatas { get; set; }
        /// <summary>
        /// 简查数据
        /// </summary>
        public List<string> ClipDatas { get; set; }
        /// <summary>
        /// 选中数据
        /// </summary>
        public MTreeNodeEntity SelectedData { get; private set; }

        /// <summary>
        /// 选中数据Id，用于通知外界选中编辑的值
        /// </summary>
        public string SelectedDataId { get; set; }

        /// <summary>
        /// 属性键
        /// </summary>
        public string PropertyKey { get; set; }

        /// <summary>
        /// Element being edited. IsIncludeUnspecified reads its schema to decide whether the
        /// "unspecified" entry is offered; null means the entry is offered.
        /// </summary>
        public DataItem MainData { get; set; }

        /// <summary>
        /// Full trees built by LoadProjectTree and LoadResourceTree. They are null until built.
        /// While projectTree is null, RefreshCurrentTree and FilterTreeDataSourceByText leave the
        /// displayed tree alone.
        /// </summary>
        List<MTreeNodeEntity> projectTree;

        List<MTreeNodeEntity> resourceTree;

        /// <summary>
        /// Set by LoadData when FilterSchemaIds includes the ValueType stereotype id. IsMatching
        /// then rejects value packages and data type or enumeration libraries outright and accepts
        /// updateable containers. DepthSearch also drops value packages from currentAllEntities in
        /// this mode.
        /// </summary>
        bool isFilterValueType;

        /// <summary>
        /// Cancelled by Interrupt. Only LoadFullTreeData receives its token, so only tree building
        /// reacts to it.
        /// </summary>
        CancellationTokenSource loadCancelTokenSource;

        /// <summary>
        /// Replaced on every SearchText change, so a search started for older text sees
        /// cancellation and gives up.
        /// </summary>
        CancellationTokenSource searchCancelTokenSource;
        private MTreeNodeEntity selectedEntity;
        private string searchText;

        bool flag = false;

        /// <summary>
        /// Paging cursor into currentAllEntities for GetMoreListData. Only LoadData resets it, so
        /// toggling IsApplyFilter keeps it, and entries appended after it are what the next page
        /// reaches.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// 验证的数据选中项改变事件
        /// </summary>
        public event Action<MTreeNodeEntity> VerifiedSelectionChanged;

        /// <summary>
        /// 节点被双击通知事件
        /// </summary>
        public event Action<MTreeNodeEntity> OnItemDoubleClicked;
        /// <summary>
        /// 列表双击回调
        /// </summary>
        public Action<string> DoubleClickedTreeNode;
        /// <summary>
        /// The load-more command wraps btnLoadMore, an async void method, so the command finishes
        /// before the page load does.
        /// </summary>
        public SingleSelectionViewModelOld()
        {
            this.LoadMoreCommand = ReactiveCommand.Create(this.btnLoadMore);
            this.TreeDataSource = new ObservableCollection<MTreeNodeEntity>();
            this.ListDataSource = new ObservableCollection<MTreeNodeEntity>();
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        public async void LoadData()
        {
            // Paging, the verdict caches and both token sources are reset first, because every
            // later step reads them.
            index = 0;
            matchingData = new ConcurrentBag<string>();
            nomatchingData = new ConcurrentBag<string>();
            loadCancelTokenSource = new CancellationTokenSource();
            searchCancelTokenSource = new CancellationTokenSource();
            this.BtnMoreVisible = true;
            this.lstDataSource.Clear();
            this.MatchResult = "匹配到数据0条";
            // A ValueType schema filter switches IsMatching into its value-type mode.
            if (this.FilterSchemaIds != null && this.FilterSchemaIds.Contains(CustomizationExtend.ToStereotypeId("ValueType")))
            {
                this.isFilterValueType = true;
            }
            else
            {
                this.isFilterValueType = false;
            }

            this.ExtractDatas(this.ExceptDatas, this.ClipDatas);
            // currentAllEntities is rebuilt here, not appended to.
            this.currentAllEntities.Clear();
            this.currentAllEntities.AddRange(this.projectAllEntites);
            // With the filter off, resource entries are appended after project entries, so list
            // paging reaches them last.
            if (!this.IsApplyFilter)
            {
                this.currentAllEntities.AddRange(this.resourceAllEntites);
            }

            // The quick base tree is built before the first list page, so the panel shows
            // content early. The full tree built afterwards replaces the base tree.
            await this.LoadBaseTreeData();
            await this.LoadListData();
            // The list page is awaited before the full trees start, so a long tree build never
            // delays the first page. Only this step gets the load token, so Interrupt stops tree
            // building but not list loading.
            await this.LoadFullTreeData(loadCancelTokenSource.Token);
        }
        /// <summary>
        /// 中断加载数据
        /// </summary>
        public void Interrupt()
        {
            // Does nothing before the first LoadData. Cancellation reaches LoadTreeStructureBy and
            // OrganizeTree, which then return a partial or empty tree instead of throwing.
            if (this.loadCancelTokenSource != null)
            {
                this.loadCancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// 设置选中项
        /// </summary>
        /// <param name="dataId"></param>
        public void SetFocusedNode(string dataId)
        {
        }

        /// <summary>
        /// 查找所有过滤后的子节点
        /// </summary>
        /// <returns></returns>
        public List<MTreeNodeEntity> GetAllMatchingSubElements()
        {
            // Walks the displayed tree, not the full data, starting at the node whose DataId
            // equals the selection. The start node is included when it matches, and then its
            // SubNodes are visited depth-first in order. Nodes not yet expanded contribute only
            // what their SubNodes currently hold. Returns an empty list when nothing is selected
            // or the selection is not in the tree.
            List<MTreeNodeEntity> lst = new List<MTreeNodeEntity>();
            Action<MTreeNodeEntity> action = null;

            // The lambda is declared before it is assigned so that it can call itself recursively.
            action = (parent) =>
            {
                if (this.IsMatching(parent))
                {
                    lst.Add(parent);
                }
                foreach (var item in parent.SubNodes)
                {
                    action(item);
                }

            };
            if (this.SelectedEntity != null)
            {
                var temp = TreeDataSource.FindNodeBy(this.SelectedEntity.DataId);
                if (temp != null)
                {
                    action(temp);
                }
            }
            return lst;
        }

        #region private

        /// <summary>
        /// 加载列表数据
        /// </summary>
        private async Task LoadListData()
        {
            // The "unspecified" row is added first so it stays at the top of the list. Its KindID
            // makes IsMatching accept it without caching. IsIncludeUnspecified may also clear
            // IncludeUnspecified, which changes the count arithmetic in AutoLoadMoreListData and
            // decides whether LoadProjectTree adds its own "unspecified" node.
            if (this.IncludeUnspecified && IsIncludeUnspecified())
            {
                this.lstDataSource.Add(new MTreeNodeEntity()
                {
                    Name = "未指明",
                    DataId = "",
                    KindID = "unspecified",
                    State = 0
                });
            }
            await AutoLoadMoreListData();
        }
        /// <summary>
        /// 自动化加载更多数据
        /// </summary>
        private async Task AutoLoadMoreListData()
        {
            // The next page is computed on a worker thread; the append and the full rebuild of
            // ListDataSource happen after the await. Example: with the placeholder and 1000
            // matches, lstDataSource holds 1001 entries and the text reports 1000, because one is
            // subtracted for the placeholder while IncludeUnspecified is set.
            List<MTreeNodeEntity> temp = await Task.Run(() => GetMoreListData());
            this.lstDataSource.AddRange(temp);
            this.ListDataSource.Clear();
            this.ListDataSource.AddRange(this.lstDataSource);
            if (this.IncludeUnspecified)
            {
                this.MatchResult = $"匹配到数据{this.lstDataSource.Count - 1}条   ";
            }
            else
            {
                this.MatchResult = $"匹配到数据{this.lstDataSource.Count}条   ";
            }
        }
        /// <summary>
        /// 获取更多数据
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetMoreListData()
        {
            // Resumes at index and collects new matches. Entries already listed, for example ones
            // added by a search, are skipped rather than repeated. The Exists check scans
            // lstDataSource once for each entry read.
            List<MTreeNodeEntity> lst = new List<MTreeNodeEntity>();
            var num = 0;
            for (; index < this.currentAllEntities.Count; index++)
            {
                if (this.lstDataSource.Exists(o => o.DataId == this.currentAllEntities[index].DataId))
                {
                    continue;
                }
                else
                {
                    if (this.IsMatching(this.currentAllEntities[index]))
                    {
                        lst.Add(this.currentAllEntities[index]);
                        num++;
                    }

                    // On the break, index is not advanced, so the next call re-reads this entry
                    // and skips it through the Exists check. Example: 2500 matching entries give
                    // pages of 1000, 1000 and 500.
                    if (num == 1000)
                    {
                        break;
                    }
                }
            }
            // The button hides only when a page brings fewer than 100 items. In the 2500 example,
            // the 500-item page keeps it visible, and a fourth click that returns 0 hides it.
            if (num < 100)
            {
                this.BtnMoreVisible = false;
            }
            return lst;
        }
        /// <summary>
        /// Runs on a worker thread. Name hits from currentAllEntities that pass IsMatching are
        /// added to lstDataSource for good, so they stay in the list after the text changes. The
        /// budget num drops for every hit not already listed, whether it matches or not, so at most
        /// maxNum such hits are examined. Returns false when cancelled part way; entries added so
        /// far are kept, and the caller stops without touching ListDataSource.
        /// </summary>
        private bool LoadListDataForSearch(string txt, CancellationToken cancelToken)
        {
            lock (this.lstDataSource)
            try
            {
                // 设置最大允许的数量
                int num = maxNum;
                // 首次从目前集合中搜索到符合条件的值
                var result = this.currentAllEntities.FindAll(o => o.Name.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0);
                // 检查匹配到的值是否符合过滤条件，并添加到列表中
                for (var i = 0; i < result.Count; i++)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    if (this.lstDataSource.Exists(o => o.DataId == result[i].DataId))
                    {
                        continue;
                    }
                    else
                    {
                        if (this.IsMatching(result[i]))
                        {
                            this.lstDataSource.Add(result[i]);
                        }

                        num--;
                        if (num == 0)
                        {
                            break;
                        }
                    }
                }
                // A snapshot is handed to the UI thread, so the posted update does not read
                // lstDataSource while another search changes it.
                var items = this.lstDataSource.ToList();
                Dispatcher.UIThread.Post(() =>
                {
                    this.ListDataSource.Clear();
                    this.ListDataSource.AddRange(items);
                });
            }
            catch (OperationCanceledException)
            {

            }

            return true;
        }
        /// <summary>
        /// 加载基础树数据
        /// </summary>
        private async Task LoadBaseTreeData()
        {
            // GetBasicDataSource gives the root with one level of children and lazy placeholders,
            // which is quick even on large models. The "unspecified" node, with a fresh Guid as
            // Id, is put before the root.
            List<MTreeNodeEntity> lst = await Task.Run(() =>
            {
                return GetBasicDataSource();
            });
            if (this.IncludeUnspecified)
            {
                lst.Insert(0, new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "未指明",
                    KindID = "unspecified",
                    DataId = ""
                });
            }

            TreeDataSource.Clear();
            TreeDataSource.AddRange(lst);
        }
        /// <summary>
        /// 加载全部树数据
        /// </summary>
        /// <returns></returns>
        private async Task LoadFullTreeData(CancellationToken cancellationToken)
        {
            // The project and resource trees are built concurrently. RefreshCurrentTree runs only
            // after both finish, because it merges resource nodes into the project root.
            await Task.WhenAll(new Task[] { LoadProjectTree(cancellationToken), LoadResourceTree(cancellationToken) });
            RefreshCurrentTree();
        }

        /// <summary>
        /// 加载当前项目的树数据
        /// </summary>
        /// <returns></returns>
        private async Task LoadProjectTree(CancellationToken cancellationToken)
        {
            // At maxNum or more entries no full tree is built and projectTree keeps its earlier
            // value. On a first load that value is null, so the quick base tree stays on screen.
            if (this.projectAllEntites.Count < maxNum)
            {
                this.projectTree = await Task.Run(() =>
                {
                    return this.LoadTreeStructureBy(this.projectAllEntites, cancellationToken);
                });
                if (this.IncludeUnspecified)
                {
                    this.projectTree.Insert(0, new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = "未指明",
                        KindID = "unspecified",
                        DataId = ""
                    });
                }
            }

        }

        /// <summary>
        /// 加载辅助数据
        /// </summary>
        /// <returns></returns>
        private async Task LoadResourceTree(CancellationToken cancellationToken)
        {
            // Large auxiliary sets get only a flat list of top-level nodes, each followed by an
            // empty placeholder for lazy expansion through AutoAddChildNodes. Smaller sets get a
            // full nested tree. RefreshCurrentTree handles both shapes.
            if (this.resourceAllEntites.Count < maxNum)
            {
                this.resourceTree = await Task.Run(() =>
                {
                    return this.LoadTreeStructureBy(this.resourceAllEntites, cancellationToken);
                });
            }
            else
            {
                this.resourceTree = await Task.Run(() =>
                {
                    return this.GetTopLevelTreeNodes(this.resourceAllEntites);
                });
            }

        }

        /// <summary>
        /// 刷新当前树节点
        /// </summary>
        private void RefreshCurrentTree()
        {
            // Needs a built projectTree; otherwise the displayed tree stays as it is. The project
            // root is the first node owned by the project level, which skips the "unspecified"
            // node at index 0. Index 0 is used only when no such node exists.
            if (this.projectTree?.Count > 0)
            {
                TreeDataSource.Clear();
                TreeDataSource.AddRange(this.projectTree);
                var rootNode = TreeDataSource[0];
                var temp = TreeDataSource.Where(o => o.OwnerId == CustomizationExtend.ProjectLevelId)?.ToList();
                if (temp?.Count > 0)
                {
                    rootNode = temp[0];
                }
                // The project tree nodes are the same objects on every refresh, so children
                // inserted into rootNode while the filter is off stay there. The filter-on branch
                // below removes them again, choosing the same resource nodes in the same way.
                if (!this.IsApplyFilter)
                {
                    if (this.resourceTree?.Count > 0)
                    {
                        var lstTemp = this.resourceTree.FindAll(o => o.OwnerId != CustomizationExtend.ProjectLevelId);
                        // Nested shape: the resource tree is a single node owned by the project
                        // level, so its children are moved under the project root. Inserting each
                        // at index 0 reverses their order; for example R1, R2 end up as R2, R1,
                        // ahead of the project's own children.
                        if (lstTemp.Count == 0 && this.resourceTree[0].OwnerId == CustomizationExtend.ProjectLevelId)
                        {
                            foreach (var item in this.resourceTree[0].SubNodes)
                            {
                                rootNode.SubNodes.Insert(0, item);
                            }
                        }
                        else
                        {
                            // Flat shape: only nodes whose Pid points at no other node in the list
                            // are top level. Each is inserted at the front and given the
                            // placeholder whose Pid is its Id and whose KindID is
                            // AppConsts.EmptyKind, so it can still be expanded.
                            foreach (var item in lstTemp)
                            {
                                if (lstTemp.Exists(o => o.Id == item.Pid))
                                {
                                    continue;
                                }
                                else
                                {
                                    rootNode.SubNodes.Insert(0, item);
                                    var emptyItem = lstTemp.Find(o => o.Pid == item.Id && o.KindID == AppConsts.EmptyKind);
                                    if (emptyItem != null)
                                    {
                                        item.SubNodes.Add(emptyItem);
                                    }
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Removal works because resourceTree keeps the very node objects that were
                    // inserted while the filter was off.
                    if (this.resourceTree?.Count > 0)
                    {
                        var lstTemp = this.resourceTree.FindAll(o => o.OwnerId != CustomizationExtend.ProjectLevelId);

                        if (lstTemp.Count == 0 && this.resourceTree[0].OwnerId == CustomizationExtend.ProjectLevelId)
                        {
                            foreach (var item in this.resourceTree[0].SubNodes)
                            {
                                rootNode.SubNodes.Remove(item);
                            }
                        }
                        else
                        {
                            foreach (var item in lstTemp)
                            {
                                if (lstTemp.Exists(o => o.Id == item.Pid))
                                {
                                    continue;
                                }
                                else
                                {
                                    rootNode.SubNodes.Remove(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 当前选中项改变时
        /// </summary>
        /// <param name="entity"></param>
        private void OnFocusedNodeChanged(MTreeNodeEntity entity)
        {
            // SelectedData and SelectedDataId always follow the focus. Listeners of
            // VerifiedSelectionChanged get null when the node fails IsMatching, so they only ever
            // receive nodes that pass the filter.
            this.SelectedData = entity;
            this.SelectedDataId = entity?.DataId;
            if (this.IsMatching(entity))
            {
                this.VerifiedSelectionChanged?.Invoke(this.SelectedData);
            }
            else
            {
                this.VerifiedSelectionChanged?.Invoke(null);
            }

        }
        /// <summary>
        /// 双击当前项
        /// </summary>
        /// <param name="entity"></param>
        public void OnDoubleClickFocusedNode(MTreeNodeEntity entity)
        {
            // Unlike a focus change, a double click reports the node without the IsMatching check.
            this.SelectedData = entity;
            this.SelectedDataId = entity?.DataId;
            this.OnItemDoubleClicked?.Invoke(this.SelectedData);
        }

        /// <summary>
        /// 是否符合
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool IsMatching(MTreeNodeEntity data)
        {
            // The order of checks matters. The "unspecified" row passes without caching, and data
            // libraries always fail. The value-type rules come before the cache lookup, so a
            // cached verdict cannot override them. Only after that are cached verdicts used. New
            // verdicts are computed from FilterRules, then ExceptDatas, then FilterSchemaIds, and
            // stored. An entity passes when none of these is set.
            if (data.KindID == "unspecified")
            {
                return true;
            }

            if (data.KindID == CustomizationExtend.DataLibraryId)
            {
                this.nomatchingData.Add(data.DataId);
                return false;
            }

            if (this.isFilterValueType)
            {
                if (data.KindID == CustomizationExtend.ValuePackageId || data.KindID == CustomizationExtend.DataTypeLibraryId || data.KindID == CustomizationExtend.EnumerationLibraryId)
                {
                    this.nomatchingData.Add(data.DataId);
                    return false;
                }
                else if (data.KindID == CustomizationExtend.UpdateableContainerId)
                {
                    this.matchingData.Add(data.DataId);
                    return true;
                }
            }
            // Cached verdicts last until LoadData, so changing FilterRules, ExceptDatas or
            // FilterSchemaIds afterwards only affects DataIds not yet judged.
            if (this.matchingData.Contains(data.DataId))
            {
                return true;
            }
            if (this.nomatchingData.Contains(data.DataId))
            {
                return false;
            }
            // A failed rule check is cached as a no-match. A passed one falls through, so
            // ExceptDatas and FilterSchemaIds still apply.
            if (this.FilterRules?.Count > 0)
            {
                if (!IsComplianceWithFilterRules(data.DataId))
                {
                    this.nomatchingData.Add(data.DataId);
                    return false;
                }
            }
            if (this.ExceptDatas?.Count > 0)
            {
                if (this.ExceptDatas.Contains(data.DataId))
                {
                    this.nomatchingData.Add(data.DataId);
                    return false;
                }
            }
            // When schema ids are given, the verdict is decided here: the kind must pass
            // IsGeneralizationFroms against them.
            if (this.FilterSchemaIds?.Count > 0)
            {
                if (CustomizationExtend.IsGeneralizationFroms(data.KindID, this.FilterSchemaIds))
                {
                    this.matchingData.Add(data.DataId);
                    return true;
                }
                else
                {
                    this.nomatchingData.Add(data.DataId);
                    return false;
                }
            }
            this.matchingData.Add(data.DataId);
            return true;
        }
        /// <summary>
        /// 是否符合过滤规则
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        private bool IsComplianceWithFilterRules(string dataId)
        {
            // Rules combine as OR: the first rule that matches returns true. False comes back when
            // the data item is not found or no rule matches. An "Owner" rule that sees a node
            // state other than DataState_Normal returns false at once, skipping all remaining
            // rules.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var item))
            {
                foreach (var rule in this.FilterRules)
                {
                    if (rule.Property == "Owner")
                    {
                        if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(item.Id) != DataItemState.DataState_Normal)
                        {
                            return false;
                        }
                        if (DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess))
                        {
                            // An Owner rule matches when any collection returned by
                            // GetAllCreateDiagramings for the item's schema contains an id listed
                            // in SpecifyDatas.
                            foreach (var item1 in customizationAccess.GetAllCreateDiagramings(item.SchemaId).Values)
                            {
                                if (item1.Exists(o => rule.SpecifyDatas.Contains(o.Id)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (item.TryGetDataProperty(rule.Property, out var property))
                        {
                            // Property values that IsGuids accepts are compared id by id, and a
                            // "classifier" property also matches ids that pass IsInheritedFrom for
                            // a specified id. Other values match by plain substring; for example,
                            // the value "abcd" matches a specified "bc".
                            if (GeneralExtensionClass.IsGuids(property.Value, out var ids))
                            {
                                foreach (var specify in rule.SpecifyDatas)
                                {
                                    if (ids.Contains(specify))
                                    {
                                        return true;
                                    }
                                    else if (rule.Property == "classifier" && ids.Exists(o => o.IsInheritedFrom(specify)))
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var specify in rule.SpecifyDatas)
                                {
                                    if (property.Value.Contains(specify))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 获取过滤后的全部子节点
        /// </summary>
        public List<MTreeNodeEntity> GetChildNodesAccordWithFilters(string dataId)
        {
            // Considers the entries of currentAllEntities whose DataId is the given id or one of
            // the items TryGetAllDataItemsByOwner returns for it. Those passing IsMatching are
            // kept, in currentAllEntities order. When that lookup fails, only the entry for the id
            // itself is considered. The ids list is scanned once for every entry.
            List<MTreeNodeEntity> lst = new List<MTreeNodeEntity>();
            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataId, out var items))
            {
                var ids = items.Select(p => p.Id).ToList();
                ids.Add(dataId);
                foreach (var item in this.currentAllEntities.FindAll(o => ids.Contains(o.DataId)))
                {
                    if (IsMatching(item))
                    {
                        lst.Add(item);
                    }
                }
            }
            else
            {
                var temp = this.currentAllEntities.Find(o => o.DataId == dataId);
                if (temp != null && this.IsMatching(temp))
                {
                    lst.Add(temp);
                }
            }


            return lst;
        }

        /// <summary>
        /// 是否需要包含未指明
        /// </summary>
        /// <returns></returns>
        private bool IsIncludeUnspecified()
        {
            // A Property or Port edited under the "type" key gets no "unspecified" entry. As a
            // side effect IncludeUnspecified is cleared, so the later steps of the same load see
            // it as false.
            if (this.MainData == null)
            {
                return true;
            }
            if (this.MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, true))
            {
                if (this.PropertyKey == "type")
                {
                    this.IncludeUnspecified = false;
                    return false;
                }   
            }
            else if (this.MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port"), false, true))
            {
                if (this.PropertyKey == "type")
                {
                    this.IncludeUnspecified = false;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 当前复选按钮状态发生改变
        /// </summary>
        private async void OnCheckedStateChanged()
        {
            if (flag)
            {
                return;
            }
            // Rebuilds currentAllEntities the way LoadData does, then refreshes the tree and
            // re-runs the search. index is not reset. Example: 800 project entries are all paged
            // (index 800), and turning the filter off appends 300 resource entries. With empty
            // search text, 800 < 1100 makes ApplySearchFilter show the load-more button, and the
            // next page starts in the resource entries.
            this.currentAllEntities.Clear();
            this.currentAllEntities.AddRange(this.projectAllEntites);
            if (!this.IsApplyFilter)
            {
                this.currentAllEntities.AddRange(this.resourceAllEntites);
            }
            RefreshCurrentTree();
            ApplySearchFilter();
        }

        /// <summary>
        /// 加载更多数据按钮被点击
        /// </summary>
        private async void btnLoadMore()
        {
            // A new page is appended without regard to the search text, so when text is present
            // the search runs again to narrow the list.
            await AutoLoadMoreListData();
            if (!string.IsNullOrEmpty(this.SearchText))
            {
                ApplySearchFilter();
            }
        }
        /// <summary>
        /// 提取过滤的数据
        /// </summary>
        /// <param name="exceptDatas">需要忽略的数据</param>
        /// <param name="clipDatas">需要裁剪的数据</param>
        private void ExtractDatas(List<string> exceptDatas = null, List<string> clipDatas = null)
        {
            // projectAllEntites starts with the SysML library tree unless the key is "owner" or
            // IncludeSysMLProfile is off; in that case nonFilterEntites keeps whatever it held
            // before. Cached entries with State 1 are left out, and the rest are added through
            // Clone.
            this.projectAllEntites = new List<MTreeNodeEntity>();
            this.resourceAllEntites = new List<MTreeNodeEntity>();
            if (this.PropertyKey != "owner" && this.IncludeSysMLProfile)
            {
                this.nonFilterEntites = TreeListDataCacheService.Instance().GetResourceTreeBy(CustomizationExtend.SysMLLibraryId);
            }
            var allTreeEntities = TreeListDataCacheService.Instance().TreeListAllDataSource;
            // Removes an entry and, recursively, every entry owned by it. Example: clipping A,
            // where B is owned by A and C by B, removes A, B and C. Resource entries are not
            // clipped, because they are added afterwards.
            void InternalClip(string id)
            {
                this.projectAllEntites.RemoveAll(o => o.DataId == id);
                foreach (var item in this.projectAllEntites.FindAll(o => o.OwnerId == id))
                {
                    InternalClip(item.DataId);
                }
            }
            if (allTreeEntities != null)
            {
                this.projectAllEntites.AddRange(this.nonFilterEntites);
                this.projectAllEntites.AddRange(allTreeEntities.FindAll(o => o.State != 1).Clone());
                if (clipDatas?.Count > 0)
                {
                    foreach (var item in clipDatas)
                    {
                        InternalClip(item);
                    }
                }
                // Every auxiliary resource except the SysML library adds its cached tree to
                // resourceAllEntites. The SysML library comes in through nonFilterEntites instead.
                foreach (var item in SingleApp.Instance().CurrentWork.ProjectMode.AuxiliaryResources)
                {
                    if (item.Key == CustomizationExtend.SysMLLibraryId)
                    {
                        continue;
                    }
                    this.resourceAllEntites.AddRange(TreeListDataCacheService.Instance().GetResourceTreeBy(item.Key));
                }
            }
        }
        /// <summary>
        /// 应用搜索筛选
        /// </summary>
        private async Task ApplySearchFilter()
        {
            // The token is read before the first await, which ties this run to the source current
            // at the call; a later SearchText change cancels it. A cancelled search returns before
            // touching the list or MatchResult.
            var cancelToken = this.searchCancelTokenSource.Token;
            if (!string.IsNullOrEmpty(SearchText))
            {
                MatchResult = "匹配中......";
                BtnMoreVisible = false;
                var result = await Task.Run(() => LoadListDataForSearch(SearchText, cancelToken));
                if (!result)
                {
                    return;
                }
            }

            List<MTreeNodeEntity> temp;
            if (this.IsApplyFilter)
            {
                // An empty search uses an empty needle, which IndexOf finds at 0, so every entry
                // passes the name test. With the filter on, State 1 entries are hidden unless
                // nonFilterEntites holds their DataId.
                temp = this.lstDataSource.FindAll(item => item.Name.IndexOf(SearchText ?? "", StringComparison.OrdinalIgnoreCase) >= 0
                                 && (item.State != 1 || this.nonFilterEntites.Exists(o => o.DataId == item.DataId)));
            }
            else
            {
                temp = this.lstDataSource.FindAll(item => item.Name.IndexOf(SearchText ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
            }
            ListDataSource.Clear();
            ListDataSource.AddRange(temp);
            // With no search text the "unspecified" row is among the results and is subtracted
            // from the count. With text it counts like any other row that matches by name.
            if (this.IncludeUnspecified)
            {

                if (string.IsNullOrEmpty(this.SearchText))
                {
                    MatchResult = $"匹配到数据{temp.Count - 1}条   ";
                }
                else
                {
                    MatchResult = $"匹配到数据{temp.Count}条   ";
                }
            }
            else
            {
                MatchResult = $"匹配到数据{temp.Count}条   ";
            }
            // The load-more button comes back only for an empty search while unread entries remain
            // after index.
            if (this.index < this.currentAllEntities.Count && string.IsNullOrEmpty(this.SearchText))
            {
                this.BtnMoreVisible = true;
            }
            this.FilterTreeDataSourceByText();
        }
        /// <summary>
        /// 筛选树形数据（辅助筛选）
        /// </summary>
        private void FilterTreeDataSourceByText()
        {
            // Only a non-empty search against a built project tree changes the tree; an empty
            // search leaves the displayed tree as it is. Matching copies of both trees are built
            // and the project copy is shown. The resource matches are then taken out of the first
            // displayed node's children, choosing them the same two ways as RefreshCurrentTree.
            if (string.IsNullOrEmpty(this.SearchText) || this.projectTree == null)
            {
                return;
            }
            List<MTreeNodeEntity> tempProject = FilterTreeWithoutCloning(this.projectTree, this.SearchText);
            List<MTreeNodeEntity> tempResource = this.resourceTree == null ? null : this.FilterTreeWithoutCloning(this.resourceTree, this.SearchText);
            TreeDataSource.Clear();
            TreeDataSource.AddRange(tempProject);
            if (tempResource?.Count > 0)
            {
                var lstTemp = tempResource.FindAll(o => o.OwnerId != CustomizationExtend.ProjectLevelId);
               
                if (lstTemp.Count == 0 && tempResource[0].OwnerId == CustomizationExtend.ProjectLevelId)
                {
                    foreach (var item in tempResource[0].SubNodes)
                    {
                        TreeDataSource[0].SubNodes.Remove(item);
                    }
                }
                else
                {
                    foreach (var item in lstTemp)
                    {
                        if (lstTemp.Exists(o => o.Id == item.Pid))
                        {
                            continue;
                        }
                        else
                        {
                            TreeDataSource[0].SubNodes.Remove(item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 筛选树而不改变原始数据
        /// </summary>
        /// <param name="sourceNodes"></param>
        /// <param name="searchText"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        private List<MTreeNodeEntity> FilterTreeWithoutCloning(IEnumerable<MTreeNodeEntity> sourceNodes, string searchText, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // Keeps a node when its name contains the text or any descendant's name does, and
            // builds new nodes so the source tree is left unchanged. Example: for A > B > C and
            // the text "c", only C matches, and the result is copies A' > B' > C'. A copy carries
            // only the properties set below; others, such as TempStyle, Style and Tag, are not
            // copied.
            var filteredNodes = new List<MTreeNodeEntity>();

            // 如果为空，直接返回完整数据
            if (string.IsNullOrWhiteSpace(searchText))
                return sourceNodes.ToList();

            foreach (var node in sourceNodes)
            {
                // 先判断当前节点是否匹配
                bool isMatch = node.Name.Contains(searchText, comparison);

                // 不论当前节点是否匹配，都先检查它的子节点
                var filteredChildren = this.FilterTreeWithoutCloning(node.SubNodes, searchText, comparison);

                // 如果当前节点匹配，或者它的子节点有匹配项
                if (isMatch || filteredChildren.Count > 0)
                {
                    // 创建当前节点的新副本（不包含子节点）
                    var nodeCopy = new MTreeNodeEntity
                    {
                        Id = node.Id,
                        Pid = node.Pid,
                        Index = node.Index,
                        Name = node.Name,
                        DataId = node.DataId,
                        OwnerId = node.OwnerId,
                        VirtualNode = node.VirtualNode,
                        KindID = node.KindID,
                        IsChecked = node.IsChecked,
                        State = node.State,
                        SubNodes = new ObservableCollection<MTreeNodeEntity>(filteredChildren)
                    };

                    filteredNodes.Add(nodeCopy);
                }
            }

            return filteredNodes;
        }
        /// <summary>
        /// 加载树形结构
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> LoadTreeStructureBy(List<MTreeNodeEntity> allEntities, CancellationToken cancellationToken)
        {
            // Builds a nested tree under a copy of the project root. Matching entries are
            // gathered, their ancestor chains are added so each match has a path, and the entries
            // are then linked under their parents. Returns a one-element list holding the root, or
            // an empty list when currentAllEntities has no project root. A cancellation caught
            // here returns rootNodes as it stands.
            List<MTreeNodeEntity> rootNodes = new List<MTreeNodeEntity>();
            try
            {
                List<MTreeNodeEntity> dataNodes = new List<MTreeNodeEntity>();
                // FilterSchemaIds starts as an empty list, so the parallel IsMatching pass runs
                // unless it was set to null. IsMatching is called from several threads at once
                // here, which is why its caches are concurrent bags.
                if (this.FilterSchemaIds == null)
                {
                    dataNodes = allEntities;
                }
                else
                {
                    var tempBag = new ConcurrentBag<MTreeNodeEntity>();
                    Parallel.ForEach(allEntities, new ParallelOptions { CancellationToken = cancellationToken }, item =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (this.IsMatching(item))
                        {
                            tempBag.Add(item);
                        }
                    });
                    dataNodes.AddRange(tempBag.ToList());
                }

                List<MTreeNodeEntity> tempNodes = new List<MTreeNodeEntity>();
                // The root comes from currentAllEntities rather than allEntities, so the resource
                // tree is rooted at the project root as well.
                MTreeNodeEntity root = currentAllEntities.Find(o => o.OwnerId == CustomizationExtend.ProjectLevelId)?.Copy();
                if (root == null)
                {
                    return new List<MTreeNodeEntity>();
                }
                tempNodes.Add(root);
                rootNodes.Add(root);
                foreach (var item in dataNodes)
                {
                    var curNode = item.Copy();
                    if ((curNode.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                    {
                        curNode.TempStyle ^= TreeNodeStyle.Filtered;
                    }

                    // Walks up the owner chain, adding copies until it reaches an entry already
                    // collected, an owner missing from allEntities, or the root. Example: match C
                    // is owned by B, B by A, and A by the root, so C, B and A are added. A later
                    // match D owned by B stops after adding D, because B is already there.
                    while (true)
                    {
                        if (tempNodes.Exists(o => o.DataId == curNode.DataId))//自身节点已存在
                        {
                            break;//加载父节点
                        }
                        tempNodes.Add(curNode);//添加节点
                        var temp = allEntities.Find(o => o.DataId == curNode.OwnerId);
                        if (temp == null || temp.Id == root.Id)
                        {
                            break;
                        }
                        curNode = temp.Copy();
                    }
                }
                if (tempNodes?.Count == 0)
                {
                    return new List<MTreeNodeEntity>();
                }
                // Top-level entries are those owned by the root or tagged "Root". They are sorted
                // with MTreeEntityCompare, and each is attached to the root at most once.
                var lstTemp = tempNodes.FindAll(o => o.OwnerId == root.DataId || o.Tag == "Root");
                if (lstTemp.Count > 0)
                {
                    lstTemp.Sort(new MTreeEntityCompare());
                    MTreeNodeEntity pNode = null;
                    foreach (var entity in lstTemp)
                    {
                        if (root.SubNodes.Where(o => o.DataId == entity.DataId).Count() <= 0
                            && SingleApp.Instance().CurrentWork.TryGetDataItem(entity.DataId, out var item))
                        {
                            if (TreeOperateService.TryGetParentNode(root, item, out pNode)
                                || entity.Tag == "Root")
                            {
                                if (pNode != null)
                                {
                                    entity.Pid = pNode.Id;
                                }
                                else
                                {
                                    entity.Pid = root.Id;
                                }
                                // Entries absent from allEntities or with a State other than 0 are
                                // marked Filtered; the others have the flag cleared, so the style
                                // reflects this build and not a previous one.
                                if (!allEntities.Exists(o => o.DataId == entity.DataId) || entity.State != 0)
                                {
                                    entity.TempStyle |= TreeNodeStyle.Filtered;
                                }
                                else
                                {
                                    if ((entity.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                                    {
                                        entity.TempStyle ^= TreeNodeStyle.Filtered;
                                    }
                                }
                                root.SubNodes.Add(entity);
                            }
                            // OrganizeTree runs for every top-level entry not yet under the root,
                            // including one whose parent could not be resolved.
                            OrganizeTree(tempNodes, entity, allEntities, cancellationToken);
                        }
                    }
                }

                return rootNodes;

            }
            catch (OperationCanceledException)
            {
                return rootNodes;
            }
        }

        /// <summary>
        /// 树形控件展开节点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TreeNodeExpandedEvent(object sender, RoutedEventArgs e)
        {
            // Routed handler for item expansion. The item's DataContext is the bound node, and
            // AutoAddChildNodes replaces that node's placeholder children.
            if (e.Source is TreeViewItem tvi)
            {
                if (tvi.DataContext is MTreeNodeEntity entity)
                {
                    this.AutoAddChildNodes(entity);
                }
            }
        }

        /// <summary>
        /// 自动添加子节点
        /// </summary>
        /// <param name="entity"></param>
        internal void AutoAddChildNodes(MTreeNodeEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            // Expansion only acts on a node that still holds a child with State Global.EmptyNode,
            // so expanding it again does nothing. The children are cleared first, so a node that
            // is not ORIGINAL ends up with no children at all.
            if (entity.SubNodes.Where(o => o.State == Global.EmptyNode).Count() > 0)
            {
                entity.SubNodes.Clear();
                //从全部设计设施中找到子节点
                List<MTreeNodeEntity> temp = new List<MTreeNodeEntity>();
                // Children are looked up among auxiliary entries only, and only for nodes whose
                // DuplicateState is ORIGINAL. Otherwise nothing is added.
                if (entity.DuplicateState == ReferenceNodeState.ORIGINAL)
                {
                    temp = resourceAllEntites.FindAll(o => o.OwnerId == entity.DataId);
                }
                // Children are sorted with MTreeEntityCompare before being attached. Each is
                // placed under the node TryGetParentNode resolves, which may differ from the
                // expanded node itself.
                temp.Sort(new MTreeEntityCompare());

                MTreeNodeEntity node = null;
                foreach (var item in temp)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.DataId, out var di)
                        && TreeOperateService.TryGetParentNode(entity, di, out node))
                    {
                        var curNode = item.Clone();
                        curNode.Pid = node.Id;
                        // A State 1 child is marked Abstract when its schema data is abstract.
                        // Otherwise, bit 64 of the expanded node's State marks the child Filtered.
                        // Lite project mode then sets State 32 and the Filtered style on every
                        // child.
                        if (curNode.State == 1)//弃用状态
                        {
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, curNode.DataId, out var sDataItem) && sDataItem is SchemaDataItem schemaData)
                            {
                                if (schemaData.IsAbstract)//如果是抽象的，说明有其他节点引用，不允许删除
                                {
                                    curNode.Style |= TreeNodeStyle.Abstract;
                                }
                            }
                        }
                        else if ((entity.State & 64) == 64)
                        {
                            curNode.Style |= TreeNodeStyle.Filtered;
                        }
                        if (DataStorageService.Instance().ProjectMode == ProjectMode.Lite)
                        {
                            curNode.State = 32;
                            curNode.Style |= TreeNodeStyle.Filtered;
                        }
                        node.SubNodes.TryAdd(curNode);
                        // A child gets its own placeholder when it has owned entries among the
                        // resources, so it can be expanded in turn. An element group without owned
                        // entries instead gets a TryAdd call for each id in its ";"-separated
                        // member list that is found in the resources.
                        if (resourceAllEntites.Exists(o => o.OwnerId == curNode.DataId))
                        {
                            curNode.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(curNode.Id));
                        }
                        else
                        {
                            //成组元素不存在父子关系
                            if (curNode.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementGroup"), false, false)
                                && SingleApp.Instance().CurrentWork.TryGetDataItem(curNode.DataId, out var item1)
                                && item1.TryGetDataProperty("member", out var property1))
                            {
                                var ids = property1.Value.ToListBySplit(";");
                                for (int i = 0; i < ids.Length; i++)
                                {
                                    string id = ids[i];
                                    if (resourceAllEntites.Exists(o => o.DataId == id))
                                    {
                                        curNode.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(curNode.Id));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 表示是否存在子节点
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        private bool IsExistChildNode(MTreeNodeEntity parent)
        {
            bool isExist = false;
            List<MTreeNodeEntity> values = new List<MTreeNodeEntity>();
            Stack<MTreeNodeEntity> entities = new Stack<MTreeNodeEntity>();
            var curNode = parent;
            entities.Push(parent);

            while (entities.Count > 0)
            {
                var result = this.currentAllEntities.FindAll(o => o.OwnerId == curNode.DataId);
                if (result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        if (this.currentAllEntities.Exists(o => o.DataId == item.DataId))
                        {
                            values.Add(item);
                            entities.Clear();
                            isExist = true;
                            break;
                        }
                        else
                        {
                            entities.Push(item);
                        }
                    }
                    if (entities.Count > 0)
                    {
                        curNode = entities.Pop();
                    }
                }
                else
                {
                    curNode = entities.Pop();
                }
            }
            return isExist;

        }
        /// <summary>
        /// 获取基础数据
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetBasicDataSource()
        {
            // Builds the quick tree: a copy of the project root, marked Filtered when it fails
            // IsMatching, with one level of children from GetChildNodes. The children come from
            // currentAllEntities, so resource entries appear here only while the filter is off.
            List<MTreeNodeEntity> lst = new List<MTreeNodeEntity>();
            var root = currentAllEntities.Find(o => o.OwnerId == CustomizationExtend.ProjectLevelId);
            if (root == null)
            {
                return lst;
            }
            var rootNode = root.Copy();//复制根节点
            if (!this.IsMatching(rootNode))
            {
                rootNode.TempStyle |= TreeNodeStyle.Filtered;
            }
            else
            {
                if ((rootNode.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                {
                    rootNode.TempStyle ^= TreeNodeStyle.Filtered;
                }
            }
            lst.Add(rootNode);

            var lstTemp = currentAllEntities.FindAll(o => o.OwnerId == rootNode.DataId || o.Tag == "Root");
            if (lstTemp.Count > 0)
            {
                this.GetChildNodes(lstTemp, rootNode);
            }
            return lst;
        }
        /// <summary>
        /// 获取顶层树节点（辅助）
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetTopLevelTreeNodes(List<MTreeNodeEntity> allEntities)
        {
            // Returns a flat list rather than a nested tree: the project root, then each top-level
            // entry of allEntities followed by an empty placeholder for that entry. Every
            // top-level entry is included; failing IsMatching only sets the Filtered style. The
            // root is the entry from currentAllEntities itself, not a copy, so its TempStyle
            // changes in place.
            List<MTreeNodeEntity> lst = new List<MTreeNodeEntity>();
            var root = currentAllEntities.Find(o => o.OwnerId == CustomizationExtend.ProjectLevelId);
            if (root == null)
            {
                return lst;
            }
            if (!this.IsMatching(root))
            {
                root.TempStyle |= TreeNodeStyle.Filtered;
            }
            else
            {
                if ((root.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                {
                    root.TempStyle ^= TreeNodeStyle.Filtered;
                }
            }
            lst.Add(root);
            var lstTemp = allEntities.FindAll(o => o.OwnerId == root.DataId || o.Tag == "Root");
            if (lstTemp.Count > 0)
            {
                foreach (var entity in lstTemp)
                {
                    var curNode = entity.Copy();
                    curNode.Pid = root.Id;

                    if (this.IsMatching(curNode))
                    {
                        if ((curNode.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                        {
                            curNode.TempStyle ^= TreeNodeStyle.Filtered;
                        }
                        lst.Add(curNode);
                        lst.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                    }
                    else
                    {
                        curNode.TempStyle |= TreeNodeStyle.Filtered;
                        lst.Add(curNode);
                        lst.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                    }
                }
            }
            return lst;
        }
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="children"></param>
        /// <param name="parentEntity"></param>
        private void GetChildNodes(List<MTreeNodeEntity> children, MTreeNodeEntity parentEntity, int depth = 1)
        {
            // For each candidate with a data item, the parent is resolved under parentEntity; a
            // "Root" tag falls back to parentEntity itself. A matching node is always added, and
            // it gets a placeholder when DepthSearch reports something below. A non-matching node
            // is marked Filtered and added only when DepthSearch finds something below it.
            // Otherwise an empty virtual node it would have gone under is removed.
            MTreeNodeEntity subEntity = null;
            foreach (var entity in children)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(entity.DataId, out var item))
                {
                    if (TreeOperateService.TryGetParentNode(parentEntity, item, out subEntity)
                        || entity.Tag == "Root")
                    {
                        var curNode = entity.Copy();
                        if (subEntity != null)
                        {
                            curNode.Pid = subEntity.Id;
                        }
                        else if (parentEntity != null)
                        {
                            curNode.Pid = parentEntity.Id;
                        }
                        if (this.IsMatching(curNode))
                        {
                            if ((curNode.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                            {
                                curNode.TempStyle ^= TreeNodeStyle.Filtered;
                            }
                            parentEntity.SubNodes.Add(curNode);
                            if (DepthSearch(curNode, depth))
                            {
                                curNode.SubNodes.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                            }
                        }
                        else
                        {
                            curNode.TempStyle |= TreeNodeStyle.Filtered;
                            //需要进行深度搜索
                            if (DepthSearch(curNode, depth))
                            {
                                parentEntity.SubNodes.Add(curNode);
                                curNode.SubNodes.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                            }
                            else
                            {
                                if (subEntity != null && subEntity.VirtualNode && subEntity.SubNodes.Count == 0)
                                {
                                    parentEntity.SubNodes.Remove(subEntity);
                                }

                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 深度检索是否存在匹配节点
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        private bool DepthSearch(MTreeNodeEntity entity, int depth)
        {
            // Looks depth-first in currentAllEntities for a descendant that passes IsMatching.
            // depth caps how many non-leaf descendants are opened; beyond that it answers true
            // without looking further. Example with depth 1: the node's children are checked, then
            // the children of up to two non-leaf descendants, and if nothing has matched by then
            // the answer is true. False comes back only after a subtree is exhausted with no
            // match. Depth 0 always yields true.
            if (depth == 0)
            {
                return true;
            }
            Stack<MTreeNodeEntity> entities = new Stack<MTreeNodeEntity>();
            MTreeNodeEntity curNode = entity;
            entities.Push(entity);
            int num = 0;

            while (entities.Count > 0)
            {
                var result = this.currentAllEntities.FindAll(o => o.OwnerId == curNode.DataId);
                if (result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        // In value-type mode, value packages are removed from currentAllEntities
                        // itself, so they also drop out of paging, search and later tree building.
                        if (this.isFilterValueType && item.KindID == CustomizationExtend.ValuePackageId)
                        {
                            this.currentAllEntities.Remove(item);
                            continue;
                        }
                        if (this.IsMatching(item))
                        {
                            return true;
                        }
                        entities.Push(item);
                    }
                    if (num > depth)
                    {
                        return true;
                    }

                    if (entities.Count > 0)
                    {
                        curNode = entities.Pop();
                        num++;
                    }
                }
                else
                {
                    curNode = entities.Pop();
                }
            }
            return false;
        }
        /// <summary>
        /// 整理树结构
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="parent"></param>
        private void OrganizeTree(List<MTreeNodeEntity> dataSource, MTreeNodeEntity parent, List<MTreeNodeEntity> allEntities, CancellationToken cancellationToken)
        {
            // Walks depth-first from parent over dataSource, the collected nodes. Each entry owned
            // by the current node is linked under the parent TryGetParentNode resolves, without
            // copying, unless a child with that DataId already sits under the current node. Linked
            // nodes are pushed and processed in turn. Entries whose parent cannot be resolved are
            // neither linked nor descended into. Cancellation ends the walk and leaves the tree
            // partial; any exception ends it the same way.
            MTreeNodeEntity subParent = null;
            try
            {
                Stack<MTreeNodeEntity> entities = new Stack<MTreeNodeEntity>();
                MTreeNodeEntity curNode = parent;
                entities.Push(parent);
                while (entities.Count > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    var result = dataSource.FindAll(o => o.OwnerId == curNode.DataId);
                    if (result.Count > 0)
                    {
                        result.Sort(new MTreeEntityCompare());
                        foreach (var item in result)
                        {
                            if (curNode.SubNodes.Where(o => o.DataId == item.DataId).Count() <= 0)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.DataId, out var item2) && TreeOperateService.TryGetParentNode(curNode, item2, out subParent))
                                {
                                    item.Pid = subParent.Id;
                                    // Same Filtered rule as for top-level entries: the entry is
                                    // absent from allEntities or its State is not 0.
                                    if (!allEntities.Exists(o => o.DataId == item.DataId) || item.State != 0)
                                    {
                                        item.TempStyle |= TreeNodeStyle.Filtered;
                                    }
                                    else
                                    {
                                        if ((item.TempStyle & TreeNodeStyle.Filtered) == TreeNodeStyle.Filtered)
                                        {
                                            item.TempStyle ^= TreeNodeStyle.Filtered;
                                        }
                                    }
                                    subParent.SubNodes.Add(item);
                                    entities.Push(item);
                                }
                                
                            }
                        }
                        curNode = entities.Pop();
                    }
                    else
                    {
                        curNode = entities.Pop();
                    }
                }

            }
            catch (Exception)
            {

            }
        }


        #endregion


    }
}
