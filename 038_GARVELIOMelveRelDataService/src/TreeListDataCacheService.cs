/*
 * Builds model, structure and diagram tree nodes from a project's data items and caches them: the
 * current project's flat node list, plus a flat list and a project node for each referenced file
 * key. BuildTree does the shared work for the model and structure trees. It groups the project's
 * data items and map models by OwnerId, then walks them from the project node so that each item
 * lands under its owner. AddRefer resets or keeps the resource caches, then resolves each
 * reference file to a loaded project before passing it to AddProjectTree.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 树数据源缓存：由工程的数据项生成模型树、图表树、结构树的节点，并缓存当前工程的扁平节点列表
/// 和各引用资源（定型化包等）的节点列表。
/// </summary>
public partial class TreeListDataCacheService
{
    static TreeListDataCacheService _instance;

    /// <summary>
    /// 结构树显示的元素类型（按元类名，取用时换算成SchemaId，因为换算要用已载入的元模型）
    /// </summary>
    private static readonly string[] structureMetaClasses = { "Package", "Class", "Property", "Port", "Behavior" };

    /// <summary>
    /// 引用资源的扁平节点列表，按引用文件的Key存放
    /// </summary>
    private readonly Dictionary<string, List<MTreeNodeEntity>> resourceTrees = new Dictionary<string, List<MTreeNodeEntity>>();

    /// <summary>
    /// 引用资源的工程节点（AddProjectTree 所生成），按引用文件的Key存放
    /// </summary>
    private readonly Dictionary<string, MTreeNodeEntity> resourceRoots = new Dictionary<string, MTreeNodeEntity>();

    /// <summary>
    /// The constructor is private, so the only instance is the one Instance creates on first call
    /// and hands out afterwards.
    /// </summary>
    TreeListDataCacheService()
    {
    }

    public static TreeListDataCacheService Instance()
    {
        if (_instance == null)
        {
            _instance = new TreeListDataCacheService();
        }

        return _instance;
    }

    /// <summary>
    /// This backing list is read only when the product tree proxy has no "Central" list, or when
    /// there is no model tree.
    /// </summary>
    private List<MTreeNodeEntity> treeListAllDataSource = new List<MTreeNodeEntity>();

    /// <summary>
    /// 当前工程模型树的全部节点（扁平列表）：有模型树时即模型树的节点列表（新建、删除元素时随之更新），
    /// 否则为 GenerateFullTreeDataSource 最近生成的列表
    /// </summary>
    public List<MTreeNodeEntity> TreeListAllDataSource
    {
        // Setting the property replaces only this local list. A list the proxy returns is never
        // replaced, so while the proxy has one, the getter keeps returning the proxy's list.
        get => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central") ?? treeListAllDataSource;
        private set => treeListAllDataSource = value;
    }

    /// <summary>
    /// 最近一次导入的新节点及其挂载的父节点Id
    /// </summary>
    public List<MTreeNodeEntity> ImportNewNodes { get; set; } = new List<MTreeNodeEntity>();
    public string ImportId { get; set; } = "";

    /// <summary>
    /// 为工程引用的每个资源文件生成节点列表和工程节点；资源在辅助资源工程、再在被引用工程中按工程Key查找，找不到的跳过；
    /// 预定义位置的资源（IsPreset）再记为当前工程的附属资源，如 UseLocalProject 所记；isClear 为 true 时先清空再预生成辅助资源的节点列表（引用的资源再覆盖之），为 false 时保留已生成的
    /// </summary>
    public void AddRefer(List<ReferenceFile> referFiles, bool isClear = true)
    {
        // Clearing comes before the null check. A call such as AddRefer(null) with the default
        // isClear still empties both caches and preloads the auxiliary resources.
        if (isClear)
        {
            resourceTrees.Clear();
            resourceRoots.Clear();
            PreloadAuxiliaryResource();
        }
        // With no files, nothing else is resolved. The caches are left as the clear step, if any,
        // set them.
        if (referFiles == null)
        {
            return;
        }
        // If the resource manager is not that service type, this is null. Every lookup then falls
        // through to the referenced projects.
        var auxiliaryProjects = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.AuxiliaryResourcesService?.AuxiliaryProjects;
        foreach (var refer in referFiles)
        {
            // Auxiliary projects are searched first. When both collections hold a project with the
            // same key, the auxiliary one is used.
            var project = auxiliaryProjects?.Find(o => o.ProjectService?.Key == refer.Key)
                ?? SingleApp.Instance().CurrentWork.ProjectMode.ReferencedProject.Find(o => o.ProjectService?.Key == refer.Key);
            if (project == null)
            {
                continue;
            }
            // The model root is not made yet: LoadTreeData hangs the project's node under it.
            AddProjectTree(project, new MTreeNodeEntity(), new List<MTreeNodeEntity>(), new List<MTreeNodeEntity>(),
                refer.IsPreset ? DataItemState.Internal : DataItemState.Referenced, "Central");
            // The entry is keyed by refer.Key and replaces any earlier entry. For a FullPath
            // ending in "Lib.prof", ResourceName is "Lib" followed by Global.Suffix.
            if (refer.IsPreset)
            {
                SingleApp.Instance().CurrentWork.ProjectMode.AuxiliaryResources[refer.Key] = new ResourceObject()
                {
                    ResourceName = System.IO.Path.GetFileNameWithoutExtension(refer.FullPath) + Global.Suffix,
                    ReferenceFiles = new List<ReferenceFile>(),
                    BusinessModels = project.ProjectBusiness.Values.ToList()
                };
            }
        }
    }

    /// <summary>
    /// 引用资源的节点列表；未载入的资源返回空列表
    /// </summary>
    public List<MTreeNodeEntity> GetResourceTreeBy(string key)
    {
        // A miss returns a fresh list each time. Adding nodes to it does not register them in the
        // cache.
        return resourceTrees.TryGetValue(key, out var nodes) ? nodes : new List<MTreeNodeEntity>();
    }

    /// <summary>
    /// 引用资源的工程节点；未载入的资源返回 null
    /// </summary>
    public MTreeNodeEntity GetResourceRootBy(string key)
    {
        return resourceRoots.TryGetValue(key, out var root) ? root : null;
    }

    /// <summary>
    /// 生成指定工程的模型树：返回根节点（子节点已挂好）。state 不为 Normal 时，节点都标为该状态。
    /// </summary>
    public List<MTreeNodeEntity> GenerateTreeDataSourceBy(ProjectInstance project, DataItemState state = DataItemState.Normal)
    {
        // A missing project or project service gives an empty list rather than a list that holds
        // null.
        if (project?.ProjectService == null)
        {
            return new List<MTreeNodeEntity>();
        }
        // Only the root goes back to the caller; the flat node list from BuildTree is dropped.
        return new List<MTreeNodeEntity> { BuildTree(project, IsTreeItem, state, out _) };
    }

    /// <summary>
    /// 生成当前工程的模型树，并刷新 TreeListAllDataSource（含根节点）
    /// </summary>
    public List<MTreeNodeEntity> GenerateFullTreeDataSource(out List<MTreeNodeEntity> allDataList)
    {
        allDataList = new List<MTreeNodeEntity>();
        var project = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (project?.ProjectService == null)
        {
            // Without a current project, the cached list becomes empty, so stale nodes from an
            // earlier project are not served as the fallback.
            TreeListAllDataSource = allDataList;
            return new List<MTreeNodeEntity>();
        }
        var root = BuildTree(project, IsTreeItem, DataItemState.Normal, out allDataList);
        // The flat list starts with the project's own root (owned by the project kind), from which the
        // selection dialogs build their trees; "Root" marks the roots of referenced projects hung beside it.
        root.Tag = null;
        // BuildTree's flat list leaves out the root, so it is added here at index 0.
        allDataList.Insert(0, root);
        TreeListAllDataSource = allDataList;
        return new List<MTreeNodeEntity> { root };
    }

    /// <summary>
    /// 生成当前工程的结构树：只含结构元素（包、类、属性、端口、行为）
    /// </summary>
    public List<MTreeNodeEntity> GenerateStructureTreeDataSource(out List<MTreeNodeEntity> allDataList)
    {
        allDataList = new List<MTreeNodeEntity>();
        var project = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (project?.ProjectService == null)
        {
            return new List<MTreeNodeEntity>();
        }
        var structureSchemaIds = structureMetaClasses.Select(o => o.ToSchemaId()).ToHashSet();
        // An item that passes the filter is reached only through owners that also pass it. For
        // example, a Property owned by a filtered-out element is dropped together with that
        // element.
        var root = BuildTree(project, o => IsTreeItem(o) && structureSchemaIds.Contains(o.SchemaId), DataItemState.Normal, out allDataList);
        return new List<MTreeNodeEntity> { root };
    }

    /// <summary>
    /// 生成当前工程的图表树：根节点下按图表类型分组（虚拟包节点），组下是该类型的图表
    /// </summary>
    public List<MTreeNodeEntity> GenerateDiagramTreeDataSource()
    {
        var work = SingleApp.Instance().CurrentWork;
        var project = work?.ProjectMode;
        if (project?.ProjectService == null)
        {
            return new List<MTreeNodeEntity>();
        }
        // The diagram tree has no owner nesting. Diagrams hang only under category nodes directly
        // beneath this root.
        var root = project.ProjectService.ParseToNode();
        root.Tag = "Root";
        root.IsExpanded = true;
        // Diagrams are sorted by SortIndex. Categories appear in the order of their first diagram,
        // and diagrams keep that order inside each category.
        foreach (var item in GetDataItems(project).Where(IsDiagramItem).OrderBy(o => o.SortIndex))
        {
            // Items whose SchemaId has no custom diagram definition in the current work are left
            // out of the tree.
            if (!MetaDiagramExtend.TryGetCustomDiagram(work, item.SchemaId, out var diagram))
            {
                continue;
            }
            // Categories are matched by caption. Two diagram kinds with the same caption share one
            // group.
            var category = root.SubNodes.FirstOrDefault(o => o.Name == diagram.Caption && o.VirtualNode);
            if (category == null)
            {
                // A new Guid is made on each call, so category ids differ from one generated tree
                // to the next.
                category = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Pid = root.Id,
                    Name = diagram.Caption,
                    VirtualNode = true,
                    KindID = "Package".ToSchemaId(),
                    Tag = "Package"
                };
                root.SubNodes.Add(category);
            }
            var node = item.ParseToNode();
            if (node != null)
            {
                // ParseToNode was called without a parent id, so the category is set as parent
                // here.
                node.Pid = category.Id;
                category.SubNodes.Add(node);
            }
        }
        return new List<MTreeNodeEntity> { root };
    }

    /// <summary>
    /// 按归属关系（OwnerId）把工程的数据项组织成以工程节点为根的树；allNodes 为全部数据节点（不含根）
    /// </summary>
    private static MTreeNodeEntity BuildTree(ProjectInstance project, Func<DataItem, bool> filter, DataItemState state, out List<MTreeNodeEntity> allNodes)
    {
        allNodes = new List<MTreeNodeEntity>();
        var root = project.ProjectService.ParseToNode();
        root.Tag = "Root";
        root.IsExpanded = true;

        // The project's own data item is left out, so it does not appear as its own child. Each
        // owner's children are ordered by SortIndex.
        var byOwner = GetDataItems(project).Where(o => o.Id != project.ProjectService.Key && filter(o))
            .GroupBy(o => o.OwnerId ?? "")
            .ToDictionary(g => g.Key, g => g.OrderBy(o => o.SortIndex).ToList());

        // Iterative walk: each popped entry pairs a tree node with the data id whose children
        // belong under it.
        var stack = new Stack<(MTreeNodeEntity node, string dataId)>();
        stack.Push((root, project.ProjectService.Key));
        // Each data id is expanded at most once. An OwnerId cycle, such as A owning B and B owning
        // A, therefore cannot loop forever.
        var visited = new HashSet<string>();
        while (stack.Count > 0)
        {
            var (parent, dataId) = stack.Pop();
            // Ids with no owned items are leaves and are skipped.
            if (!visited.Add(dataId) || !byOwner.TryGetValue(dataId, out var children))
            {
                continue;
            }
            foreach (var child in children)
            {
                // When ParseToNode returns null, the item is not pushed. Its whole subtree is
                // dropped.
                var node = child.ParseToNode(parent.Id);
                if (node == null)
                {
                    continue;
                }
                // Nodes with a non-Normal state are marked bold. TempStyle copies the resulting
                // style.
                if (state != DataItemState.Normal)
                {
                    node.State = (int)state;
                    node.Style |= TreeNodeStyle.Bold;
                    node.TempStyle = node.Style;
                }
                // SubNodes keep SortIndex order. In allNodes, all of a parent's children come
                // together, and the children's own subtrees are expanded from the last child to
                // the first.
                parent.SubNodes.Add(node);
                allNodes.Add(node);
                stack.Push((node, child.Id));
            }
        }
        return root;
    }

    /// <summary>
    /// Items are yielded lazily, business by business: data models first, then map models. A null
    /// business, or one with null DataModels, adds nothing.
    /// </summary>
    private static IEnumerable<DataItem> GetDataItems(ProjectInstance project)
    {
        if (project.ProjectBusiness == null)
        {
            yield break;
        }
        foreach (var business in project.ProjectBusiness.Values)
        {
            if (business?.DataModels == null)
            {
                continue;
            }
            foreach (var item in business.DataModels.Values)
            {
                yield return item;
            }
            // 图表以映射集存放（DataCreation.AddNewData）
            foreach (var map in business.MapModels.Values)
            {
                yield return map;
            }
        }
    }

    /// <summary>
    /// 不可见的数据项（如模型元素的约束元素）不进树
    /// </summary>
    private static bool IsTreeItem(DataItem item)
    {
        // Bit test: any item with the Invisible bit set is excluded, whatever its other state bits
        // are. Null items are excluded too.
        return item != null && (item.State & (int)DataItemState.Invisible) == 0;
    }

    private static bool IsDiagramItem(DataItem item)
    {
        if (!IsTreeItem(item))
        {
            return false;
        }
        // Only visible items whose data type is Diagram count, which in practice are the map
        // models GetDataItems yields.
        return item.GetDataType() == EnumDataType.Diagram;
    }
}
