/*
 * Backs a single-choice picker over model tree nodes, offering the same candidates as a paged flat
 * list and as a lazily expanded tree, both filtered by schema kinds, property rules and excluded
 * ids. LoadData gathers project nodes, minus clipped subtrees, into currentAllEntities, adding
 * resource-library nodes when IsApplyFilter is off. It then shows a top-level tree and the first
 * list page together, and fills deeper tree levels on worker threads. IsMatching decides each
 * candidate and caches its verdict per DataId in two bags that the list, search and tree builders
 * share until the next LoadData. Typing SearchText cancels the previous search and re-filters both
 * views, while toggling IsApplyFilter rebuilds the working set and merges or removes resource
 * nodes in the tree.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DynamicData;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class SingleSelectionViewModel : ViewModelBase
    {
        public Action<string> DoubleClickedTreeNode;
        /// <summary>
        /// When true, OnCheckedStateChanged returns at once and a filter toggle leaves both views
        /// untouched.
        /// </summary>
        private bool flag;
        /// <summary>
        /// Caps a text search at this many non-duplicate candidates; a project or resource set of
        /// this size or larger also skips its full tree build in LoadFullTreeData.
        /// </summary>
        private readonly int maxNum = 20000; // 最大加载数
        /// <summary>
        /// When non-empty, a candidate must also satisfy IsComplianceWithFilterRules, where the
        /// first rule that grants it wins.
        /// </summary>
        public List<FilterRuleEntity>? FilterRules { get; set; }
        /// <summary>
        /// DataIds that IsMatching rejects outright, with the rejection cached.
        /// </summary>
        public List<string>? ExceptDatas { get; set; }
        /// <summary>
        /// DataIds whose nodes, together with everything reachable from them through OwnerId,
        /// ExtractDatas removes from the project candidates.
        /// </summary>
        public List<string>? ClipDatas { get; set; }
        /// <summary>
        /// Raised on focus with the node when it passes IsMatching, or with null when it does not.
        /// </summary>
        public event Action<MTreeNodeEntity> VerifiedSelectionChanged;
        public MTreeNodeEntity SelectedData { get; private set; }
        public string SelectedDataId { get; set; }
        /// <summary>
        /// Compared with "owner" to leave out the IncludeSysMLProfile resource nodes, and with
        /// "type" to drop the unspecified entry for Property or Port data.
        /// </summary>
        public string PropertyKey { get; set; }
        /// <summary>
        /// Data being edited; IsIncludeUnspecified checks its schema, and a null value allows the
        /// unspecified entry.
        /// </summary>
        public DataItem MainData { get; set; }
        private string focusedData = string.Empty;
        /// <summary>
        /// When non-empty, a node's KindID must generalize from one of these ids; containing the
        /// ValueType stereotype id also turns on isFilterValueType. A null list makes the tree
        /// builders skip their IsMatching pass.
        /// </summary>
        public List<string> FilterSchemaIds { get; set; } = new();
        /// <summary>
        /// Adds a placeholder entry named "未指明" with an empty DataId and KindID "unspecified",
        /// which IsMatching accepts; match counts subtract one for it.
        /// </summary>
        public bool IncludeUnspecified { get; set; } = true;
        public bool IncludeSysMLProfile { get; set; } = true;
        public event Action<MTreeNodeEntity> OnItemDoubleClicked;
        public ReactiveCommand<Unit, Unit> LoadMoreCommand { get; set; }
        /// <summary>
        /// After LoadBaseTreeData this holds the same node objects as projectTree, so in-place
        /// fills of those nodes show up in the view.
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeDataSource { get; set; }
        public ObservableCollection<MTreeNodeEntity> ListDataSource { get; set; }
        /// <summary>
        /// projectTree is the root node (the entity whose OwnerId equals the project constant) with
        /// its direct children; resourceTree starts the same way for library nodes and is replaced
        /// by the full build from LoadTreeStructureBy.
        /// </summary>
        private List<MTreeNodeEntity> projectTree;
        private List<MTreeNodeEntity> resourceTree;
        /// <summary>
        /// 外部
        /// </summary>
        private List<MTreeNodeEntity> currentAllEntities = new();
        /// <summary>
        /// 项目所有数据
        /// </summary>
        private List<MTreeNodeEntity> projectAllEntites = new();
        /// <summary>
        /// 资源所有数据
        /// </summary>
        private List<MTreeNodeEntity> resourceAllEntites = new();
        /// <summary>
        /// SysMLProfile所有数据
        /// </summary>
        private List<MTreeNodeEntity> nonFilterEntites = new();
        /// <summary>
        /// Grows across paging and searches and is cleared only by LoadData; ListDataSource is
        /// rebuilt from it each time.
        /// </summary>
        private List<MTreeNodeEntity> lstDataSource = new();  // 用于记录当前ListBox绑定的数据
        /// <summary>
        /// Cached IsMatching verdicts keyed by DataId. They are concurrent bags because the tree
        /// builders call IsMatching from Parallel.ForEach. A DataId in either bag keeps its verdict
        /// until LoadData replaces them.
        /// </summary>
        private ConcurrentBag<string> matchingData = new();
        private ConcurrentBag<string> nomatchingData = new();

        /// <summary>
        /// True keeps resource-library nodes out of the working set, the list view and the tree.
        /// </summary>
        private bool isApplyFilter = true;
        /// <summary>
        /// Set by LoadData when FilterSchemaIds contains the ValueType stereotype id; it adds fixed
        /// kind rules at the head of IsMatching.
        /// </summary>
        private bool isFilterValueType;

        public bool IsApplyFilter
        {
            get => isApplyFilter;
            set
            {
                // The value is stored before OnCheckedStateChanged reads IsApplyFilter to rebuild
                // the working set.
                this.RaiseAndSetIfChanged(ref isApplyFilter, value);
                OnCheckedStateChanged();
            }
        }
        private bool applyFilterVisible = true;
        public bool ApplyFilterVisible
        {
            get => applyFilterVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref applyFilterVisible, value);
            }
        }
        private string currentToolTip = "xx";
        public string CurrentToolTip
        {
            get => currentToolTip;
            set
            {
                this.RaiseAndSetIfChanged(ref currentToolTip, value);
            }
        }

        /// <summary>
        /// Created in LoadData and canceled by Interrupt; its token stops the background tree
        /// builds, which keep the nodes added so far.
        /// </summary>
        private CancellationTokenSource loadCancelTokenSource;
        /// <summary>
        /// Replaced on every SearchText change, so each search run owns a token that the next
        /// change cancels.
        /// </summary>
        private CancellationTokenSource searchCancelTokenSource;
        private MTreeNodeEntity selectedEntity;
        public MTreeNodeEntity SelectedEntity
        {
            get => selectedEntity;
            set
            {
                selectedEntity = value;
                // A null value is stored but raises nothing, so SelectedData keeps the previous
                // node.
                if (value != null)
                { OnFocusedNodeChanged(value); }
            }
        }
        private string searchText;
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                // Cancels the run started by the previous text before creating the source whose
                // token the new ApplySearchFilter captures. The returned task is not awaited, so
                // the setter returns at once.
                searchCancelTokenSource.Cancel();
                searchCancelTokenSource = new CancellationTokenSource();
                ApplySearchFilter();
            }
        }
        private string result = "匹配到数据0条";
        public string MatchResult
        {
            get => result; set
            {
                this.RaiseAndSetIfChanged(ref result, value);
            }
        }
        private bool moreVisible;
        public bool BtnMoreVisible
        {
            get => moreVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref moreVisible, value);
            }
        }
        /// <summary>
        /// Position in currentAllEntities where the next list page resumes scanning.
        /// </summary>
        private int index;
        public SingleSelectionViewModel()
        {
            // Load More pages the list and, when search text is set, reapplies the search.
            LoadMoreCommand = ReactiveCommand.Create(btnLoadMore);
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>();
            ListDataSource = new ObservableCollection<MTreeNodeEntity>();
        }
        /// <summary>
        /// 数据加载
        /// 由于树操作会影响性能，所以先加载列表数据后在异步去加载树形数据
        /// </summary>
        public async void LoadData()
        {
            // Resets paging, verdict caches and cancellation sources, so verdicts from an earlier
            // load are not reused after the filters change. Must run before SearchText is set,
            // since the setter uses the search source created here.
            index = 0;
            matchingData = new();
            nomatchingData = new();
            loadCancelTokenSource = new();
            searchCancelTokenSource = new();
            // Load More stays shown until a page comes back short.
            BtnMoreVisible = true;
            lstDataSource.Clear();
            MatchResult = "匹配到数据0条";
            if (FilterSchemaIds != null && FilterSchemaIds.Contains(CustomizationExtend.ToStereotypeId("ValueType")))
            {
                isFilterValueType = true;
            }
            else
            {
                isFilterValueType = false;
            }
            // Rebuilds the project and resource candidate sets before they are appended to
            // currentAllEntities; resource nodes join only when the filter is off.
            ExtractDatas(ExceptDatas, ClipDatas);
            currentAllEntities.AddRange(projectAllEntites);
            if (!IsApplyFilter)
            {
                currentAllEntities.AddRange(resourceAllEntites);
            }
            // The top-level tree and the first list page run concurrently. The deep tree build
            // starts only after both finish, under the load token that Interrupt cancels.
            await Task.WhenAll(LoadBaseTreeData(), LoadListData());
            await LoadFullTreeData(loadCancelTokenSource.Token);
        }
        public void Interrupt()
        {
            // Only the tree builds observe this token; a running search has its own source.
            if (loadCancelTokenSource != null)
            {
                loadCancelTokenSource.Cancel();
            }
        }
        public void SetFocusedNode(string dataId)
        {
        }
        /// <summary>
        /// 获取所有合规的数据
        /// </summary>
        /// <returns></returns>
        public List<MTreeNodeEntity> GetAllMatchingSubElements()
        {
            // Collects the selected node and all its descendants in TreeDataSource that pass
            // IsMatching, parents before children. Returns an empty list when nothing is selected
            // or FindNodeBy finds no node with that DataId in the bound tree.
            var lst = new List<MTreeNodeEntity>();
            // Declared null first so the lambda can call itself for each child.
            Action<MTreeNodeEntity> func = null;
            func = parent =>
            {
                if (IsMatching(parent))
                {
                    lst.Add(parent);
                }
                foreach (var child in parent.SubNodes)
                {
                    func(child);
                }
            };
            if (SelectedEntity != null)
            {
                var entity = ExtendMethodService.FindNodeBy(TreeDataSource, SelectedEntity.DataId);
                if (entity != null)
                {
                    func(entity);
                }
            }
            return lst;
        }
        /// <summary>
        /// list形式数据加载
        /// </summary>
        /// <returns></returns>
        private async Task LoadListData()
        {
            // IsIncludeUnspecified may switch IncludeUnspecified off, in which case no placeholder
            // row is added.
            if (IncludeUnspecified && IsIncludeUnspecified())
            {
                lstDataSource.Add(new MTreeNodeEntity() { Name = "未指明", DataId = "", KindID = "unspecified", State = (int)DataItemState.NORMAL });
            }

            await AutoLoadMoreListData();
        }
        private async Task AutoLoadMoreListData()
        {
            // Scans the next page on a worker thread, then rebuilds ListDataSource from the full
            // backing list. With the placeholder present, 1 placeholder plus 1000 found rows reads
            // as 匹配到数据1000条.
            var data = await Task.Run(() => GetMoreListData());
            lstDataSource.AddRange(data);
            ListDataSource.Clear();
            ListDataSource.AddRange(lstDataSource);
            MatchResult = IncludeUnspecified ? $"匹配到数据{lstDataSource.Count - 1}条   " :
                $"匹配到数据{lstDataSource.Count}条   ";
        }
        private List<MTreeNodeEntity> GetMoreListData()
        {
            // Takes up to 1000 new matches per call, starting at index and skipping DataIds
            // already listed or taken. On the thousandth match index stores its position, and that
            // entry is skipped as a duplicate on the next page.
            List<MTreeNodeEntity> temp = new List<MTreeNodeEntity>();

            int count = 0;
            for (int i = index; i < currentAllEntities.Count; ++i)
            {
                // 整体去重: the SysML profile's nodes come both from its resource tree and from the model tree.
                if (lstDataSource.Exists(o => o.DataId == currentAllEntities[i].DataId) || temp.Exists(o => o.DataId == currentAllEntities[i].DataId))
                {
                    continue;
                }
                if (IsMatching(currentAllEntities[i]))
                {
                    temp.Add(currentAllEntities[i]);
                    ++count;
                }
                if (count == 1000)
                {
                    index = i;
                    break;
                }
            }
            // A page that adds fewer than 100 matches hides the More button: 60 new matches hide
            // it, while 1000 keep it shown.
            if (count < 100)
            {
                BtnMoreVisible = false;
            }
            return temp;
        }
        /// <summary>
        /// 动态加载符合查询条件的数据
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        private bool LoadListDataForSearch(string txt, CancellationToken cancelToken)
        {
            try
            {
                // Case-insensitive substring search over the whole working set, not just the
                // loaded pages. num counts down once per non-duplicate candidate, matched or not,
                // so at most maxNum of them are examined.
                var num = maxNum;
                //查询结果
                List<MTreeNodeEntity> result = currentAllEntities.FindAll(o => o.Name.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0);
                for (int i = 0; i < result.Count; ++i)
                {
                    // Returns false only on cancellation, which tells ApplySearchFilter to leave
                    // the list to the newer search.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    // 整体去重
                    if (lstDataSource.Exists(o => o.DataId == result[i].DataId))
                    {
                        continue;
                    }
                    if (IsMatching(result[i]))
                    {
                        // Matches are appended to the backing list itself, so they remain after
                        // the text is cleared.
                        lstDataSource.Add(result[i]);
                    }
                    --num;
                    if (num == 0)
                    {
                        break;
                    }
                }
                // Called on the worker thread started by ApplySearchFilter, so the update runs on the UI thread.
                var snapshot = lstDataSource.ToList();
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    ListDataSource.Clear();
                    ListDataSource.AddRange(snapshot);
                }).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            { }
            // Also reached after a caught cancellation exception, which therefore counts as
            // success.
            return true;
        }
        /// <summary>
        /// 先生成Tree基本数据
        /// 不用等数据都加完，界面会先展示基本数据（比如包元素）
        /// </summary>
        private async Task LoadBaseTreeData()
        {
            // The resource top level is built before the project one is shown, so
            // RefreshCurrentTree can merge it in the same pass.
            await LoadBaseProjectTree();
            await LoadBaseResourceTree();
            TreeDataSource.Clear();
            TreeDataSource.AddRange(projectTree);
            RefreshCurrentTree(false);
        }
        private async Task LoadBaseProjectTree()
        {
            // GetTopLevelTreeNodes looks up the root in currentAllEntities, so this relies on
            // LoadData having filled it.
            projectTree = await Task.Run(() => GetTopLevelTreeNodes(projectAllEntites));
            if (IncludeUnspecified)
            {
                // Goes first, ahead of the root; RefreshCurrentTree therefore looks up the root by
                // its OwnerId rather than taking TreeDataSource[0].
                projectTree.Insert(0, new MTreeNodeEntity { Id = Guid.NewGuid().ToString(), Name = "未指明", KindID = "unspecified", DataId = "" });
            }
        }
        private async Task LoadBaseResourceTree()
        {
            resourceTree = await Task.Run(() => GetTopLevelTreeNodes(resourceAllEntites));
        }
        /// <summary>
        /// 树形结构重新生成
        /// </summary>
        /// <returns></returns>
        private async Task LoadFullTreeData(CancellationToken cancellationToken)
        {
            // Both builds run concurrently. The refresh is skipped when the resource set reached
            // maxNum, because resourceTree was then not rebuilt.
            await Task.WhenAll(LoadProjectTree(cancellationToken), LoadResourceTree(cancellationToken));
            if (resourceAllEntites.Count < maxNum)
            {
                RefreshCurrentTree(false);
            }
        }
        /// <summary>
        /// 树形结构重新生成
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task LoadProjectTree(CancellationToken cancellationToken)
        {
            // Unlike the resource build, this fills the nodes already shown in TreeDataSource
            // rather than returning a new tree.
            if (projectAllEntites.Count < maxNum)
            {
                await Task.Run(() => LoadProjectTreeStructureBy(projectAllEntites, cancellationToken));
            }
        }
        private async Task LoadResourceTree(CancellationToken cancellationToken)
        {
            if (resourceAllEntites.Count < maxNum)
            {
                // Replaces the top-level resourceTree with the fully built one.
                resourceTree = await Task.Run(() => LoadTreeStructureBy(resourceAllEntites, cancellationToken));
            }
        }

        private void RefreshCurrentTree(bool isReset = true)
        {
            // The merge target is the node whose OwnerId equals the project constant, falling back
            // to the first node when none has it.
            if (projectTree != null)
            {
                // With isReset the view is rebound to projectTree; without it the current nodes
                // are edited in place.
                if (isReset)
                {
                    TreeDataSource.Clear();
                    TreeDataSource.AddRange(projectTree);
                }
                MTreeNodeEntity parentNode = TreeDataSource[0];
                var viewModelEntity = TreeDataSource.Where(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")?.ToList();
                if (viewModelEntity?.Count > 0)
                {
                    parentNode = viewModelEntity[0];
                }
                // Before merging again without a reset, resource nodes already placed under the
                // target are removed by DataId, so they are not listed twice.
                if (!isReset && !IsApplyFilter && resourceAllEntites != null)
                {
                    foreach (var nodeEntity in resourceAllEntites)
                    {
                        var remove = parentNode.SubNodes.FirstOrDefault(o => o.DataId == nodeEntity.DataId);
                        if (remove != null)
                        {
                            parentNode.SubNodes.Remove(remove);
                        }
                    }
                }
                if (!IsApplyFilter)
                {
                    // A project with no resource libraries has an empty resource tree: nothing to merge or remove.
                    if (resourceTree?.Count > 0)
                    {
                        // These are the resource nodes not owned directly by the project root.
                        // Those whose Pid points outside this list are hung under the target: for
                        // [A with Pid r, B with Pid A.Id], A is inserted and B is not.
                        var apply = resourceTree.FindAll(o => o.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT");
                        // When every resource node hangs under the project root copy, only that
                        // root's children are merged in.
                        if (apply.Count == 0 && resourceTree[0].OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                        {
                            // Inserting at 0 reverses order and puts resources ahead of project
                            // nodes: children X then Y end up as Y, X, then the project's own
                            // children.
                            foreach (var item in resourceTree[0].SubNodes)
                            {
                                parentNode.SubNodes.Insert(0, item);
                            }
                        }
                        else
                        {
                            foreach (var item in apply)
                            {
                                if (!apply.Exists(o => o.Id == item.Pid))
                                {
                                    parentNode.SubNodes.Insert(0, item);
                                    // A node of the given KindID whose Pid is this item's Id is
                                    // added under it as well.
                                    var find = apply.Find(o => o.Pid == item.Id && o.KindID == "EMPTYKIN-D632-4668-B536-EA4B2177B17E");
                                    if (find != null)
                                    {
                                        item.SubNodes.Add(find);
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    if (resourceTree?.Count > 0)
                    {
                        // With the filter on, the same top-level resource nodes are taken off the
                        // target, undoing the merge above.
                        var notApply = resourceTree.FindAll(o => o.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT");
                        if (notApply.Count == 0 && resourceTree[0].OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                        {
                            foreach (var item in resourceTree[0].SubNodes)
                            {
                                parentNode.SubNodes.Remove(item);
                            }
                        }
                        else
                        {
                            foreach (var item in notApply)
                            {
                                if (!notApply.Exists(o => o.Id == item.Pid))
                                {
                                    parentNode.SubNodes.Remove(item);
                                }
                            }
                        }
                    }
                }
            }
        }
        private void OnFocusedNodeChanged(MTreeNodeEntity entity)
        {
            // Records the selection whether or not it passes; only the event argument depends on
            // IsMatching.
            SelectedData = entity;
            SelectedDataId = entity?.DataId;
            if (IsMatching(entity))
            {
                VerifiedSelectionChanged?.Invoke(SelectedData);
            }
            else
            {
                VerifiedSelectionChanged?.Invoke(null);
            }
        }
        public void OnDoubleClickFocusedNode(MTreeNodeEntity entity)
        {
            // Raises OnItemDoubleClicked without checking IsMatching, so a node that fails the
            // filters still reaches the handler.
            SelectedData = entity;
            SelectedDataId = entity?.DataId;
            OnItemDoubleClicked?.Invoke(SelectedData);
        }
        private bool IsMatching(MTreeNodeEntity data)
        {
            // The fixed kind rules run before the cache lookup, so they hold even for a DataId
            // cached earlier. The placeholder kind returns before anything is cached, since its
            // DataId is empty.
            if (data.KindID == "unspecified")
            {
                return true;
            }
            if (data.KindID == "4faa68f0-e1bc-d6af-150a-13ac95171309")
            {
                nomatchingData.Add(data.DataId);
                return false;
            }
            // Under value-type filtering, three kinds are rejected and one accepted outright,
            // before the general rules.
            if (isFilterValueType)
            {
                if (data.KindID == "ec7594f4-5441-c9d0-9f71-a305c0ba275c" || data.KindID == "991a286f-3462-5d5c-400c-218e7883355f" || data.KindID == "27e738ab-0776-19a3-8377-1049e3132697")
                {
                    nomatchingData.Add(data.DataId);
                    return false;
                }
                if (data.KindID == "abe1798f-1634-2449-db2e-1a9237efa33d")
                {
                    matchingData.Add(data.DataId);
                    return true;
                }
            }
            // A cached verdict ends the check, so later edits to FilterRules, ExceptDatas or
            // FilterSchemaIds take effect only after LoadData replaces the bags.
            if (matchingData.Contains(data.DataId))
            {
                return true;
            }
            if (nomatchingData.Contains(data.DataId))
            {

                return false;
            }
            // Rules are checked before ExceptDatas and kinds, and each rejection is cached.
            if (FilterRules?.Count > 0 && !IsComplianceWithFilterRules(data.DataId))
            {
                nomatchingData.Add(data.DataId);
                return false;
            }
            if (ExceptDatas?.Count > 0 && ExceptDatas.Contains(data.DataId))
            {
                nomatchingData.Add(data.DataId);
                return false;
            }
            if (FilterSchemaIds?.Count > 0)
            {
                if (data.KindID.IsGeneralizationFroms(FilterSchemaIds))
                {
                    matchingData.Add(data.DataId);
                    return true;
                }
                nomatchingData.Add(data.DataId);
                return false;
            }
            // Reached only when no kind filter is set: anything not rejected above is accepted and
            // cached.
            matchingData.Add(data.DataId);
            return true;
        }
        /// <summary>
        /// 判断数据是否符合双击选中器的条件
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        private bool IsComplianceWithFilterRules(string dataId)
        {
            // An id with no DataItem in the current work, or one that no rule grants, is rejected.
            // Rules are tried in order, and the first grant returns true.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var data))
            {
                foreach (var rule in FilterRules)
                {
                    if (rule.Property == "Owner")
                    {
                        // An Owner rule rejects at once when the node state is not NORMAL, without
                        // trying later rules.
                        if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(data.Id) != DataItemState.NORMAL)
                        {//过滤为包等数据
                            return false;
                        }
                        // Grants when any diagram type creatable for the item's schema is among
                        // the rule's SpecifyDatas; otherwise the next rule is tried.
                        if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access))//过滤为指定的图
                        {
                            var dic = access.GetAllCreateDiagramings(data.SchemaId);
                            foreach (var diagramings in dic.Values)
                            {
                                if (diagramings.Exists(o => rule.SpecifyDatas.Contains(o.Id)))
                                {
                                    return true;//允许创建指定图的Element
                                }
                            }
                        }
                    }
                    else if (data.TryGetDataProperty(rule.Property, out var property))
                    {
                        // When the property value parses as a list of GUIDs, a rule grants if it
                        // names one of them; for classifier, a GUID inheriting from a named id
                        // also counts. For example, a value holding id K with SpecifyDatas [K]
                        // grants. An item without the property skips the rule.
                        if (GeneralExtensionClass.IsGuids(property.Value, out List<string> ids))//过滤为指定的数据
                        {
                            foreach (var specify in rule.SpecifyDatas)
                            {
                                if (ids.Contains(specify))//允许 匹配的Property 的值 包含 指定数据
                                {
                                    return true;
                                }
                                else if (rule.Property == "classifier" && ids.Exists(o => o.IsInheritedFrom(specify)))//过滤为指定的数据及子类
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            // A value that is not a GUID list grants when it contains any
                            // specified string as a substring.
                            foreach (var specify in rule.SpecifyDatas)
                            {
                                if (property.Value.Contains(specify))//允许 匹配的Property 的值 包含 指定数据
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 根据数据加载树形结构【组件和实例双击时使用】
        /// 获取Element的root
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public List<MTreeNodeEntity> GetChildNodesAccordWithFilters(string dataId)
        {
            // For an id with owned items, returns the candidates among those items and the id
            // itself that pass IsMatching, in currentAllEntities order; otherwise returns only the
            // node itself, if it is a candidate and passes.
            List<MTreeNodeEntity> temp = new();
            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataId, out var items))
            {
                var ids = items.Select(p => p.Id).ToList();
                ids.Add(dataId);
                foreach (var item in currentAllEntities.FindAll(o => ids.Contains(o.DataId)))
                {
                    if (IsMatching(item))
                    {
                        temp.Add(item);
                    }
                }
            }
            else
            {
                var curNode = currentAllEntities.Find(o => o.DataId == dataId);
                if (curNode != null && IsMatching(curNode))
                {
                    temp.Add(curNode);
                }
            }
            return temp;
        }
        private bool IsIncludeUnspecified()
        {
            if (MainData == null)
            {
                return true;
            }
            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, true) || MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port"), false, true))
            {
                // For the type property of Property or Port data, this also clears
                // IncludeUnspecified, so later checks such as the count text see false.
                if (PropertyKey == "type")
                {
                    IncludeUnspecified = false;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 根据选中状态刷新树形
        /// </summary>
        private async void OnCheckedStateChanged()
        {
            // Rebuilds the working set from the stored project and resource lists, rebinds the
            // tree with resources merged or removed, then reapplies the current text. The paging
            // index and verdict caches are kept.
            if (flag)
            {
                return;
            }
            currentAllEntities.Clear();
            currentAllEntities.AddRange(projectAllEntites);
            if (!IsApplyFilter)
            {
                currentAllEntities.AddRange(resourceAllEntites);
            }
            RefreshCurrentTree();
            ApplySearchFilter();
        }
        private async void btnLoadMore()
        {
            // The new page is appended first; a non-empty search then reruns, so the view shows
            // only text matches again.
            await AutoLoadMoreListData();
            if (!string.IsNullOrEmpty(SearchText))
            {
                ApplySearchFilter();
            }
        }
        /// <summary>
        /// 需求：根据DataId提出对应数据
        /// 如果有多个，都需要提出来
        /// </summary>
        /// <param name="exceptDatas"></param>
        private void ExtractDatas(List<string>? exceptDatas = null, List<string>? clipDatas = null)
        {
            // Both candidate lists start empty on every load.
            projectAllEntites = new List<MTreeNodeEntity>();//项目下数据
            resourceAllEntites = new List<MTreeNodeEntity>();//资源数据
            // Profile resource nodes are fetched unless the property is owner or
            // IncludeSysMLProfile is off; otherwise nonFilterEntites keeps its previous contents.
            if (PropertyKey != "owner" && IncludeSysMLProfile)
            {
                nonFilterEntites = TreeListDataCacheService.Instance().GetResourceTreeBy("bc901283-8ccb-478f-9f47-e2717f93b7f2");
            }
            var allData = TreeListDataCacheService.Instance().TreeListAllDataSource;
            Action<string> action = null;
            // Removes the node with this DataId, then recurses into every remaining node it owns.
            // Clipping P, with A owned by P and B owned by A, removes P, A and B.
            action = new Action<string>(id =>
            {
                projectAllEntites.RemoveAll(o => o.DataId == id);
                foreach (var item in projectAllEntites.FindAll(o => o.OwnerId == id))
                {
                    action(item.DataId);
                }
            });
            if (allData != null)
            {
                // Profile nodes are added to the project set, so they stay candidates whether or
                // not the resource filter is on.
                projectAllEntites.AddRange(nonFilterEntites);
                // Project candidates exclude entries in RESOURCE state; those come in through the
                // libraries below.
                projectAllEntites.AddRange(allData.FindAll(o => o.State != (int)DataItemState.RESOURCE).Clone());
                if (clipDatas?.Count > 0)
                {
                    foreach (var item in clipDatas)
                    {
                        action(item);
                    }
                }
                // Each auxiliary resource library except the profile contributes its tree nodes to
                // the resource set. Nothing is gathered when the cache is null.
                foreach (var kv in SingleApp.Instance().CurrentWork.ProjectMode.AuxiliaryResources)
                {
                    if (kv.Key == "bc901283-8ccb-478f-9f47-e2717f93b7f2")
                    {
                        continue;
                    }
                    resourceAllEntites.AddRange(TreeListDataCacheService.Instance().GetResourceTreeBy(kv.Key));
                }
            }
        }
        private async Task ApplySearchFilter()
        {
            // The token is taken before the first await, so a later SearchText change cancels
            // exactly this run.
            CancellationToken cancelToken = searchCancelTokenSource.Token;
            if (!string.IsNullOrEmpty(SearchText))
            {
                MatchResult = "匹配中......";
                BtnMoreVisible = false;
                // The search runs on a worker thread and extends lstDataSource. A canceled run
                // returns without touching the count or the tree.
                var result = await Task.Run(() => LoadListDataForSearch(SearchText, cancelToken));
                if (!result)
                {
                    return;
                }
            }
            // With the filter on, RESOURCE-state rows are hidden unless they are profile nodes,
            // which covers rows added while the filter was off. An empty text matches every name.
            var temp = IsApplyFilter ? lstDataSource.FindAll(item => item.Name.IndexOf(SearchText ?? "", StringComparison.OrdinalIgnoreCase) >= 0 && (item.State != (int)DataItemState.RESOURCE || nonFilterEntites.Exists(o => o.DataId == item.DataId))) : lstDataSource.FindAll(item => item.Name.IndexOf(SearchText ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
            ListDataSource.Clear();
            ListDataSource.AddRange(temp);
            // The placeholder is subtracted only when there is no text: placeholder plus 250 rows
            // reads 匹配到数据250条, while a search counts every shown row.
            MatchResult = IncludeUnspecified && string.IsNullOrEmpty(SearchText) ? $"匹配到数据{temp.Count - 1}条   " :
                $"匹配到数据{temp.Count}条   ";
            // More is offered again only with empty text and entries left to scan.
            if (index < currentAllEntities.Count && string.IsNullOrEmpty(SearchText))
            {
                BtnMoreVisible = true;
            }
            FilterTreeDataSourceByText();
        }
        /// <summary>
        /// Replaces the tree with filtered copies of projectTree, then removes the top-level
        /// resource nodes from the first root, mirroring RefreshCurrentTree when the filter is on.
        /// Empty text restores the full tree.
        /// </summary>
        private void FilterTreeDataSourceByText()
        {
            // Empty text rebinds the original nodes and runs the non-reset refresh, which merges
            // or removes resource nodes again.
            if (string.IsNullOrEmpty(SearchText))
            {
                if (projectTree != null)
                {
                    TreeDataSource.Clear();
                    TreeDataSource.AddRange(projectTree);
                    RefreshCurrentTree(false);
                }
                return;
            }
            // Both trees are filtered into new node objects, so the removals below change only the
            // shown copies, never projectTree or resourceTree.
            var current = FilterTreeWithoutCloning(projectTree, SearchText);
            var others = FilterTreeWithoutCloning(resourceTree, SearchText);
            TreeDataSource.Clear();
            TreeDataSource.AddRange(current);
            if (others?.Count > 0)
            {
                var apply = others.FindAll(o => o.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT");
                if (apply.Count == 0 && others[0].OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                {
                    foreach (var item in others[0].SubNodes)
                    {
                        TreeDataSource[0].SubNodes.Remove(item);
                    }
                }
                else
                {
                    foreach (var item in apply)
                    {
                        if (!apply.Exists(o => o.Id == item.Pid))
                        {
                            TreeDataSource[0].SubNodes.Remove(item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 过滤树
        /// </summary>
        /// <param name="sourceNodes"></param>
        /// <param name="searchText"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        private List<MTreeNodeEntity> FilterTreeWithoutCloning(IEnumerable<MTreeNodeEntity> sourceNodes, string searchText, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // Keeps a node when its name contains the text or any descendant is kept, as a new
            // node holding only the kept children. For "pump", Model > Pumps > Valve gives Model >
            // Pumps.
            List<MTreeNodeEntity> filteredNodes = new List<MTreeNodeEntity>();
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Blank text returns the given nodes themselves, not copies.
                return sourceNodes.ToList();
            }
            foreach (var node in sourceNodes)
            {
                bool nodeMatches = node.Name.Contains(searchText, comparison);
                List<MTreeNodeEntity> filteredChildren = FilterTreeWithoutCloning(node.SubNodes, searchText, comparison);
                if (nodeMatches || filteredChildren.Count > 0)
                {
                    // Only the fields listed here are carried over; any other field of the new
                    // node keeps its default.
                    var filteredNode = new MTreeNodeEntity()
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
                    filteredNodes.Add(filteredNode);
                }
            }
            return filteredNodes;
        }
        #region 加载树形结构
        /// <summary>
        /// 树形结构重新生成,存储工具使用
        /// </summary>
        /// <param name="cancellationToken"></param>
        private List<MTreeNodeEntity> LoadTreeStructureBy(List<MTreeNodeEntity> allEntities, CancellationToken cancellationToken)
        {
            // Builds a standalone tree of copies: matching nodes plus their owner chains, grouped
            // under a copy of the project root, which is the only element of the returned list.
            MTreeNodeEntity parent = null;
            MTreeNodeEntity curNode = null;
            List<MTreeNodeEntity> datas = new List<MTreeNodeEntity>();
            List<MTreeNodeEntity> root = new List<MTreeNodeEntity>();
            try
            {
                // A null FilterSchemaIds takes every entity unchecked. Otherwise Parallel.ForEach
                // applies IsMatching, and the result order is not kept.
                if (FilterSchemaIds == null)
                {
                    datas = allEntities;
                }
                else
                {
                    ConcurrentBag<MTreeNodeEntity> dataNodes = new();
                    Parallel.ForEach(allEntities, new ParallelOptions { CancellationToken = cancellationToken }, item =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (IsMatching(item))
                        {
                            dataNodes.Add(item);
                        }
                    });
                    datas.AddRange(dataNodes.ToList());
                }

                var childs = new List<MTreeNodeEntity>();
                // The root comes from currentAllEntities, not allEntities; without it an empty
                // list is returned.
                var entity = currentAllEntities.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
                var temp = entity?.Copy("");
                if (temp == null)
                {
                    return new();
                }
                childs.Add(temp);
                root.Add(temp);
                // Copies each node and climbs its owner chain, adding copies until an ancestor is
                // already in childs, has no owner in allEntities, or has an Id equal to the root
                // copy's Id. Shared ancestors are thus added once.
                foreach (var item in datas)
                {
                    curNode = item.Copy("");
                    // Clears the None flag on each fresh copy; testing it first keeps the XOR from
                    // setting it when it was clear.
                    if ((curNode.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                    {
                        curNode.Style = curNode.Style ^ TreeNodeStyle.None;
                    }
                    while (!childs.Exists(o => o.DataId == curNode.DataId))
                    {
                        childs.Add(curNode);
                        var owner = allEntities.Find(o => o.DataId == curNode.OwnerId);
                        if (owner == null || owner.Id == temp.Id)
                        {
                            break;
                        }
                        curNode = owner.Copy("");
                    }
                }
                if (childs?.Count == 0)
                {
                    return new();
                }
                // Direct children of the root, or nodes tagged Root, are sorted and attached
                // first; OrganizeTree then hangs their descendants from childs.
                var subnodes = childs.FindAll(o => o.OwnerId == temp.DataId || o.Tag == "Root");
                if (subnodes.Count > 0)
                {
                    subnodes.Sort(new MTreeEntityCompare());
                    foreach (var item in subnodes)
                    {
                        // A DataId already under the root is not attached again, and one with no
                        // DataItem in the current work is skipped entirely.
                        if (temp.SubNodes.Where(o => o.DataId == item.DataId).Count() <= 0 && SingleApp.Instance().CurrentWork.TryGetDataItem(item.DataId, out var data))
                        {
                            if (TreeOperateService.TryGetParentNode(temp, data, out parent) || item.Tag == "Root")
                            {
                                if (parent != null)
                                {
                                    item.Pid = parent.Id;
                                }
                                else
                                {
                                    item.Pid = temp.Id;
                                }
                                // Nodes whose DataId is not in allEntities, or whose State is not
                                // NORMAL, get the None flag; the rest have it cleared.
                                if (!allEntities.Exists(o => o.DataId == item.DataId) || item.State != (int)DataItemState.NORMAL)
                                {
                                    item.Style = item.Style | TreeNodeStyle.None;
                                }
                                else
                                {
                                    if ((item.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                                    {
                                        item.Style = item.Style ^ TreeNodeStyle.None;
                                    }
                                }
                                temp.SubNodes.Add(item);
                            }
                            OrganizeTree(childs, item, allEntities, cancellationToken);
                        }
                    }
                }
                // A cancellation caught below also returns the root with whatever was attached.
                return root;
            }
            catch (OperationCanceledException)
            {
            }
            return root;
        }
        /// <summary>
        /// 工程树使用
        /// </summary>
        /// <param name="allEntities"></param>
        /// <param name="cancellationToken"></param>
        private void LoadProjectTreeStructureBy(List<MTreeNodeEntity> allEntities, CancellationToken cancellationToken)
        {
            // Gathers the same matching nodes and owner chains as LoadTreeStructureBy. It then
            // walks the tree already bound to TreeDataSource and fills in place every node still
            // waiting on a lazy placeholder.
            MTreeNodeEntity curNode = null;
            List<MTreeNodeEntity> datas = new List<MTreeNodeEntity>();
            Stack<MTreeNodeEntity> stack = new();
            MTreeNodeEntity parentNodes = null;
            try
            {
                if (FilterSchemaIds == null)
                {
                    datas = allEntities;
                }
                else
                {
                    ConcurrentBag<MTreeNodeEntity> dataNodes = new();
                    Parallel.ForEach(allEntities, new ParallelOptions { CancellationToken = cancellationToken }, item =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (IsMatching(item))
                        {
                            dataNodes.Add(item);
                        }
                    });
                    datas.AddRange(dataNodes.ToList());
                }
                var childs = new List<MTreeNodeEntity>();
                var entity = currentAllEntities.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
                var temp = entity?.Copy("");
                if (temp == null)
                {
                    return;
                }
                childs.Add(temp);
                foreach (var item in datas)
                {
                    curNode = item.Copy("");
                    if ((curNode.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                    {
                        curNode.Style = curNode.Style ^ TreeNodeStyle.None;
                    }
                    while (!childs.Exists(o => o.DataId == curNode.DataId))
                    {
                        childs.Add(curNode);
                        var owner = allEntities.Find(o => o.DataId == curNode.OwnerId);
                        if (owner == null || owner.Id == temp.Id)
                        {
                            break;
                        }
                        curNode = owner.Copy("");
                    }
                }
                if (childs?.Count == 0)
                {
                    return;
                }
                // Starts from the node owned by the project constant, or the first bound node when
                // none is; this relies on LoadBaseTreeData having bound the top level.
                parentNodes = TreeDataSource[0];
                var viewModelEntity = TreeDataSource.Where(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")?.ToList();
                if (viewModelEntity?.Count > 0)
                {
                    parentNodes = viewModelEntity[0];
                }
                MTreeNodeEntity? curParentNodes = parentNodes;
                // Depth-first walk: the start node stays at the bottom of the stack and is popped
                // last, which ends the loop.
                stack.Push(parentNodes);
                while (stack.Count > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    var nodes = curParentNodes.SubNodes.ToList();
                    if (nodes.Count > 0)
                    {
                        foreach (var item in nodes)
                        {
                            // Skips resource nodes that sit directly under the project root node,
                            // leaving the merged library entries to RefreshCurrentTree.
                            if (resourceAllEntites == null || (curParentNodes.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT" || !resourceAllEntites.Exists(o => o.DataId == item.DataId)))
                            {
                                // A node with a placeholder child has not been expanded, so it is
                                // cleared and filled with its descendants from childs. This runs
                                // on the UI thread because its SubNodes belong to the bound tree,
                                // and GetResult makes the worker wait. Nodes already expanded are
                                // descended into instead.
                                var count = item.SubNodes.Where(o => o.State == Global.EmptyNode).Count();
                                if (count > 0)
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        item.SubNodes.Clear();
                                        OrganizeTree(childs, item, allEntities, cancellationToken);
                                    }).GetAwaiter().GetResult();
                                }
                                else
                                {
                                    stack.Push(item);
                                }
                            }
                        }
                        curParentNodes = stack.Pop();
                    }
                    else
                    {
                        curParentNodes = stack.Pop();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
        /// <summary>
        /// 当树节点展开的时候加载子节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TreeNodeExpandedEvent(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Expansion events whose source is a TreeViewItem bound to a node trigger the lazy
            // fill.
            TreeViewItem? item = e.Source as TreeViewItem;
            if (item != null && item.DataContext is MTreeNodeEntity entity)
            {
                AutoAddChildNodes(entity);
            }
        }
        internal void AutoAddChildNodes(MTreeNodeEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            // Acts only while the node still holds a placeholder child, so expanding it again does
            // nothing.
            var collection = entity.SubNodes.Where(o => o.State == Global.EmptyNode);
            if (collection.Count() > 0)
            {
                entity.SubNodes.Clear();
                List<MTreeNodeEntity> list = new();
                // Children come from the full cache by OwnerId, and only for ORIGINAL nodes; any
                // other node is left with no children once its placeholder is cleared.
                if (entity.DuplicateState == ReferenceNodeState.ORIGINAL)
                {
                    list = TreeListDataCacheService.Instance().TreeListAllDataSource.FindAll(o => o.OwnerId == entity.DataId);
                }
                list.Sort(new MTreeEntityCompare());
                MTreeNodeEntity parent = null;
                foreach (var child in list)
                {
                    // A child is added under the parent that TryGetParentNode resolves, which is
                    // entity or a node beneath it. Children without a DataItem or a resolved
                    // parent are dropped.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(child.DataId, out var data) && TreeOperateService.TryGetParentNode(entity, data, out parent))
                    {
                        var p = child.Clone();
                        p.Pid = parent.Id;
                        // RESOURCE-state children get the Generalization flag when their schema is
                        // abstract. Under a PROPERTY_AS_RELATION_EDGE parent every child gets
                        // None. Otherwise None marks children failing IsMatching, and in RESOURCE
                        // project mode a matching child has None cleared.
                        if (p.State == (int)DataItemState.RESOURCE)
                        {
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, p.DataId, out var schemadata) && schemadata != null)
                            {
                                var sd = schemadata;
                                if (sd.IsAbstract)
                                {
                                    p.Style |= TreeNodeStyle.Generalization;
                                }
                            }
                        }
                        else if ((entity.State & (int)DataItemState.PROPERTY_AS_RELATION_EDGE) == (int)DataItemState.PROPERTY_AS_RELATION_EDGE)
                        {
                            p.Style |= TreeNodeStyle.None;
                        }
                        else
                        {
                            if (!IsMatching(p))
                            {
                                p.Style |= TreeNodeStyle.None;
                            }
                            else if (DataStorageService.Instance().ProjectMode == ProjectMode.RESOURCE && (p.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                            {
                                p.Style = p.Style ^ TreeNodeStyle.None;
                            }
                        }
                        parent.SubNodes.TryAdd(p);
                        // A child that owns cached nodes gets its own placeholder, so it can be
                        // expanded later.
                        if (TreeListDataCacheService.Instance().TreeListAllDataSource.Exists(o => o.OwnerId == p.DataId))
                        {
                            p.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(p.Id));
                        }
                        else
                        {
                            //补充ElementGroup下的成员仍存在断链的
                            if (p.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementGroup"), false) && SingleApp.Instance().CurrentWork.TryGetDataItem(p.DataId, out DataItem cache) && cache.TryGetDataProperty("member", out var pp))
                            {
                                // An ElementGroup child without owned nodes calls TryAdd with a
                                // placeholder once per member id found in the cache, so it still
                                // shows as expandable.
                                string[] strings = pp.Value.ToListBySplit(";");
                                for (int i = 0; i < strings.Length; i++)
                                {
                                    string item = strings[i];
                                    if (TreeListDataCacheService.Instance().TreeListAllDataSource.Exists(o => o.DataId == item))
                                    {
                                        p.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(p.Id));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private bool IsExistChildNode(MTreeNodeEntity parent)
        {
            bool exist = false;
            List<MTreeNodeEntity> datas = new List<MTreeNodeEntity>();
            Stack<MTreeNodeEntity> stack = new();
            MTreeNodeEntity curNode = parent;
            stack.Push(parent);
            while (stack.Count > 0)
            {
                var nodes = currentAllEntities.FindAll(o => o.OwnerId == curNode.DataId);
                if (nodes.Count > 0)
                {
                    foreach (var item in nodes)
                    {
                        if (currentAllEntities.Exists(o => o.DataId == item.DataId))
                        {
                            datas.Add(item);
                            stack.Clear();
                            exist = true;
                            break;
                        }
                        stack.Push(item);
                    }
                    if (stack.Count > 0)
                    { curNode = stack.Pop(); }
                }
                else
                {
                    curNode = stack.Pop();
                }
            }
            return exist;
        }
        /// <summary>
        /// 资源树的基本节点（只包括资源第一级，用于延迟加载）
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetBasicDataSource()
        {
            List<MTreeNodeEntity> temps = new List<MTreeNodeEntity>();
            var viewModelEntity = currentAllEntities.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
            if (viewModelEntity == null)
            {
                return temps;
            }
            var root = viewModelEntity.Copy("");
            if (!IsMatching(root))
            {
                root.TempStyle |= TreeNodeStyle.None;
            }
            else
            {
                if ((root.TempStyle & TreeNodeStyle.None) == TreeNodeStyle.None)
                {
                    root.TempStyle = root.TempStyle ^ TreeNodeStyle.None;
                }
            }
            temps.Add(root);
            var childs = currentAllEntities.FindAll(o => o.OwnerId == root.DataId || o.Tag == "Root");
            if (childs.Count > 0)
            {
                GetChildNodes(childs, root);
            }
            return temps;
        }

        /// <summary>
        /// 工程和资源第一级，用于遍历树
        /// </summary>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetTopLevelTreeNodes(List<MTreeNodeEntity> allEntities)
        {
            // Returns a copy of the project root with one level of children from allEntities; each
            // child that owns anything gets a placeholder for lazy expansion. Returns an empty
            // list when currentAllEntities has no root.
            List<MTreeNodeEntity> temps = new List<MTreeNodeEntity>();
            var viewModelEntity = currentAllEntities.Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
            if (viewModelEntity == null)
            {
                return temps;
            }
            var root = viewModelEntity.Copy("");
            // The root gets the None flag when it fails IsMatching and has it cleared otherwise.
            if (!IsMatching(root))
            {
                root.Style |= TreeNodeStyle.None;
            }
            else
            {
                if ((root.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                {
                    root.Style = root.Style ^ TreeNodeStyle.None;
                }
            }
            temps.Add(root);
            // Children are the nodes owned by the root or tagged Root, sorted, and all are kept.
            // Matching NORMAL ones have None cleared, while non-NORMAL or non-matching ones get
            // None.
            var childs = allEntities.FindAll(o => o.OwnerId == root.DataId || o.Tag == "Root");
            if (childs.Count > 0)
            {
                childs.Sort(new MTreeEntityCompare());
                foreach (var child in childs)
                {
                    var curNode = child.Copy("");
                    curNode.Pid = root.Id;
                    if (IsMatching(curNode))
                    {
                        if (curNode.State != (int)DataItemState.NORMAL)
                        {
                            curNode.Style |= TreeNodeStyle.None;
                        }
                        else
                        {
                            if ((curNode.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                            {
                                curNode.Style = curNode.Style ^ TreeNodeStyle.None;
                            }
                        }
                        root.SubNodes.Add(curNode);
                        // The placeholder is added only when allEntities holds a node owned by
                        // this child.
                        if (allEntities.Exists(o => o.OwnerId == curNode.DataId))
                        {
                            curNode.SubNodes.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                        }
                    }
                    else
                    {
                        curNode.Style |= TreeNodeStyle.None;
                        root.SubNodes.Add(curNode);

                        if (allEntities.Exists(o => o.OwnerId == curNode.DataId))
                        {
                            curNode.SubNodes.Add(TreeOperateService.CreateEmptyNode(curNode.Id));
                        }
                    }
                }
            }
            return temps;
        }
        /// <summary>
        /// 只生成第一级
        /// </summary>
        /// <param name="parentEntity"></param>
        private void GetChildNodes(List<MTreeNodeEntity> children, MTreeNodeEntity parentEntity, int depth = 1)
        {
            MTreeNodeEntity parent = null;
            foreach (var child in children)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(child.DataId, out var data))
                {
                    if (TreeOperateService.TryGetParentNode(parentEntity, data, out parent) || child.Tag == "Root")
                    {
                        var node = child.Copy("");
                        if (parent != null)
                        {
                            node.Pid = parent.Id;
                        }
                        else if (parentEntity != null)
                        {
                            node.Pid = parentEntity.Id;
                        }
                        if (IsMatching(node))
                        {
                            if ((node.TempStyle & TreeNodeStyle.None) == TreeNodeStyle.None)
                            {
                                node.TempStyle = node.TempStyle ^ TreeNodeStyle.None;
                            }
                            parentEntity.SubNodes.Add(node);
                            if (DepthSearch(node, depth))
                            {
                                node.SubNodes.Add(TreeOperateService.CreateEmptyNode(node.Id));
                            }
                        }
                        else
                        {
                            node.TempStyle |= TreeNodeStyle.None;
                            if (!DepthSearch(node, depth))
                            {
                                if (parent!=null&&parent.VirtualNode&&parent.SubNodes.Count==0)
                                {
                                    parentEntity.SubNodes.Remove(parent);
                                }
                            }
                            else
                            {
                                parentEntity.SubNodes.Add(node);
                                node.SubNodes.Add(TreeOperateService.CreateEmptyNode(node.Id));
                            }
                        }
                    }
                }
            }
        }
        private bool DepthSearch(MTreeNodeEntity entity, int depth)
        {
            if (depth == 0)
            {
                return true;
            }
            Stack<MTreeNodeEntity> stack = new();
            MTreeNodeEntity curNode = entity;
            stack.Push(entity);
            int count = 0;
            while (stack.Count > 0)
            {
                var nodes = currentAllEntities.FindAll(o => o.OwnerId == curNode.DataId);
                if (nodes.Count > 0)
                {
                    foreach (var item in nodes)
                    {
                        if (isFilterValueType && item.KindID == "ec7594f4-5441-c9d0-9f71-a305c0ba275c")
                        {
                            currentAllEntities.Remove(item);
                            continue;
                        }
                        if (IsMatching(item))
                        {
                            return true;
                        }
                        stack.Push(item);
                    }
                    if (count > depth)
                    {
                        return true;
                    }
                    if (stack.Count > 0)
                    {
                        curNode = stack.Pop();
                        count++;
                    }
                }
                else
                {
                    curNode = stack.Pop();
                }
            }
            return false;
        }
        /// <summary>
        /// 递归获取子节点
        /// </summary>
        /// <param name="dataSource">全量树数据</param>
        /// <param name="parent">根节点</param>
        /// <param name="allEntities">全量子树数据</param>
        private void OrganizeTree(List<MTreeNodeEntity> dataSource, MTreeNodeEntity parent, List<MTreeNodeEntity> allEntities, CancellationToken cancellationToken)
        {
            // Walks depth-first from parent over dataSource by OwnerId, attaching the dataSource
            // objects themselves, not copies, under the node TryGetParentNode resolves and
            // descending into each. Any exception or a canceled token stops the build, keeping
            // what was attached.
            MTreeNodeEntity parentNode = null;
            try
            {
                Stack<MTreeNodeEntity> stack = new();
                MTreeNodeEntity curNode = parent;
                stack.Push(parent);
                while (stack.Count > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    var nodes = dataSource.FindAll(o => o.OwnerId == curNode.DataId);
                    if (nodes.Count > 0)
                    {
                        nodes.Sort(new MTreeEntityCompare());
                        foreach (var item in nodes)
                        {
                            // A DataId already under the current node is not added twice.
                            if (curNode.SubNodes.Where(o => o.DataId == item.DataId).Count() <= 0)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.DataId, out var data) && TreeOperateService.TryGetParentNode(curNode, data, out parentNode))
                                {
                                    item.Pid = parentNode.Id;
                                    // Sets None on nodes absent from allEntities or not NORMAL, as
                                    // LoadTreeStructureBy does.
                                    if (!allEntities.Exists(o => o.DataId == item.DataId) || item.State != (int)DataItemState.NORMAL)
                                    {
                                        item.Style = item.Style | TreeNodeStyle.None;
                                    }
                                    else
                                    {
                                        if ((item.Style & TreeNodeStyle.None) == TreeNodeStyle.None)
                                        {
                                            item.Style = item.Style ^ TreeNodeStyle.None;
                                        }
                                    }
                                    parentNode.SubNodes.Add(item);
                                    stack.Push(item);
                                }
                            }
                        }
                        curNode = stack.Pop();
                    }
                    else
                    {
                        curNode = stack.Pop();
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
